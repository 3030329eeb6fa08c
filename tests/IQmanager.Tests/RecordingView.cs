/*
 * Lets operations that report to a camera view run without a window. It grants every permission
 * and returns empty camera lists. Only the status text and the refreshed cameras are kept for
 * tests to read.
 */
using System.Collections.Generic;
using ObleNex.IQPhoenix;
using ObleNex.IQPhoenix.Controls;

namespace IQmanager.Tests
{
    /// <summary>A camera view that keeps the last status text an operation showed.</summary>
    public class RecordingView : ICameraView
    {
        /// <summary>
        /// Overwritten by each ShowStatusText call, so only the last message is kept; tests clear
        /// it before waiting for a new one.
        /// </summary>
        public string Status = "";
        public List<Camera> Refreshed = new List<Camera>();

        public bool AllowAssignIP => true;
        public bool AllowEdit => true;
        public bool AllowDelete => true;
        public bool AllowFirmwareUpgrade => true;
        public bool AllowGetConfig => true;
        public bool AllowSetConfig => true;
        public bool AllowFactoryDefault => true;
        public bool AllowBrowser => true;
        public bool AllowSendCmd => true;
        public bool AllowPingCam => true;
        public bool AllowReboot => true;
        public bool AllowChangePassword => true;
        public bool AllowEnterMgmtpassword => true;
        public bool AllowGetLog => true;
        public int VisibleItemCount => 0;
        public bool AllowSetOid => true;
        public List<Camera> GetCamerasInView() => new List<Camera>();
        public List<Camera> GetSelectedCameras() => new List<Camera>();
        public void ShowCameras(CameraTreeNode selectedNode) { }
        /// <summary>
        /// Locked because refreshes can come from several worker threads at once.
        /// </summary>
        public void RefreshCameraProperties(Camera camera) { lock (Refreshed) Refreshed.Add(camera); }
        public void ShowProgress(int progress) { }
        public void ShowStatusText(string status) { Status = status; }
        public bool GroupOrFamilySelected() => false;
        public void ShowSearchResult(List<Camera> cameras) { }
        public void RefreshCurrentView() { }
        public void SelectAll() { }
        public void RemoveCameraItem(Camera camera) { }
    }
}
