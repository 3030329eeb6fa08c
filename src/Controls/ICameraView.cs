/*
 * Contract for a camera view. Its flags report which camera operations it permits, and its methods
 * return the cameras shown or selected. Callers also use it to push progress, status text, search
 * results and per-camera refreshes into the view, or to remove one camera item.
 */
using System.Collections.Generic;

namespace ObleNex.IQPhoenix.Controls
{
    public interface ICameraView
    {
        bool AllowAssignIP { get; }
        bool AllowEdit { get; }
        bool AllowDelete { get; }
        bool AllowFirmwareUpgrade { get; }
        bool AllowGetConfig { get; }
        bool AllowSetConfig { get; }
        bool AllowFactoryDefault { get; }
        bool AllowBrowser { get; }
        bool AllowSendCmd { get; }
        bool AllowPingCam { get; }
        bool AllowReboot { get; }
        bool AllowChangePassword { get; }
        bool AllowEnterMgmtpassword { get; }
        bool AllowGetLog { get; }
        int VisibleItemCount { get; }
        bool AllowSetOid { get; }

        List<Camera> GetCamerasInView();
        List<Camera> GetSelectedCameras();
        /// <summary>
        /// ShowCameras is driven by a selected tree node, whereas ShowSearchResult receives an
        /// explicit camera list.
        /// </summary>
        void ShowCameras(CameraTreeNode selectedNode);
        void RefreshCameraProperties(Camera camera);
        void ShowProgress(int progress);
        void ShowStatusText(string status);
        bool GroupOrFamilySelected();
        void ShowSearchResult(List<Camera> cameras);
        void RefreshCurrentView();
        void SelectAll();
        void RemoveCameraItem(Camera camera);
    }
}
