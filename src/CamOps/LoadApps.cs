/*
 * Uploads an application file to several cameras at once and reports how each camera fared. The
 * user is first warned about cameras with no IP address or no admin password and may go on without
 * them or cancel. An .iqa file is then chosen, and the bulk work runs on a background delegate
 * while the status view shows progress. That work reads the file once and starts one asynchronous
 * upload per camera, each with its own wait event. It then waits for all of them before
 * AllUpdateDone rediscovers the cameras and shows the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ObleNex.IQPhoenix.Controls;
using ObleNex.IQPhoenix.Exceptions;
using ObleNex.IQPhoenix.Properties;
using ObleNex.IQPhoenix.Utils;
using log4net;
using System.Text;

namespace ObleNex.IQPhoenix.CamOps
{
    public class LoadApps : BulkOperation 
    {
        public LoadApps(List<Camera> cameras, ICameraView cameraView) 
            : base ("Load application", cameras, cameraView)
        {

        }

        public void LoadingApps()
        {
            // Gathers the cameras that cannot be reached or logged into, so the user can decide on
            // them all in one prompt.
            List<Camera> invalidCameras = new List<Camera>();

            foreach (Camera camera in cameras)
            {
                if ((camera.Info.ipAddr == 0x0) ||
                    String.IsNullOrEmpty(camera.AdminPassword))
                {
                    invalidCameras.Add(camera);
                }
            }

            // Stays OK when every camera is valid, so no prompt is shown and the load goes ahead.
            DialogResult result = DialogResult.OK;
            if (invalidCameras.Count > 0)
            {
                StringBuilder sb = new StringBuilder("The IP address and/or management password of the following cameras are invalid." + Environment.NewLine);
                foreach (Camera cam in invalidCameras)
                {
                    sb.Append(cam.Info.name + "(" + cam.MacAddr + ")" + Environment.NewLine);
                }
                sb.Append("Click OK to load applications only to the cameras with valid IP address and password. Click Cancel to cancel the operation");
                result = MessageBox.Show(sb.ToString(), 
                    "Load Application", 
                    MessageBoxButtons.OKCancel, 
                    MessageBoxIcon.Warning);
            }

            // Cancel leaves the camera list unchanged and starts nothing.
            if (result == DialogResult.OK)
            {
                // Loops over invalidCameras rather than cameras, so the shared list is not changed
                // while it is being enumerated. The shortened list is what DoBulkUpdate later
                // uploads to.
                foreach (Camera cam in invalidCameras)
                {
                    cameras.Remove(cam);
                }

                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Title = "Select Application File";
                ofd.InitialDirectory = "C:\\";
                ofd.Filter = "iqa files (*.iqa)|*.iqa";
                ofd.FilterIndex = 1;
                ofd.RestoreDirectory = true;
                // If this dialog is cancelled, no upload starts, but the invalid cameras have
                // already been removed from the list.
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    String uploadFile = ofd.FileName;
                    // Async call back 

                    BulkUpdateDelegate dlgt = new BulkUpdateDelegate(DoBulkUpdate);
                    // The delegate is passed as state so AllUpdateDone can call EndInvoke on it;
                    // this releases the async call and reports any exception from DoBulkUpdate
                    // there.
                    dlgt.BeginInvoke(uploadFile, AllUpdateDone, dlgt);

                    // start the progress bar
                    cameraView.ShowStatusText("Loading Application...");
                    cameraView.ShowProgress(100);
                }
            }
        }

        private void AllUpdateDone(IAsyncResult ar)
        {
            // AsyncState is the delegate that was passed as the last argument of BeginInvoke.
            BulkUpdateDelegate caller = (BulkUpdateDelegate)ar.AsyncState;
            EndBulkRun(delegate { caller.EndInvoke(ar); });

            // Runs on the callback's thread-pool thread, and only after DoBulkUpdate has returned.
            this.RediscoverAllCameras();
            this.ShowOpResult();
        }

        private void DoBulkUpdate(String uploadFile)
        {
            // The file is read into memory once, and every camera's upload is given the same byte
            // array.
            FileStream fs = new FileStream(uploadFile, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(fs);
            byte[] fileBytes = reader.ReadBytes((int)fs.Length);
            reader.Close();

            // Each event is tied to a camera by that camera's position in the list.
            AutoResetEvent[] waitEvents = new AutoResetEvent[this.cameras.Count];
            for (int n = 0; n < waitEvents.Length; n++)
            {
                waitEvents[n] = new AutoResetEvent(false);
            }
            foreach (Camera camera in cameras)
            {
                LoadAppsdelegate fn = new LoadAppsdelegate(LoadingApps);
                // The wrapper's LoadingAppsResult is the completion callback for this camera's
                // upload, and the delegate itself is passed as its state.
                AsynchResultWrapper w = new AsynchResultWrapper(waitEvents[cameras.IndexOf(camera)], camera);
                fn.BeginInvoke(camera, uploadFile, fileBytes,
                    w.LoadingAppsResult, fn);
                // Spaces the starts one second apart; with 5 cameras the loop takes about 5
                // seconds before waiting begins.
                Thread.Sleep(1000);
            }

            // An empty camera list skips the wait.
            if (waitEvents.Length > 0)
            {
                WaitForAll(waitEvents);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for one camera and returns whether the upload succeeded.
        /// </summary>
        private bool LoadingApps(Camera camera, String updateFile, byte[] fileBytes)
        {
            bool ok = false;
            String errorMsg = null;

            camera.InterrupOpStarted();
            HttpPostFile httpPost = new HttpPostFile();
            String url = String.Format("http://{0}:{1}/{2}", camera.IpAddressStr, camera.Info.httpPort,
                (camera.IsGsauce ? "accessset.html" : "reload.cgi"));

            Program.logger.Info("Uploading application for " + camera + ". Url: " + url);
            HttpUploadStatus status = httpPost.UploadFileHttpPost(
                updateFile,
                url,
                "root",
                camera.AdminPassword,
                fileBytes);

            // Complete and NothingToDo both count as success; any other status takes its error
            // text from httpPost.ErrMsg.
            if ((status == HttpUploadStatus.Complete) || (status == HttpUploadStatus.NothingToDo))
            {
                if (status == HttpUploadStatus.Complete)
                {
                    Program.logger.Info("Upload completed for " + camera + ". Waiting for camera to reboot.");

                    // Blocks only this camera's worker; a ReloadWaitSec of 60 gives a 60000 ms
                    // sleep before rediscovery.
                    Thread.Sleep(Settings.Default.ReloadWaitSec * 1000);

                    // wait for the camera to show up
                    ok = CameraDiscovery.RediscoverCamera(camera);
                    if (!ok)
                    {
                        errorMsg = "Rediscovery did not find the camera";
                    }
                }
                else
                {
                    Program.logger.Info("Upload for " + camera + ": camera returned \"Nothing to do\"");
                    ok = true;
                }
            }
            else
            {
                errorMsg = httpPost.ErrMsg;
            }

            // Every path reaches this point exactly once, with errorMsg left null on success.
            ReportResult(ok, camera, errorMsg);
            return ok;
        }
    }

}
