/*
 * Collects the outcome of one operation run over many cameras and reports it once all are done. A
 * subclass reports each camera through ReportResult, which sorts it into the failure, success and
 * warning lists. Each list is locked on its own, so results can arrive from several threads.
 * WaitForAll blocks until every camera's event has been signalled, EndBulkRun wraps the completion
 * callback, and RediscoverAllCameras refreshes camera data afterwards. ShowOpResult belongs at the
 * end, since it turns the lists into the status line counts and the message box.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using ObleNex.IQPhoenix.Controls;

namespace ObleNex.IQPhoenix.CamOps
{
    public class BulkOperation
    {
        /// <summary>
        /// Used as the prefix of log lines, status text and message box captions.
        /// </summary>
        protected string opName;
        protected List<Camera> cameras;
        protected ICameraView cameraView;

        /// <summary>
        /// A camera that succeeds with a warning is entered in both successList and warningList.
        /// Failure and warning entries carry the message after the display string.
        /// </summary>
        protected readonly List<string> failureList;
        protected readonly List<string> successList;
        protected readonly List<string> warningList;        // succeeded with warning(s)
        
        /// <param name="opName">Name of the operation</param>
        /// <param name="cameras">List of target cameras</param>
        public BulkOperation(string opName, List<Camera> cameras, ICameraView cameraView)
        {
            this.opName = opName;
            this.cameras = cameras;
            this.cameraView = cameraView;

            failureList = new List<string>();
            successList = new List<string>();
            warningList = new List<string>();
        }
        
        void ReportFailure(string camDisplayString)
        {
            lock (failureList)
            {
                failureList.Add(camDisplayString);
            }
        }

        void ReportSuccess(string camDisplayString)
        {
            lock (successList)
            {
                successList.Add(camDisplayString);
            }
        }

        void ReportWarning(string camDisplayString)
        {
            lock (warningList)
            {
                warningList.Add(camDisplayString);
            }
        }

        /// <summary>
        /// Waits for the event of every camera in turn and then releases it. Unlike
        /// WaitHandle.WaitAll it takes any number of events, none included.
        /// </summary>
        protected static void WaitForAll(AutoResetEvent[] events)
        {
            foreach (AutoResetEvent done in events)
            {
                // An AutoResetEvent stays signalled until a wait consumes it, so an event set
                // before its turn in the loop is not missed. Each event is closed after its wait
                // and cannot be used again.
                done.WaitOne();
                done.Close();
            }
        }

        /// <summary>
        /// Ends the bulk run on its completion callback. A run that threw, for example on a file
        /// that could not be read, is logged and shown instead of ending the process.
        /// </summary>
        protected void EndBulkRun(Action endInvoke)
        {
            try
            {
                // Any exception the callback raises is caught below, so a failed run ends in a log
                // entry and an error box.
                endInvoke();
            }
            catch (Exception ex)
            {
                Program.logger.Error(opName + " failed: " + ex.Message, ex);
                MessageBox.Show(opName + " failed: " + ex.Message, opName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected void RediscoverAllCameras()
        {
            Program.logger.Info("Bulk operation " + opName + ": Rediscover all cameras");
            
            bool containsLocal = false;
            List<Camera> freshCameras = null;
            
            // Stops at the first local camera; a list with none skips local discovery entirely.
            foreach (Camera camera in cameras)
            {
                if (camera.IsLocal)
                {
                    containsLocal = true;
                    break;
                }
            }
            
            if (containsLocal)
            {
                // One discovery pass serves all local cameras in the list.
                freshCameras = CameraDiscovery.DiscoverLocalCameras();
                foreach (Camera camera in cameras)
                {
                    if (camera.IsLocal)
                    {
                        // Contains and IndexOf use Camera.Equals, so a freshly discovered object
                        // with the same MAC bytes matches even though it is a different instance.
                        if (freshCameras.Contains(camera))
                        {
                            // Only Info, FromConfig and IsLocal are taken over; the login handle,
                            // password, groups and tree nodes of the existing object stay as they
                            // were.
                            camera.CopyProperties(freshCameras[freshCameras.IndexOf(camera)]);
                        }
                        else
                        {
                            // A local camera absent from the fresh list is rediscovered on its
                            // own.
                            CameraDiscovery.RediscoverCamera(camera);
                        }
                    }
                }
            }

            // Every camera is refreshed in the view, including non-local ones that were not
            // rediscovered.
            foreach (Camera camera in cameras)
            {
                cameraView.RefreshCameraProperties(camera);
            }
        }


        /// <summary>
        /// For example, true with "timeout" adds "Cam(MAC)" to successList and "Cam(MAC) timeout"
        /// to warningList. False with a null message adds "Cam(MAC) " to failureList.
        /// </summary>
        protected void ReportResult(bool result, Camera camera, string errMsg)
        {
            if (result)
            {
                ReportSuccess(camera.DisplayString);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    ReportWarning(camera.DisplayString + " " + errMsg);
                }
            }
            else
            {
                ReportFailure(camera.DisplayString + " " + (errMsg != null ? errMsg : ""));
            }
        }

        internal void ShowOpResult()
        {
            Program.logger.Info("All " + opName + " done.");

            // Stays null when there are no failures or warnings, and then no message box is shown.
            string resultMsg = null;            

            if (failureList.Count > 0)
            {
               System.Text.StringBuilder sb = 
                   new System.Text.StringBuilder(opName + " for the following camera(s) failed:" + System.Environment.NewLine);
               
               foreach (string failure in failureList)
               {
                   sb.Append(failure + System.Environment.NewLine);
               }

               resultMsg = sb.ToString();
            }

            if (warningList.Count > 0)
            {
                System.Text.StringBuilder sb =
                    new System.Text.StringBuilder(opName + " for the following camera(s) succeeded with warnings:" + System.Environment.NewLine);

                foreach (string warning in warningList)
                {
                    sb.Append(warning + System.Environment.NewLine);
                }

                if (resultMsg == null)
                {
                    resultMsg = sb.ToString();
                }
                else
                {
                    // The failure section comes first, followed by a blank line and the warning
                    // section.
                    resultMsg = resultMsg + System.Environment.NewLine + sb;
                }
            }

            int totalCameras = cameras.Count;
            // Warnings are already counted as successes, so skipped is the remainder. For example,
            // 10 cameras with 6 successes (2 of them warned) and 1 failure show 6 succeeded, 1
            // failed, 3 skipped.
            string showInStatus = string.Format(opName + " completed. {0} succeeded, {1} failed, {2} skipped", successList.Count, failureList.Count, totalCameras - successList.Count - failureList.Count);
            cameraView.ShowStatusText(showInStatus);
            cameraView.ShowProgress(-1);

            if (resultMsg != null)
            {
                MessageBox.Show(resultMsg, "Failures/Warnings", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
