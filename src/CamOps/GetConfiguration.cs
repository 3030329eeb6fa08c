/*
 * Lets the user save a camera's configuration to a local .cfg file and fetches it on a background
 * thread. GetConfig picks the target file through a save dialog, starts DoGetConfiguration through
 * the delegate's BeginInvoke, then shows status text and progress. DoGetConfiguration returns true
 * only when the download succeeds. GetConfigResult runs as the async callback, collects that
 * result with EndInvoke and reports success or failure.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using ObleNex.IQPhoenix.Controls;
using IQDeviceDll;
using ObleNex.IQPhoenix.Utils;

namespace ObleNex.IQPhoenix.CamOps
{
    public class GetConfiguration
    {
        private ICameraView cameraView;

        private CameraOperations camOps;

        private Camera camera;

        public GetConfiguration(ICameraView cameraView, CameraOperations camOps, Camera camera)
        {
            this.cameraView = cameraView;
            this.camOps = camOps;
            this.camera = camera;
        }

        public void GetConfig()
        {
            // Nothing happens without an admin password: no dialog is shown and no status changes.
            if (!string.IsNullOrEmpty(camera.AdminPassword))
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = "Save Configuration File As";
                saveFileDialog.InitialDirectory = "C:\\";
                // The suggested file name is the camera's name plus ".cfg", so a camera named
                // Lobby suggests "Lobby.cfg".
                saveFileDialog.FileName = camera.Info.name + ".cfg";
                saveFileDialog.Filter = "Camera Configuration File (*.cfg)|*.cfg";
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    GetConfigurationDelegate doGetConfigDel = new GetConfigurationDelegate(DoGetConfiguration);
                    // The delegate itself is passed as the async state so GetConfigResult can call
                    // EndInvoke on the same instance.
                    doGetConfigDel.BeginInvoke(camera, saveFileDialog.FileName, new AsyncCallback(GetConfigResult), doGetConfigDel);
                    
                    cameraView.ShowStatusText("Getting configuration from " + camera.DisplayString + "...");
                    // Progress stays at this value until GetConfigResult sets it to -1.
                    cameraView.ShowProgress(100);
                }
                // Disposing here is safe for the background call, which has already received the
                // file name as a string.
                saveFileDialog.Dispose();
            }
        }

       // Use FTP download for G series cameras and HTTP download for M series
        private static bool DoGetConfiguration(Camera camera, string configFileName)
        {
            bool result = false;
            if (camera.IsGsauce)
            {
                if (camera.AttemptLogin())
                {
                    try
                    {
                        // The camera writes its configuration to /ram/config.cfg, the same path
                        // the FTP download below reads.
                        string rulename = "config write /ram/config.cfg\r";
                        IQDeviceDll.ERROR_CODE errorCode = IQDeviceApi.SendCommand(camera.Handle, rulename);

                        if (errorCode == ERROR_CODE.SUCCESS)
                        {
                            // A fixed five-second pause separates the write command from reading
                            // its response.
                            Thread.Sleep(5000);
                            if (IQDeviceApi.GetResponse(camera.Handle, 50, "Local_", 10))
                            {
                               // The download runs only if both the command and the response check
                               // succeed; otherwise result stays false.
                               result = ObleNex.IQPhoenix.Utils.FTPClient.Download("ftp://" + camera.IpAddressStr + "/ram/config.cfg", configFileName, "root", camera.AdminPassword);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any exception the result remains false and the camera is still logged
                        // out.
                        Program.logger.Error("GetConfig exception: " + ex.GetType() + ", " + ex.Message, ex);
                    }
                    finally
                    {
                        // Logout runs only after a successful login; a failed login returns false
                        // with no logout call.
                        camera.Logout();
                    }
                }
            }
            else
            {
                string message;
                result = HttpClient.GetConfiguration("http://" + camera.IpAddressStr + "/PSIA/System/configurationData", configFileName, out message);
            }
            return result;
            
        }

        private void GetConfigResult(IAsyncResult ar)
        {
            try
            {
                GetConfigurationDelegate del = (GetConfigurationDelegate)ar.AsyncState;
                // EndInvoke rethrows anything the background call threw; the catch then logs it
                // and the status and progress set by GetConfig stay unchanged.
                bool result = del.EndInvoke(ar);
                camOps.CameraView.ShowStatusText("Getting configration from " + camera.DisplayString + (result == true ? " succeeded" : " failed"));
                camOps.CameraView.ShowProgress(-1);
            }
            catch (Exception ex)
            {
                Program.logger.Error("GetConfigAsyncgResult exception: " + ex.GetType() + ", " + ex.Message, ex);
            }
        }
    }
}
