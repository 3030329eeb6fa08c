/*
 * Sets one OID to a given value on a batch of cameras over HTTP. SetOid runs on the caller's
 * thread and finds cameras with a zero IP address or an empty admin password. If there are any, it
 * asks the user whether to go on without them, drops them from the shared cameras list and starts
 * DoBulkSetOid asynchronously. DoBulkSetOid starts one SetCamOid call per camera, each paired with
 * its own AutoResetEvent, and waits for all of them. AllSetOidDone then ends the outer call and
 * shows the results. The cameras list must stay unchanged while the per-camera calls run, because
 * each event slot is chosen by a camera's list index.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using ObleNex.IQPhoenix.Utils;
using ObleNex.IQPhoenix.Controls;

namespace ObleNex.IQPhoenix.CamOps
{
    public class BulkSetOid : BulkOperation
    {
        public BulkSetOid(List<Camera> cameras, ICameraView cameraView)
            : base("Set OID", cameras, cameraView)
        {
        }

        public void SetOid(string oid, string value)
        {
            //Check cameras with invalid IP address and invalid password
            List<Camera> invalidCams = new List<Camera>();
            foreach (Camera camera in cameras)
            {
                // A camera counts as invalid if either check fails, and it is added only once.
                if (camera.Info.ipAddr == 0x00 || String.IsNullOrEmpty(camera.AdminPassword))
                {
                    invalidCams.Add(camera);
                }
            }

            // Starting at OK means that when every camera is valid, the operation runs without a
            // prompt.
            DialogResult result = DialogResult.OK;

            if (invalidCams.Count > 0)
            {
                StringBuilder msg = new StringBuilder("The IP address and/or management password " +
                                                      "of the following cameras are invalid." +
                                                      Environment.NewLine);
                foreach (Camera camera in invalidCams)
                {
                    msg.Append(camera.Info.name + "(" + camera.MacAddr + ")" + Environment.NewLine);
                }

                msg.Append("Click OK to continue with only those cameras with valid IP address " +
                           "and password. Click Cancel to cancel the operation");
                result =
                    MessageBox.Show(msg.ToString(), "Set OID", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }

            if (result == DialogResult.OK)
            {
                //Remove the cameras from the list
                foreach (Camera camera in invalidCams)
                {
                    // The cameras are removed before DoBulkSetOid starts, so its event array is
                    // sized to the remaining count only; on Cancel, nothing is removed or started.
                    cameras.Remove(camera);
                }

                //Start bulk Set OID
                BulkSetOidDelegate opDelegate = new BulkSetOidDelegate(DoBulkSetOid);
                // The delegate itself is passed as the async state so that AllSetOidDone can call
                // EndInvoke on the same instance.
                opDelegate.BeginInvoke(oid, value, AllSetOidDone, opDelegate);
                cameraView.ShowStatusText("Setting OID " + oid + " to \"" + value + "\"...");
                cameraView.ShowProgress(100);
            }
        }

        private void AllSetOidDone(IAsyncResult ar)
        {
            BulkSetOidDelegate opDelegate = (BulkSetOidDelegate) ar.AsyncState;
            // EndInvoke rethrows any exception raised inside DoBulkSetOid.
            opDelegate.EndInvoke(ar);
            
            ShowOpResult();
        }
        
        private void DoBulkSetOid(string oid, string value)
        {
            //Start all the SetOid
            AutoResetEvent[] setOidDone = new AutoResetEvent[cameras.Count];
            for (int i = 0; i < setOidDone.Length; i++)
            {
                setOidDone[i] = new AutoResetEvent(false);
            }
            
            foreach (Camera cam in cameras)
            {
                SetCamOidDelegate opDelegate = new SetCamOidDelegate(SetCamOid);
                // Each camera's event is picked by its list position, so the third camera signals
                // setOidDone[2].
                AsynchResultWrapper wrapper = new AsynchResultWrapper(setOidDone[cameras.IndexOf(cam)], cam);
                opDelegate.BeginInvoke(cam, oid, value, wrapper.SetOidResult, opDelegate);
            }
            
            // Blocks this pool thread until all cameras finish.
            WaitForAll(setOidDone);
        }

        private void SetCamOid(Camera cam, string oid, string value)
        {
            string output;
            // The target is built as "address:port" from the camera's info; any response text is
            // returned in output.
            bool success = HttpClient.SetOID(cam.IpAddressStr + ":" + cam.Info.httpPort,
                                             cam.AdminPassword, oid, "TB", value, out output);

            // This runs on a pool thread, once for each camera.
            ReportResult(success, cam, output);
        }
    }
}
