/*
 * Carries out the camera commands of the program's menus: each public method takes the selected
 * cameras, asks the user for input or a confirmation on the UI thread, and then either hands the
 * list to an operation class or does the network work itself. Network work runs off the UI thread,
 * either on a ThreadPool item or through a delegate's BeginInvoke, and results reach controls only
 * through iqmanager.BeginInvoke. Reboot, factory default and password change share
 * CameraBulkOperation, which runs one function on each eligible camera in parallel and waits for
 * all of them before reporting. Camera objects are shared state: pool threads write their
 * AdminPassword, Info.name and IsMissing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IQDeviceDll;
using ObleNex.IQPhoenix.Controls;
using ObleNex.IQPhoenix.Dialogs;
using ObleNex.IQPhoenix.Utils;

namespace ObleNex.IQPhoenix.CamOps
{
    /// <summary>
    /// Joins the camera operations of the menus, the toolbar and the camera context menu to the
    /// operation classes, asking the user for what each operation needs.
    /// </summary>
    public class CameraOperations
    {
        /// <summary>
        /// The OID that takes a camera's management password, and the one that restores its
        /// factory settings; the "TR" type makes the camera reboot once the values are set.
        /// </summary>
        internal const string PasswordOid = "2.13";
        /// <summary>
        /// ResetCamera sends this query alone to reboot a camera that is not Gsauce;
        /// FactoryDefaultQuery appends it after an "&amp;", so a single SetMultipleOIDs request
        /// sets the factory-default OID and then the reboot OID.
        /// </summary>
        internal const string RebootQuery = "OidTR2.11=0";
        internal const string FactoryDefaultQuery = "OidTB2.12=1&" + RebootQuery;

        /// <summary>
        /// Owner form: every dialog and message box here is parented to it, its BeginInvoke carries
        /// pool-thread results back to the UI thread, and it supplies the camera view, the selected
        /// tree node and the new-camera entry point.
        /// </summary>
        private readonly IQmanager iqmanager;

        public CameraOperations(IQmanager iqmanager)
        {
            this.iqmanager = iqmanager;
        }

        public ICameraView CameraView
        {
            get { return iqmanager.cameraView; }
        }

        public void AssignIP(List<Camera> cameras)
        {
            using (AssignIPDialog dlg = new AssignIPDialog(cameras))
            {
                // Cancel does nothing; on OK the dialog's text values are passed on as strings,
                // along with the DHCP choice.
                if (dlg.ShowDialog(iqmanager) == DialogResult.OK)
                {
                    new AssignIPAddress(cameras, CameraView, dlg.Dhcp, dlg.NewIPStr, dlg.SubnetStr, dlg.GatewayStr, dlg.PortStr).AssignIpAddress();
                }
            }
        }

        /// <summary>
        /// No input is needed here; the operation class takes the whole selection and the camera
        /// view, on which it shows progress.
        /// </summary>
        public void UpgradeFirmware(List<Camera> cameras)
        {
            new UpgradFirmware(cameras, CameraView).UpgradeFirmware();
        }

        public void LoadApplication(List<Camera> cameras)
        {
            new LoadApps(cameras, CameraView).LoadingApps();
        }

        public void SetConfiguration(List<Camera> cameras)
        {
            new SetConfiguration(cameras, CameraView).DoSetConfiguration();
        }

        public void GetConfiguration(List<Camera> cameras)
        {
            // Only the first selected camera is used, so an empty list throws
            // ArgumentOutOfRangeException; this instance is handed on as well.
            new GetConfiguration(CameraView, this, cameras[0]).GetConfig();
        }

        public void SetOid(List<Camera> cameras)
        {
            // Ask returns null on Cancel; the validator returns a message to show, or null to
            // accept, so only the OID must be non-empty and an empty value is passed on as it is.
            string[] values = Ask("Set OID", new[] { "OID:", "Value:" }, null, null,
                v => v[0].Length == 0 ? "Enter the OID to set." : null);
            if (values != null)
            {
                new BulkSetOid(cameras, CameraView).SetOid(values[0], values[1]);
            }
        }

        public void SetManagementPassword(List<Camera> cameras)
        {
            // There is no validator, so an empty password is accepted; CameraBulkOperation skips
            // cameras whose AdminPassword is empty, so entering nothing leaves those cameras out
            // of later reboots and password changes.
            string[] values = Ask("Enter Management Password", new[] { "Management password:" }, null, new[] { true }, null);
            if (values != null)
            {
                // Only the program's copy of the password changes; no camera is contacted here.
                foreach (Camera camera in cameras)
                {
                    camera.AdminPassword = values[0];
                }
                iqmanager.SaveDefaultConfig();
            }
        }

        public void ChangePassword(List<Camera> cameras)
        {
            // The first check runs before the second, so "" and "" gives "Enter the new password."
            // and "abc" with "abd" gives "The passwords do not match."
            string[] values = Ask("Change Password", new[] { "New password:", "Confirm password:" }, null, new[] { true, true },
                v => v[0].Length == 0 ? "Enter the new password." : (v[0] != v[1] ? "The passwords do not match." : null));
            if (values != null)
            {
                string newPassword = values[0];
                // The completion is null, so each camera gets the plain callback, and no interrupt
                // notice is raised on the cameras.
                new CameraBulkOperation("Change password", cameras, CameraView,
                    camera => ChangeCameraPassword(camera, newPassword), null).Start();
            }
        }

        public void Reboot(List<Camera> cameras)
        {
            if (Confirm("Reboot the selected camera(s)?", "Reboot"))
            {
                ResetCameras(cameras, false);
            }
        }

        public void FactoryDefault(List<Camera> cameras)
        {
            if (Confirm("Restore the factory settings of the selected camera(s)?", "Factory Default"))
            {
                ResetCameras(cameras, true);
            }
        }

        /// <summary>
        /// Reboots, or restores the factory settings of, every camera with an address and a
        /// password, all at once; the others count as skipped.
        /// </summary>
        internal void ResetCameras(List<Camera> cameras, bool factoryDefault)
        {
            // A non-null completion makes DoBulkOperation call InterrupOpStarted on each target
            // and hand the camera and its done event to an AsynchResultWrapper;
            // RestoreFactoryResult or RebootResult then becomes that camera's callback.
            new CameraBulkOperation(factoryDefault ? "Factory default" : "Reboot", cameras, CameraView,
                camera => ResetCamera(camera, factoryDefault),
                wrapper => factoryDefault ? new AsyncCallback(wrapper.RestoreFactoryResult) : new AsyncCallback(wrapper.RebootResult)).Start();
        }

        public void GoToBrowser(List<Camera> cameras)
        {
            foreach (Camera camera in cameras)
            {
                // A camera without an address (ipAddr 0) is skipped without a message.
                if (camera.Info.ipAddr == 0)
                {
                    continue;
                }
                try
                {
                    // Process.Start on an http URL opens it with the system's default handler; a
                    // failure is logged and shown for that camera only, and the loop goes on to
                    // the next.
                    Process.Start("http://" + camera.IpAddressStr + ":" + camera.Info.httpPort + "/");
                }
                catch (Exception ex)
                {
                    Program.logger.Error(camera + ": go to browser failed: " + ex.Message);
                    MessageBox.Show("Could not open a browser for " + camera + ": " + ex.Message, "Go to Browser", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public void SendCommand(List<Camera> cameras)
        {
            // Only the first camera is used; the dialog opens only after a successful login, and
            // the finally block logs out whether the dialog closes normally or throws.
            Camera camera = cameras[0];
            if (!camera.AttemptLogin())
            {
                MessageBox.Show("Unable to log in to " + camera + ".", "Send Command", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            try
            {
                using (DialogSendCommand dlg = new DialogSendCommand(camera))
                {
                    dlg.ShowDialog(iqmanager);
                }
            }
            finally
            {
                camera.Logout();
            }
        }

        public void PingCameras(List<Camera> cameras)
        {
            // The status and progress are set on the UI thread before the pings start; the pool
            // thread builds only the report string, and the delegate posted with BeginInvoke
            // updates the controls and shows it.
            CameraView.ShowStatusText("Pinging...");
            CameraView.ShowProgress(100);
            ThreadPool.QueueUserWorkItem(delegate
            {
                string report = PingReport(cameras);
                iqmanager.BeginInvoke((MethodInvoker)delegate
                {
                    CameraView.ShowStatusText("Ping done.");
                    CameraView.ShowProgress(-1);
                    MessageBox.Show(report, "Ping", MessageBoxButtons.OK, MessageBoxIcon.Information);
                });
            });
        }

        /// <summary>
        /// Pings each camera and names those that answered and those that did not.
        /// </summary>
        internal static string PingReport(List<Camera> cameras)
        {
            // Each entry starts with a newline, so a heading is followed by one line per camera;
            // with A answering and B silent the text reads "Answered:", "A <address>", "Did not
            // answer:", "B <address>", and an empty group reads " none" after its heading.
            StringBuilder answered = new StringBuilder();
            StringBuilder silent = new StringBuilder();
            foreach (Camera camera in cameras)
            {
                (camera.CanBeReached() ? answered : silent).Append(Environment.NewLine + camera + " " + camera.IpAddressStr);
            }
            return "Answered:" + (answered.Length > 0 ? answered.ToString() : " none") + Environment.NewLine +
                "Did not answer:" + (silent.Length > 0 ? silent.ToString() : " none");
        }

        public void EditCamera(List<Camera> cameras)
        {
            // Only the first camera is renamed; the dialog is prefilled with its current name, and
            // an empty name is rejected.
            Camera camera = cameras[0];
            string[] values = Ask("Edit Camera", new[] { "Name:" }, new[] { camera.Info.name }, null,
                v => v[0].Length == 0 ? "Enter a name." : null);
            if (values == null)
            {
                return;
            }
            // The HTTP request runs on a pool thread; the posted delegate either refreshes the
            // camera's row or shows the camera's reply.
            ThreadPool.QueueUserWorkItem(delegate
            {
                string message;
                bool renamed = RenameCamera(camera, values[0], out message);
                iqmanager.BeginInvoke((MethodInvoker)delegate
                {
                    if (renamed)
                    {
                        CameraView.RefreshCameraProperties(camera);
                    }
                    else
                    {
                        MessageBox.Show("Could not rename " + camera + ": " + message, "Edit Camera", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                });
            });
        }

        /// <summary>
        /// Sets the name on the camera (OID 2.4), and in the program once the camera took it.
        /// </summary>
        internal static bool RenameCamera(Camera camera, string name, out string message)
        {
            // The address is "<ip>:<httpPort>" and the request authenticates with the stored
            // management password; the program's name changes only on success, so after a failure
            // it still matches the camera.
            bool result = HttpClient.SetOID(camera.IpAddressStr + ":" + camera.Info.httpPort, camera.AdminPassword, "2.4", "TB", name, out message);
            if (result)
            {
                camera.Info.name = name;
            }
            return result;
        }

        public void RetrieveCameraLog(List<Camera> cameras)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Title = "Save Camera Log As";
                // The suggested file name is the first camera's name with ".log"; only that camera
                // is logged.
                saveFileDialog.FileName = cameras[0].Info.name + ".log";
                saveFileDialog.Filter = "Log files (*.log)|*.log";
                if (saveFileDialog.ShowDialog(iqmanager) == DialogResult.OK)
                {
                    // RetrieveLog gets one command, the chosen path and the camera; the status
                    // line reports only that it started.
                    new RetrieveLog(cameras[0], new List<string> { "set log level info" }, saveFileDialog.FileName).StartLogging();
                    CameraView.ShowStatusText("Logging to memory started on " + cameras[0] + ".");
                }
            }
        }

        public void AddGlobalCamera()
        {
            // The port is prefilled with "80" and the password is masked and optional; an address
            // failing CameraDiscovery.IpRegExPattern is reported before the port is checked.
            string[] values = Ask("Add Camera", new[] { "IP address:", "HTTP port:", "Management password:" }, new[] { "", "80", "" }, new[] { false, false, true },
                v => !System.Text.RegularExpressions.Regex.IsMatch(v[0], CameraDiscovery.IpRegExPattern) ? "Enter a valid IP address." :
                    (!IsPort(v[1]) ? "Enter a port from 1 to 65535." : null));
            if (values == null)
            {
                return;
            }
            string hostAndPort = values[0] + ":" + values[1];
            CameraView.ShowStatusText("Looking for a camera at " + hostAndPort + "...");
            CameraView.ShowProgress(100);
            ThreadPool.QueueUserWorkItem(delegate
            {
                // Discovery runs on the pool thread with the entered password; a null result means
                // nothing answered, and NewCamFound is called only from the posted delegate, on
                // the UI thread.
                Camera camera = CameraDiscovery.DiscoverCameraHttp(hostAndPort, values[2]);
                iqmanager.BeginInvoke((MethodInvoker)delegate
                {
                    CameraView.ShowProgress(-1);
                    if (camera != null)
                    {
                        CameraView.ShowStatusText("Found " + camera + ".");
                        iqmanager.NewCamFound(camera);
                    }
                    else
                    {
                        CameraView.ShowStatusText("No camera found at " + hostAndPort + ".");
                        MessageBox.Show("No camera found at " + hostAndPort + ".", "Add Camera", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                });
            });
        }

        internal static bool IsPort(string text)
        {
            int port;
            // Accepts whole numbers from 1 to 65535: "80" and "65535" pass, while "0", "65536",
            // "-1" and "80a" fail.
            return int.TryParse(text, out port) && port > 0 && port <= 65535;
        }

        /// <summary>
        /// Refreshes the cameras of the selected tree node off the UI thread, then calls done.
        /// </summary>
        public void Refresh(AsyncCallback done)
        {
            // The selected node's cameras are copied into a new list on the UI thread, so the
            // background refresh walks its own list and not the node's collection.
            List<Camera> cameras = new List<Camera>();
            foreach (KeyValuePair<string, Camera> entry in iqmanager.GetSelectedNode().Cameras)
            {
                cameras.Add(entry.Value);
            }
            BulkResetDelegate refresh = delegate { RefreshCameras(cameras); };
            // BeginInvoke runs RefreshCameras on a pool thread and then calls done there, not on
            // the UI thread; the delegate is passed as AsyncState so that done can call EndInvoke
            // on it.
            refresh.BeginInvoke(done, refresh);
        }

        /// <summary>
        /// Local cameras take the properties of a new local discovery, the others are asked over
        /// HTTP; a camera that no longer answers is reported missing.
        /// </summary>
        internal static void RefreshCameras(List<Camera> cameras)
        {
            // Local discovery runs at most once per refresh, and only when a local camera is met;
            // every later local camera is matched against that same result.
            List<Camera> freshLocal = null;
            foreach (Camera camera in cameras)
            {
                bool found;
                if (camera.IsLocal)
                {
                    if (freshLocal == null)
                    {
                        freshLocal = CameraDiscovery.DiscoverLocalCameras();
                    }
                    // Matching uses Camera's equality through Contains and IndexOf, and a match
                    // copies the fresh properties onto the existing object, which the rest of the
                    // program keeps.
                    found = freshLocal.Contains(camera);
                    if (found)
                    {
                        camera.CopyProperties(freshLocal[freshLocal.IndexOf(camera)]);
                    }
                }
                else
                {
                    // The flag is set before the request, so the camera counts as found only if
                    // GetCameraPropertiesHttp clears it; an exception is logged and leaves the
                    // camera missing.
                    camera.IsMissing = true;
                    try
                    {
                        CameraDiscovery.GetCameraPropertiesHttp(camera);
                    }
                    catch (Exception ex)
                    {
                        Program.logger.Error(camera + ": refresh failed: " + ex.Message);
                    }
                    found = !camera.IsMissing;
                }
                // Both kinds of camera leave this point with IsMissing set, and ImMissing is
                // called on every camera that was not found.
                camera.IsMissing = !found;
                if (!found)
                {
                    camera.ImMissing();
                }
            }
        }

        /// <summary>
        /// Returns null on success, else the reason of the failure.
        /// </summary>
        private static string ResetCamera(Camera camera, bool factoryDefault)
        {
            // Cameras that are not Gsauce are reset with one HTTP request and need no login; the
            // reply text becomes the failure reason.
            if (!camera.IsGsauce)
            {
                string message;
                bool sent = HttpClient.SetMultipleOIDs(camera.IpAddressStr + ":" + camera.Info.httpPort, camera.AdminPassword,
                    factoryDefault ? FactoryDefaultQuery : RebootQuery, out message);
                return sent ? null : message;
            }

            // Gsauce cameras take device commands through an IQDeviceApi session, which ends in
            // the finally block on every path after a successful login.
            if (!camera.AttemptLogin())
            {
                return "Failed logging in to the camera";
            }
            try
            {
                // For a factory default, the "config default" command must succeed and GetResponse
                // must return true before the reboot command goes out; if either fails, the camera
                // is not rebooted.
                if (factoryDefault && (IQDeviceApi.SendCommand(camera.Handle, "config default\r") != ERROR_CODE.SUCCESS
                    || !IQDeviceApi.GetResponse(camera.Handle, 200, "Local_", 10)))
                {
                    return "Config default command failed";
                }
                return IQDeviceApi.SendCommand(camera.Handle, "init del 0\r") == ERROR_CODE.SUCCESS ? null : "Reboot command failed";
            }
            finally
            {
                camera.Logout();
            }
        }

        /// <summary>
        /// Sets the password on the camera, and keeps it as the camera's management password once
        /// the camera took it. Returns null on success, else the camera's reply.
        /// </summary>
        private static string ChangeCameraPassword(Camera camera, string newPassword)
        {
            string message;
            // The request still authenticates with the old password; only once the camera accepts
            // the new one is it stored, so later requests use it.
            if (!HttpClient.SetOID(camera.IpAddressStr + ":" + camera.Info.httpPort, camera.AdminPassword, PasswordOid, "TB", newPassword, out message))
            {
                return message;
            }
            camera.AdminPassword = newPassword;
            return null;
        }

        private string[] Ask(string title, string[] captions, string[] values, bool[] masked, Func<string[], string> validator)
        {
            using (DialogInput dlg = new DialogInput(title, captions, values, masked, validator))
            {
                // Returns the dialog's Values in caption order on OK and null otherwise; values
                // prefills the fields, masked hides the chosen ones, and the validator decides
                // whether OK may close the dialog.
                return dlg.ShowDialog(iqmanager) == DialogResult.OK ? dlg.Values : null;
            }
        }

        private static bool Confirm(string question, string title)
        {
            // Only Yes confirms; No or closing the box counts as a refusal.
            return MessageBox.Show(question, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Runs one operation on every camera that has an address and a password, in parallel,
        /// then reports the results; the other cameras count as skipped.
        /// </summary>
        private class CameraBulkOperation : BulkOperation
        {
            /// <summary>
            /// Runs on a pool thread once per target; it returns null on success, otherwise the
            /// reason for the failure.
            /// </summary>
            private readonly Func<Camera, string> operation;
            private readonly Func<AsynchResultWrapper, AsyncCallback> completion;

            /// <param name="operation">Returns null on success, else the reason of the failure.</param>
            /// <param name="completion">The result callback of each camera, or null for the
            /// plain one.</param>
            internal CameraBulkOperation(string opName, List<Camera> cameras, ICameraView cameraView,
                Func<Camera, string> operation, Func<AsynchResultWrapper, AsyncCallback> completion)
                : base(opName, cameras, cameraView)
            {
                this.operation = operation;
                this.completion = completion;
            }

            internal void Start()
            {
                // DoBulkOperation runs on a pool thread and AllDone follows it there; the status
                // and progress are set afterwards on the calling UI thread.
                BulkResetDelegate run = DoBulkOperation;
                run.BeginInvoke(AllDone, run);
                cameraView.ShowStatusText(opName + "...");
                cameraView.ShowProgress(100);
            }

            private void DoBulkOperation()
            {
                // Only cameras with an address and a non-empty password are contacted; if there
                // are none the method returns at once, and AllDone still shows the result.
                List<Camera> targets = cameras.FindAll(c => c.Info.ipAddr != 0 && !string.IsNullOrEmpty(c.AdminPassword));
                if (targets.Count == 0)
                {
                    return;
                }
                // Each target gets its own event, which its callback sets; WaitForAll keeps this
                // pool thread until every camera has finished.
                AutoResetEvent[] events = new AutoResetEvent[targets.Count];
                for (int i = 0; i < targets.Count; i++)
                {
                    events[i] = new AutoResetEvent(false);
                    // These copies are made inside the loop because a lambda that used i would see
                    // the loop's shared variable and not this camera's index.
                    Camera camera = targets[i];
                    AutoResetEvent done = events[i];
                    ResetCameraDelegate d = RunOnCamera;
                    AsyncCallback callback;
                    if (completion != null)
                    {
                        camera.InterrupOpStarted();
                        callback = completion(new AsynchResultWrapper(done, camera));
                    }
                    else
                    {
                        // The event is set in a finally block so that an exception rethrown by
                        // EndInvoke cannot leave WaitForAll waiting.
                        callback = ar => { try { d.EndInvoke(ar); } finally { done.Set(); } };
                    }
                    d.BeginInvoke(camera, callback, d);
                }
                WaitForAll(events);
            }

            private bool RunOnCamera(Camera camera)
            {
                string failure;
                try
                {
                    // An exception from the operation becomes its message, so one camera's failure
                    // is reported like any other and the remaining cameras carry on.
                    failure = operation(camera);
                }
                catch (Exception ex)
                {
                    failure = ex.Message;
                }
                ReportResult(failure == null, camera, failure);
                return failure == null;
            }

            /// <summary>
            /// Ends the background run through the delegate stored in AsyncState, then shows the
            /// combined result; this runs on a pool thread.
            /// </summary>
            private void AllDone(IAsyncResult ar)
            {
                ((BulkResetDelegate)ar.AsyncState).EndInvoke(ar);
                ShowOpResult();
            }
        }
    }
}
