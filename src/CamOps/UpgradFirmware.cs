/*
 * Upgrades camera firmware in bulk. The UI-thread entry point asks the user whether to drop
 * cameras that lack an IP address or admin password, prompts for a .sys file, starts the bulk run
 * asynchronously and returns. The bulk run reads the file once, starts one asynchronous upload per
 * camera, gives each a wrapper holding its own wait handle, and then waits on all the handles.
 * Each per-camera upload posts the file over HTTP, waits for the camera to reboot, rediscovers it
 * and reports the result. When the run finishes, the inherited helpers rediscover every camera and
 * show the outcome.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;

using log4net;

using ObleNex.IQPhoenix.Utils;
using ObleNex.IQPhoenix.Controls;
using ObleNex.IQPhoenix.Properties;

namespace ObleNex.IQPhoenix.CamOps {
    public class UpgradFirmware : BulkOperation {

        public UpgradFirmware(List<Camera> cameras, ICameraView cameraView) : base("Firmware update", cameras, cameraView) {
        }

        public void UpgradeFirmware() {
            // check cameras for missing info
            List<Camera> missingInfoCams = new List<Camera>();
            foreach(Camera c in cameras) {
                // An ipAddr of 0 counts as missing, as does a null or empty password.
                if(c.Info.ipAddr == 0 || String.IsNullOrEmpty(c.AdminPassword)) {
                    missingInfoCams.Add(c);
                }
            }
            // Starts as OK so that, when no camera is missing info, the run goes ahead without a
            // prompt.
            DialogResult res = DialogResult.OK;

            // query user on missing info cameras
            if(missingInfoCams.Count > 0) {
                StringBuilder msg = new StringBuilder("The IP address and/or management password of the following cameras are invalid." + Environment.NewLine);
                foreach(Camera c in missingInfoCams) {
                    msg.Append(c.Info.name + "(" + c.MacAddr + ")" + Environment.NewLine);
                }

                msg.Append("Click OK to upgrade only the cameras with valid IP address and password. Click Cancel to cancel the operation");
                res = MessageBox.Show(msg.ToString(), "Upgrage Firmware", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }

            if (res != DialogResult.OK) {
                return;
            }

            // remove cameras with invalid IP and password
            foreach(Camera c in missingInfoCams) {
                // Removing the cameras from the shared list means the later handle array and
                // IndexOf lookups see only the remaining cameras.
                cameras.Remove(c);
            }

            // choose file
            OpenFileDialog fileOpenDialog = new OpenFileDialog();
            fileOpenDialog.Title = "Select Firmware File";
            fileOpenDialog.InitialDirectory = @"C:\";
            fileOpenDialog.Filter = "sys files (*.sys)|*.sys";
            fileOpenDialog.FilterIndex = 1;
            fileOpenDialog.RestoreDirectory = true;

            if (fileOpenDialog.ShowDialog() != DialogResult.OK) {
				return;
            }
			
			string uploadFile = fileOpenDialog.FileName;

			// do bulk update
			BulkUpdateDelegate del = new BulkUpdateDelegate(DoBulkUpdate);
			// DoBulkUpdate runs on a thread-pool thread. The delegate itself is passed as state so
			// AllUpdateDone can call EndInvoke on it.
			del.BeginInvoke(uploadFile, AllUpdateDone, del);

			// Runs right after the asynchronous start, so the UI thread shows the status while the
			// upgrade continues in the background.
			cameraView.ShowStatusText("Upgrading firmware...");
			cameraView.ShowProgress(100);
        }

		/// <summary>
		/// Called on completion of DoBulkUpdate; EndInvoke comes first so an exception from the
		/// bulk run is reported here.
		/// </summary>
		private void AllUpdateDone(IAsyncResult ar) {
			// AsyncState is the delegate passed as the last BeginInvoke argument in
			// UpgradeFirmware.
			BulkUpdateDelegate del = (BulkUpdateDelegate)ar.AsyncState;
			EndBulkRun(delegate { del.EndInvoke(ar); });

			// rediscover to refresh status
			RediscoverAllCameras();

			// show result
			ShowOpResult();
		}

        private void DoBulkUpdate(String uploadFile) {
            // create update file bytes
            FileStream fStream = new FileStream(uploadFile, FileMode.Open, FileAccess.Read);
            BinaryReader fileReader = new BinaryReader(fStream);
            // The whole file is read into memory once, and every camera's upload gets the same
            // array. The int cast limits the length to the range of int.
            byte[] fileBytes = fileReader.ReadBytes((int)fStream.Length);
            fileReader.Close();

            // start delegate thread for each one
            AutoResetEvent[] waitHandles = new AutoResetEvent[cameras.Count];
            for(int i = 0; i < waitHandles.Length; ++i) {
                waitHandles[i] = new AutoResetEvent(false);
            }

            foreach(Camera c in cameras) {
                UpdateFirmwareDelegate del = new UpdateFirmwareDelegate(UpgradeFirmware);
                AsynchResultWrapper wrapper = new AsynchResultWrapper(waitHandles[cameras.IndexOf(c)], c);
                del.BeginInvoke(c, uploadFile, fileBytes, wrapper.FirmwareUpdateResult, del);

                Thread.Sleep(1000);     // wait a bit for webserver to fire up
            }

            // wait
            WaitForAll(waitHandles);
        }

        /// <summary>
        /// Runs on its own thread-pool thread for each camera. It returns true only for
        /// "NothingToDo", or for a completed upload followed by a successful rediscovery.
        /// </summary>
        private bool UpgradeFirmware(Camera camera, String updateFile, byte[] fileBytes) {
            bool success = false;
            string operationResult = null;

            // interrupt any operation going on
            camera.InterrupOpStarted();

            // upload
            HttpPostFile poster = new HttpPostFile();
			String uploadUri = String.Format("http://{0}:{1}/{2}",
				camera.IpAddressStr, camera.Info.httpPort, camera.IsGsauce ? "accessset.html" : "reload.cgi");
            Program.logger.Info("Uploading firmwaring for " + camera + ". Url: " + uploadUri);
            HttpUploadStatus res = poster.UploadFileHttpPost(updateFile, uploadUri, "root", camera.AdminPassword, fileBytes);
            if (res == HttpUploadStatus.Complete || res == HttpUploadStatus.NothingToDo) {
				if (res == HttpUploadStatus.Complete) {
					Program.logger.Info("Uploaded completed for " + camera + ". Waiting for camera to reboot.");

                    // wait an amount give the camera a chance to reboot before querying
                    System.Threading.Thread.Sleep(Settings.Default.ReloadWaitSec * 1000);
                    success = CameraDiscovery.RediscoverCamera(camera);

					if (!success) {
						operationResult = "Rediscovery did not find the camera";
					}
				}
				else {
					Program.logger.Info("Upload for " + camera + ": camera returned \"Nothing to do\"");
					success = true;
				}
            }
            else {
                // upload failed
                operationResult = poster.ErrMsg;
            }

			// Every path reaches this call, so each camera is reported exactly once.
			ReportResult(success, camera, operationResult);

            return success;
        }
    }
}
