/*
 * Uploads one chosen configuration file to a set of cameras in parallel and then rediscovers them.
 * DoSetConfiguration runs on the UI thread: it offers to drop cameras lacking an IP address or
 * admin password, asks for a .cfg file, and starts DoBulkConfig asynchronously. DoBulkConfig
 * filters the file once, starts SetCameraConfig for each remaining camera on its own asynchronous
 * call, and waits on one AutoResetEvent per camera. SetCameraConfig sends the bytes either by FTP
 * plus device commands or by HTTP POST, depending on IsGsauce, and reports each outcome.
 * AllSetConfigDone runs last, after every camera has finished.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using System.IO;


using IQDeviceDll;
using ObleNex.IQPhoenix.Utils;

namespace ObleNex.IQPhoenix.CamOps
{
	public class SetConfiguration : BulkOperation
	{
		public SetConfiguration(List<Camera> cameras, Controls.ICameraView cameraView)
			: base("Set configuration", cameras, cameraView) {
		}

		public void DoSetConfiguration()
		{
            //Let customers know up front when a camera won't be setup properly
            List<ObleNex.IQPhoenix.Camera> missingProps = new List<Camera>();
            foreach (ObleNex.IQPhoenix.Camera c in this.cameras)
            {
                // A camera is unusable when its ipAddr is 0 or its admin password is null or
                // empty, since both uploads below need an address and a password.
                if (c.Info.ipAddr == 0 || String.IsNullOrEmpty(c.AdminPassword))
                {
                    missingProps.Add(c);
                }
            }
            if (missingProps.Count > 0)
            {
                StringBuilder message = new StringBuilder("The IP address and/or management password of the following cameras are invalid." + Environment.NewLine);
                foreach (Camera unCon in missingProps)
                {
                    message.Append(unCon.Info.name + "(" + unCon.MacAddr + ")" + Environment.NewLine);
                }
                message.Append("Click OK to set configuration only for the cameras with valid IP address and password. Click Cancel to cancel the entire operation");
                DialogResult dr = System.Windows.Forms.MessageBox.Show(message.ToString(), "Set Configuration", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                // On OK the unusable cameras are taken out of the shared list, so DoBulkConfig
                // never sees them; on Cancel nothing starts. Example: with four cameras, one
                // without a password, three receive the file.
                if (dr == DialogResult.OK)
                {
                    foreach (Camera proper in missingProps)
                    {
                        this.cameras.Remove(proper);
                    }
                    OpenFileDialog ofg = new OpenFileDialog();
                    ofg.Title = "Select Configuration File";
                    ofg.InitialDirectory = @"C:\";
                    ofg.Filter = "Camera Configuration File (*.cfg)|*.cfg";
                    ofg.FilterIndex = 1;
                    ofg.RestoreDirectory = true;

                    if (ofg.ShowDialog() == DialogResult.OK)
                    {
                        string configFile = ofg.FileName;
                        BulkUpdateDelegate dlgt = new BulkUpdateDelegate(DoBulkConfig);
                        // BeginInvoke runs DoBulkConfig on a thread-pool thread, so the UI returns
                        // at once; the delegate travels as AsyncState so AllSetConfigDone can call
                        // EndInvoke on it.
                        dlgt.BeginInvoke(configFile, new AsyncCallback(AllSetConfigDone), dlgt);
                        cameraView.ShowStatusText("Uploading configuration...");
                        cameraView.ShowProgress(100);
                    }
                }
            }
            else
            {
                // This is the same file prompt and start-up as the OK branch above, reached when
                // every camera has both an address and a password.
                OpenFileDialog ofg = new OpenFileDialog();
                ofg.Title = "Select Configuration File";
                ofg.InitialDirectory = @"C:\";
                ofg.Filter = "Camera Configuration File (*.cfg)|*.cfg";
                ofg.FilterIndex = 1;
                ofg.RestoreDirectory = true;

                if (ofg.ShowDialog() == DialogResult.OK)
                {
                    string configFile = ofg.FileName;
                    BulkUpdateDelegate dlgt = new BulkUpdateDelegate(DoBulkConfig);
                    dlgt.BeginInvoke(configFile, new AsyncCallback(AllSetConfigDone), dlgt);
                    cameraView.ShowStatusText("Uploading configuration...");
                    cameraView.ShowProgress(100);
                }
            }
		}

		/// <summary>
		/// Performs the upload of the config file.  We don't use the HTTPClient.SendCommand function here
		/// because the HTTP connection is returned by a camera when it accepts the command, not when the
		/// command is complete.  Sending the reboot command before the config file has been accepted by the
		/// unit will have no effect on the config setting.
		/// </summary>
		/// <param name="configFile"></param>
		private void DoBulkConfig(string configFile)
		{
			FileStream input = new FileStream(configFile, FileMode.Open, FileAccess.Read);

			MemoryStream output = new MemoryStream();
			Encoding e = Encoding.ASCII;

			using (StreamReader sr = new StreamReader(input))
			{
				string line;
				// ReadLine strips each line ending, so every kept line is rewritten with
				// Environment.NewLine; a file with bare LF endings is sent with CRLF endings on
				// Windows.
				while ((line = sr.ReadLine()) != null)
				{
					// Lines beginning with any of these four prefixes are left out of the bytes
					// sent to every camera; all other lines pass through in order.
					if (!(line.StartsWith("# IP address") || line.StartsWith("3.6.10=") || line.StartsWith("# server name") || line.StartsWith("2.4=")))
					{
						// ASCII gives one byte per character, so line.Length is the byte count;
						// characters outside ASCII become '?'.
						output.Write(e.GetBytes(line), 0, line.Length);
						output.Write(e.GetBytes(System.Environment.NewLine), 0, System.Environment.NewLine.Length);
					}
				}
				output.Flush();
			}

			byte[] fileBytes = output.ToArray();

			// There is one event per camera, chosen by the camera's position in the list, so
			// WaitForAll can tell when every per-camera callback has fired.
			AutoResetEvent[] autoResetEvents = new AutoResetEvent[cameras.Count];
			for (int i = 0; i < autoResetEvents.Length; i++)
			{
				autoResetEvents[i] = new AutoResetEvent(false);
			}

			foreach (Camera camera in cameras)
			{

				SetConfigDelegate dlgt = new SetConfigDelegate(SetCameraConfig);
				AsynchResultWrapper aw = new AsynchResultWrapper(
					autoResetEvents[cameras.IndexOf(camera)], camera);
				// All uploads run concurrently. DoBulkConfig returns only after the wait below,
				// and only then does AllSetConfigDone run.
				dlgt.BeginInvoke(camera, fileBytes, new AsyncCallback(aw.SetConfigResult), dlgt);
			}

			// Blocks until every camera's callback signals.
			WaitForAll(autoResetEvents);

		}

		private void AllSetConfigDone(IAsyncResult ar)
		{
			// EndInvoke rethrows any exception DoBulkConfig raised; it is handed to EndBulkRun
			// inside an anonymous method rather than called directly.
			BulkUpdateDelegate dlgt = (BulkUpdateDelegate)ar.AsyncState;
			EndBulkRun(delegate { dlgt.EndInvoke(ar); });

			// Rediscovery comes after every upload and reboot wait has ended, because DoBulkConfig
			// returns only once all events are signalled.
			RediscoverAllCameras();

			ShowOpResult();
		}

		private bool SetCameraConfig(Camera camera, byte[] fileBytes)
		{
			bool result;
            string errmsg = null;
			// Returns true only if every step of the chosen path succeeds. A warning from
			// performCheck, or a failed temperature OID write, adds to errmsg but leaves the
			// result true.
			if (camera.IsGsauce)
			{
				// use FTP to send over the config file to a GSensor unit, because HTTP POST can't accomodate this
				result = FTPClient.Upload("ftp://" + camera.IpAddressStr + "/ram/config.cfg", fileBytes, "root", camera.AdminPassword);
                if (result)
                {
                    Program.logger.Info("Config file FTPed to " + camera);
                    // The FTP upload only places the file at /ram/config.cfg. The login and the
                    // commands below make the camera read that same path, so the two paths must
                    // match.
                    if (camera.AttemptLogin())
                    {
                        try
                        {
                            camera.InterrupOpStarted();
                            ERROR_CODE r = IQDeviceApi.SendCommand(camera.Handle, "config read /ram/config.cfg\r");
                            bool performCheck;
                            // The send must succeed and GetResponse must return true; its
                            // performCheck output, when true, later adds a warning to a successful
                            // result.
                            if(r == ERROR_CODE.SUCCESS && IQDeviceApi.GetResponse(camera.Handle, 500, "Local_", 15, out performCheck))
                            {
    					        Program.logger.Info(camera.ToString() + ": Send command \"config read\" succeeded. Rebooting camera...");
    					        r = IQDeviceApi.SendCommand(camera.Handle, "init del 0\r");

                                if (r == ERROR_CODE.SUCCESS)
                                {
                                    if(performCheck)
                                        errmsg = "Some settings may not be applicable to the camera. Check the log for details.";
                                    // Holds this per-camera thread for 30 seconds after the reboot
                                    // command. Because cameras run in parallel, these waits
                                    // overlap instead of adding up.
                                    System.Threading.Thread.Sleep(30 * 1000);
                                }
                                else
                                {
                                    result = false;
                                    errmsg = "Reboot command failed after sending config read";
                                }
                            }
                            else
                            {
                               result = false;
                               errmsg = "Config read command failed";
                            }
    				    }
                        catch (Exception ex)
                        {
	     					result = false;      
                            errmsg = "Set config exception: " + ex.Message;
                        }
                        finally
                        {
                            // Logout runs whether the commands succeed, fail or throw, but only
                            // after a successful login.
                            camera.Logout();
                        }
                    }
                    else
                    {
                        result = false;
                        errmsg = "Failed logging in to the camera";
                        Program.logger.Error("SetConfiguration can't login to camera " + camera);
                    }
                }
                else
                {
                    errmsg = "Failed uploading config file to camera";
				}
			}
			else
			{
				// errmsg is an out argument and is assigned by this call; a non-null value is
				// logged even when the POST reports success.
				result = HttpClient.SetConfiguration(
					"http://" + camera.IpAddressStr + "/PSIA/System/configurationData",
						camera.AdminPassword, fileBytes, out errmsg);
                if (errmsg != null)
                {
                    Program.logger.Error("Set configuation fail" + errmsg);
                }
                if (result)
                {
                    //Enable temperature back in the OID in case the device had it disabled
                    string oidMessage;
                    // A failed OID write keeps result true and appends its message. For example, a
                    // null errmsg and oidMessage "timeout" give "Enabling temperature failed:
                    // timeout".
                    if (!HttpClient.SetOID(camera.IpAddressStr, camera.AdminPassword, "2.11", "TB", "1", out oidMessage))
                    {
                        errmsg = (errmsg == null ? "" : errmsg + " ") + "Enabling temperature failed: " + oidMessage;
                    }
                }
			}

            // Every branch reaches this single report, so each camera is reported once from here
            // before its callback sees the return value.
            this.ReportResult(result, camera, errmsg);
			return result;
		}
	}

}
