/*
 * Starts memory logging on a camera in the background. The constructor wires a BackgroundWorker,
 * and StartLogging runs it: the worker logs in, sends the command that directs the log to memory,
 * then sends each setting command in order. Each command ends with a carriage return and is
 * followed by a GetResponse check, and any failed send or response ends the sequence without a
 * report. A final monitor command is sent unchecked. Calling StartLogging again while the worker
 * is busy makes RunWorkerAsync throw InvalidOperationException.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IQDeviceDll;

namespace ObleNex.IQPhoenix.Utils
{
    class RetrieveLog
    {
        List<string> settingCommands;
        string savePath;
        Camera camera;
        StartLoggingDelegate loggingDelegate;
        BackgroundWorker loggingWorker;
        public RetrieveLog(Camera camera, List<string> settingCommands, string savePath)
        {
            this.camera = camera;
            this.settingCommands = settingCommands;
            this.savePath = savePath;

            loggingWorker = new BackgroundWorker();
            loggingWorker.DoWork += new DoWorkEventHandler(loggingWorker_DoWork);

        }

        /// <summary>
        /// Logs in to the camera and sets up logging to memory.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void loggingWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (camera.AttemptLogin())
            {
                if (IQDeviceApi.SendCommand(camera.Handle, "set log dest mem\r")
                    != ERROR_CODE.SUCCESS)
                    return;
                if (!IQDeviceApi.GetResponse(camera.Handle, 50, "Local_",
                                            5))
                    return;

                foreach (string cmd in settingCommands)
                {
                    if (IQDeviceApi.SendCommand(camera.Handle, cmd + "\r")
                                != ERROR_CODE.SUCCESS)
                        return;
                    if (!IQDeviceApi.GetResponse(camera.Handle, 50, "Local_",
                                            5))
                        return;

                }
                //no error checkings for the last  command
                IQDeviceApi.SendCommand(camera.Handle, "monitor logging memory\r");

            }
        }

        public void StartLogging()
        {
            loggingWorker.RunWorkerAsync();
        }
    }
}
