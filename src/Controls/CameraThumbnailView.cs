using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Threading;

using ObleNex.IQPhoenix.Utils;
using ObleNex.IQPhoenix.Properties;
using Utils;

namespace ObleNex.IQPhoenix.Controls
{
    /// <summary>
    /// Thumbnail view which is the container for the camera thumbnails.
    /// </summary>
    public partial class CameraThumbnailView : FlowLayoutPanel, ICameraView, ICameraEdit
    {
        #region member variables



        /// <summary>current versions selected camera</summary>
        private List<Camera> selectedCameras;

		/// <summary>reference to the iqmanager container</summary>
		private IQmanager iqmanager;

        private IQmanagerClipboard clipboard;

        private ThumbnailIntervalChanged intervalChangedCallback;
		
        /// <summary>Delegate member variable for refreshing the current view.</summary>
        private ThreadStart refreshCurrentViewDelegate = null;

        #endregion
       #region Constructors

        /// <summary>
        /// Instantiate an instance of the <see cref="CameraThumbnailView" />
        /// </summary>
        public CameraThumbnailView()
		{
			InitializeComponent();
            this.selectedCameras = new List<Camera>();
            this.refreshCurrentViewDelegate = new ThreadStart(this.RefreshCurrentView);
        }

        #endregion Constructors
        #region member method

        /// <summary>
        /// initialize this view
        /// </summary>
        public void Init(IQmanager iqmgr)
        {
            this.iqmanager = iqmgr;
            this.clipboard = iqmgr.Clipboard;
        }

        /// <summary>
        /// show the cameras in this view
        /// </summary>
        /// <param name="camTreenode">tree node being selected</param>
        public void ShowCameras(CameraTreeNode camTreenode)
        {
            // The selection is dropped first because StopShowCamImages then removes every
            // thumbnail; a selection kept across the switch would point at cameras no longer
            // shown.
            this.selectedCameras.Clear();
            this.SuspendLayout();
            this.StopShowCamImages();
            // Each thumbnail's image start is staggered 100 ms after the one before, wrapping back
            // to 0 once the delay passes 2000. For example, the 21st camera starts at 2000 ms and
            // the 22nd at 0 ms, so no camera ever waits more than 2 s.
            int delay = 0;
            List<Camera> cams = new List<Camera>();
            foreach (KeyValuePair<string, Camera> kv in camTreenode.Cameras)
            {
                cams.Add(kv.Value);
            }
            // Cameras are added in name order, so the flow layout shows them sorted no matter how
            // the tree node's dictionary enumerates them.
            cams.Sort(new Comparison<Camera>(CameraDiscovery.CamComparisonByName));
            foreach (Camera cam in cams)
            {
                Thumbnail thumb = new Thumbnail(cam, this);
                this.Controls.Add(thumb);
                thumb.StartShowCamImage(delay);
                delay = delay + 100;
                if (delay > 2000)
                {
                    delay = 0;
                }
                
            }
            // Layout stays suspended while the thumbnails are added, so the panel lays out once
            // instead of once per camera.
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public void AddIntervalChangedCallback(ThumbnailIntervalChanged callback)
        { this.intervalChangedCallback += callback; }

        public void RemoveIntervalChangedCallback(ThumbnailIntervalChanged callback)
        { this.intervalChangedCallback -= callback; }

        public void OnIntervalChanged(int newInvervalSec)
        {
            if (this.intervalChangedCallback != null)
            { this.intervalChangedCallback(newInvervalSec); }
        }

        public void ShowSearchResult(List<Camera> cameras)
        {
            // A null or empty result leaves the view untouched rather than clearing it.
            if (cameras == null || cameras.Count == 0) { return;  }
            // Thumbnails to remove are gathered first because removing from Controls while
            // enumerating it would break the foreach.
            List<Thumbnail> thumbToRemove = new List<Thumbnail>();
            // Thumbnails not found in the result list are removed, and their cameras leave the
            // selection with them.
            foreach (Thumbnail t in this.Controls)
            {
                if (!cameras.Contains(t.AssociatedCamera))
                {
                    thumbToRemove.Add(t);
                }
            }
            this.SuspendLayout();
            foreach (Thumbnail t in thumbToRemove)
            {
                t.StopShowCamImage();
                this.Controls.Remove(t);
                this.selectedCameras.Remove(t.AssociatedCamera);
                t.Dispose();
            }
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// refresh current view. Thread safe.
        /// </summary>
        public void RefreshCurrentView()
        {
            // When called off the UI thread, the call is marshalled through the cached delegate
            // and blocks until the UI thread has refreshed every thumbnail.
            if (this.InvokeRequired) { this.Invoke(this.refreshCurrentViewDelegate); return;  }
            foreach (Thumbnail thumb in this.Controls)
            {
                thumb.RefreshThumbnail();
            }
        }

        public void SelectAll()
        {
            foreach (Thumbnail thumb in this.Controls)
            {
                thumb.ToggleSelect(true);
                if (!this.selectedCameras.Contains(thumb.AssociatedCamera))
                {
                    this.selectedCameras.Add(thumb.AssociatedCamera);
                }
            }
        }

        public int VisibleItemCount
        { get { return this.Controls.Count; } }


        /// <summary>
        /// camera info to be shown in the tooltip for a thumb
        /// </summary>
        private static string CameraTooltip(Camera cam)
        {
            // Placeholder {0} is the line break, so each field goes on its own line of the
            // tooltip.
            string tipFormat = "Name: {1}{0}Type: {2}{0}IP: {3}{0}Port: {4}{0}Firmware version: {5}";
            return string.Format(tipFormat,
                Environment.NewLine,
                cam.Info.name,
                cam.Info.product,
                Util.GetIPStringFromNetworkOrder(cam.Info.ipAddr),
                cam.Info.httpPort,
                cam.Info.firmwareVersion);
        }

        /// <summary>
        /// stop intializing the thumbnails and free resources
        ///
        /// </summary>
        public void StopShowCamImages()
        {
            // Each thumbnail's image display is stopped before the controls are cleared, so no
            // thumbnail is left loading images after it has left the panel. Disposing a thumbnail
            // takes it out of Controls, so a copy is walked.
            foreach (Thumbnail thumb in new System.Collections.ArrayList(this.Controls))
            {
                thumb.StopShowCamImage();
                thumb.Dispose();
            }
            this.Controls.Clear();
            return;
        }

        #region ICameraView Members

        /// <summary>
        /// return if we allow factory default the given cameras
        /// </summary>
        private bool AllowMultipleCamOp
        {
            get
            {
                if (this.selectedCameras.Count < 1) { return false; }
                if (this.selectedCameras.Count == 1) { return (this.selectedCameras[0].Info.ipAddr == 0) ? false : true; }
                else
                {
                    bool allow = true;
                    int cnt = 0;
                    foreach (Camera cam in this.selectedCameras)
                    {
                        if (cam.Info.ipAddr == 0 || string.IsNullOrEmpty(cam.AdminPassword)) { cnt++; }
                    }
                    if (cnt == this.selectedCameras.Count)
                    {
                        allow = false;
                    }
                    return allow;
                }
            }
        }

        /// <summary>
        /// get the list of the currently selected cameras
        /// </summary>
        /// <returns></returns>
        public List<Camera> GetSelectedCameras()
        {
            // This returns the live list rather than a copy, so callers see later selection
            // changes, and anything they change alters this view's selection.
            return this.selectedCameras;
        }
        
        /// <summary>
        /// remove a camera item from the display
        /// </summary>
        /// <param name="camera"></param>
        public void RemoveCameraItem(Camera camera)
        {
            // Thumbnails are looked up by key, so this depends on each Thumbnail's Name being its
            // camera's MacAddr. If no control has that key, nothing happens. The camera is not
            // taken out of selectedCameras here.
            if (this.Controls.ContainsKey(camera.MacAddr))
            {
                Control thumb = this.Controls[camera.MacAddr];
                this.Controls.RemoveByKey(camera.MacAddr);
                thumb.Dispose();
            }
            return;
        }

        /// <summary>
        /// Get the cameras in this view
        /// </summary>
        /// <returns></returns>
        public List<Camera> GetCamerasInView()
        {
            List<Camera> rtn = new List<Camera>();

            foreach ( Thumbnail thumb in this.Controls) 
            {
                Camera cam = thumb.AssociatedCamera;
                if (cam != null)
                {
                    rtn.Add(cam);
                }
            }

            return rtn;
        }

        /// <summary>
        /// return if we allow factory default the given cameras
        /// </summary>
        public bool AllowFactoryDefault 
        {
            get
            {
                return this.AllowMultipleCamOp;
            }
        }

        /// <summary>
        /// return if we allow factory show camera in browser window
        /// </summary>
        public bool AllowBrowser
        {
			get { return AllowPingCam; }
        }

        /// <summary>
        /// return if we allow sending commands to the given cameras
        /// </summary>
        public bool AllowSendCmd
        {
			get
			{
				if (this.selectedCameras.Count != 1) { return false; }
				else
				{
					Camera cam = this.selectedCameras[0];
					return cam.IsGsauce && cam.Info.ipAddr != 0;
				}
			}
        }

        /// <summary>
        /// return if we allow ping the given cameras
        /// </summary>
        public bool AllowPingCam
        {
            get
            {
				if (this.selectedCameras.Count < 1 || GroupOrFamilySelected())
				{
					return false;
				}
				if (this.selectedCameras.Count == 1)
				{
					return this.selectedCameras[0].Info.ipAddr == 0 ? false : true;
				}
				bool allow = true;
				int cnt = 0;
				foreach (Camera cam in this.selectedCameras)
				{
					if (cam.Info.ipAddr == 0)
					{
						cnt++;
					}
				}
				if (cnt == this.selectedCameras.Count)
				{
					allow = false;
				}
				return allow;
            }
        }

        /// <summary>
        /// return if we allow rebooting the given cameras
        /// </summary>
        public bool AllowReboot
        {
            get
            {

                return this.AllowMultipleCamOp ;
            }
        }

        /// <summary>
        /// return if we allow change password for the given cameras
        /// </summary>
        public bool AllowChangePassword
        {
            get
            {
                return this.AllowMultipleCamOp;
            }
        }

        /// <summary>
        /// return if we allow getting log the given cameras
        /// </summary>
        public bool AllowGetLog
        {
            get
            {

                return false;
            }
        }

        /// <summary>
        /// return if we allow setting admin/management password to the given cameras
        /// </summary>
        public bool AllowEnterMgmtpassword
        {
            get
            {
                // A management password can be entered for any non-empty selection, whatever the
                // cameras' addresses.
                return this.selectedCameras.Count >0 ;
            }
        }

        /// <summary>
        /// return if we allow this operation(s) for the given the cameras
        /// </summary>
        public bool AllowAssignIP
        {
            get
            {
                if (this.selectedCameras.Count < 1) { return false; }
                if (this.selectedCameras.Count == 1) { return true; }
                else
                {
                    bool allow = true;
                    int cnt = 0;
                    foreach (Camera cam in this.selectedCameras)
                    {
                        if (string.IsNullOrEmpty(cam.AdminPassword)) { cnt++; }
                    }
                    if (cnt == this.selectedCameras.Count)
                    {
                        allow = false;
                    }
                    return allow;
                }
            }
        }

        /// <summary>
        /// return if we allow this operation(s) for the given the cameras
        /// </summary>
        public bool AllowEdit
        {
            get
            {
                return this.selectedCameras.Count == 1 && this.selectedCameras[0].Info.ipAddr != 0;
            }
        }

        /// <summary>
        /// return if we allow this operation(s) for the given the cameras
        /// </summary>
        public bool AllowCopy
        {
            get
            {
                return this.selectedCameras.Count > 0;
            }
        }

        /// <summary>
        /// return if we allow this operation(s) for the given the cameras
        /// </summary>
        public bool AllowPaste
        {
            get
            {
                return this.iqmanager.treeviewCameras.AllowPaste;
            }
        }

        /// <summary>
        /// return if we allow this operation(s) for the given the cameras
        /// </summary>
        public bool AllowDelete
        {
            get
            {
                return this.selectedCameras.Count > 0;
            }
        }

        /// <summary>
        /// return if we allow this operation(s) for the given the cameras
        /// </summary>
        public bool AllowSelectedAll
        {
            get
            {
                return this.Controls.Count>0;
            }
        }

        /// <summary>
        /// return if we allow this operation(s) for the given the cameras
        /// </summary>
        public bool AllowFind
        {
            get
            {
                // Find is offered only when more than one thumbnail is shown, since filtering a
                // single camera gains nothing.
                return this.Controls.Count>1;
            }
        }

        /// <summary>
        /// event handler for the menu item "copy"
        /// </summary>
        public void OnCopyClick(object obj, EventArgs e)
        {
            if (this.selectedCameras.Count == 0) { return; }
            // The clipboard gets a new list holding the same Camera objects. Later selection
            // changes do not alter what was copied, but changes to the cameras themselves still
            // show through.
            List<Camera> clone = new List<Camera>();
            foreach (Camera cam in this.selectedCameras)
            {
                clone.Add(cam);
            }
            this.clipboard.Content = clone;
        }

        /// <summary>
        /// event handler for the menu item "paste".
        /// </summary>
        public void OnPasteClick(object sender, EventArgs e)
        {
            CameraTreeNode selectedNode = this.iqmanager.GetSelectedNode();
            // Pasting only works into a group node; any other selected node makes this a silent
            // no-op.
            if (selectedNode == null || !(selectedNode is CameraTreeNodeGroup))
            {
                return;
            }
            CameraTreeNodeGroup targetTreeGrp = (CameraTreeNodeGroup)(selectedNode);
            targetTreeGrp.PasteItem(this.clipboard.Content);
            // The group is re-selected so the view reloads and shows the pasted cameras.
            this.iqmanager.OnAfterTreeNodeSelect(targetTreeGrp);
        }

        /// <summary>
        /// event handler for the menu item "delete".
        /// </summary>
        public void OnDeleteClick(object sender, EventArgs e)
        {
            if (this.selectedCameras.Count > 0)
            {
                DialogResult drDialog = MessageBox.Show("Are you sure you want to delete the selected item(s)?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (drDialog == DialogResult.Yes)
                {
                    CameraTreeNode selectedNode = this.iqmanager.GetSelectedNode();
                    
                    StringBuilder sb = new StringBuilder("");
                    foreach (Camera cam in this.selectedCameras)
                    {
                        // When the selected node is not a group, a camera that belongs to a group
                        // cannot be deleted here. It is listed in the message instead and stays in
                        // the view. If no node is selected at all, nothing is removed.
                        if (cam.BelongToGroup && !(selectedNode is CameraTreeNodeGroup))
                        {
                            sb.Append(Environment.NewLine + cam + ": " + cam.GroupPathStr);
                        }
                        else if (selectedNode != null)
                        {
                            selectedNode.RemoveCamera(cam);
                            this.RemoveCameraItem(cam);
                            // The default configuration is saved once for each camera removed from
                            // a group, not once per delete.
                            if (selectedNode is CameraTreeNodeGroup) { this.iqmanager.SaveDefaultConfig(); }
                        }
                    }
                    // The deleted cameras leave the selection with their thumbnails.
                    this.selectedCameras.RemoveAll(cam => !this.Controls.ContainsKey(cam.MacAddr));
                    if (sb.Length > 0)
                    {
                        MessageBox.Show("The following cameras are in groups and cannot be deleted:" + sb.ToString(),
                            "Cannot Delete", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// return if we allow firmware upgrade the given cameras
        /// </summary>
        public bool AllowFirmwareUpgrade
        {
            get
            {
                if (this.selectedCameras.Count < 1) { return false; }
                if (this.selectedCameras.Count == 1) { return this.selectedCameras[0].Info.ipAddr==0?false:true; }
                else
                {
                    bool allow = true;
                    uint platform = this.selectedCameras[0].Info.platform;
                    int cnt = 0;
                    foreach (Camera cam in this.selectedCameras)
                    {
                        // One camera on a different platform blocks the whole selection, even when
                        // every other camera would qualify.
                        if (cam.Info.platform != platform) { return false; }
                        // A camera counts as unusable when it has no address or no admin password.
                        // The operation is refused only when every selected camera is unusable, so
                        // a mixed selection is still allowed.
                        if (cam.Info.ipAddr == 0 || string.IsNullOrEmpty(cam.AdminPassword)) { cnt++; }
                    }
                    if (cnt == this.selectedCameras.Count)
                    {
                        allow = false;
                    }
                    return allow;
                }
            }
        }

        /// <summary>
        /// return if we allow setting oid the given cameras
        /// </summary>
        public bool AllowSetOid
        {
            get
            {
                if (this.selectedCameras.Count < 1) { return false; }
                if (this.selectedCameras.Count == 1) { return (this.selectedCameras[0].Info.ipAddr == 0) ? false : true; }
                else
                {
                    bool allow = true;
                    int cnt = 0;
                    foreach (Camera cam in this.selectedCameras)
                    {
                        if (cam.Info.ipAddr == 0 || string.IsNullOrEmpty(cam.AdminPassword)) { cnt++; }
                    }
                    if (cnt == this.selectedCameras.Count)
                    {
                        allow = false;
                    }
                    return allow;
                }
            }
        }

        /// <summary>
        /// return if we allow getting configurations for the given cameras
        /// </summary>
        public bool AllowGetConfig
        {
            get
            {
                if (this.selectedCameras.Count != 1)
                { return false; }
                return this.selectedCameras[0].Info.ipAddr == 0 ? false : true;
            }
        }

        /// <summary>
        /// return if we allow setting configurations for the given cameras
        /// </summary>
        public bool AllowSetConfig
        {
            get
            {
                if (this.selectedCameras.Count < 1) { return false; }
                if (this.selectedCameras.Count == 1) 
                {
                    return (this.selectedCameras[0].Info.ipAddr == 0) ? false : true; 
                }
                else
                {
                    bool allow = true;
                    uint platform = this.selectedCameras[0].Info.platform;
                    int cnt = 0;
                    foreach (Camera cam in this.selectedCameras)
                    {
                        if (cam.Info.platform != platform) { return false; }
                        if (cam.Info.ipAddr == 0 || string.IsNullOrEmpty(cam.AdminPassword)) { cnt++; }
                    }
                    if (cnt == this.selectedCameras.Count)
                    {
                        allow = false;
                    }
                    return allow;
                }
                
            }
        }

        /// <summary>
        /// populate UI with new camera info (communication states unchanged)
        /// </summary>
        public void RefreshCameraProperties(Camera camera)
        {
        }

        public void ShowProgress(int progress)
        {
            this.iqmanager.StatusStrip.ShowProgress(progress);
        }

        public void ShowStatusText(string status)
        {
            this.iqmanager.StatusStrip.ShowStatusText(status);
        }


       /// <summary>
        /// see if group selected
        /// </summary>
        /// <returns></returns>
        public bool GroupOrFamilySelected()
        {
            return false;
        }

        

        #endregion

        #endregion
        #region static methods

        /// <summary>
        /// event handle for mouse clicking on the camera view
        /// </summary>
        private void CameraThumbnailView_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicking empty space in the panel clears the whole selection and un-highlights every
            // thumbnail.
            this.Focus();
            this.selectedCameras.Clear();
            foreach (object o in this.Controls)
            {
                if (o is Thumbnail)
                {
                    Thumbnail thumb = (Thumbnail)o; thumb.ToggleSelect(false);
                }
            }
        }

        internal void OnThumnailClicked(Thumbnail thumbnail)
        {
            this.Focus();
            // The test is for Control or Shift alone; with both held, the click falls through to a
            // single selection. Shift adds just the clicked camera, with no range selection, and a
            // second modifier-click never deselects.
            if (Control.ModifierKeys == Keys.Control || Control.ModifierKeys == Keys.Shift)
            {
                thumbnail.ToggleSelect(true);
                if (!this.selectedCameras.Contains(thumbnail.AssociatedCamera))
                {
                    this.selectedCameras.Add(thumbnail.AssociatedCamera);
                }
            } 
            else
            {
                SelectSingleCam(thumbnail);
            }
        }

        private void SelectSingleCam(Thumbnail thumbnail)
        {
            this.selectedCameras.Clear();
            foreach (object o in this.Controls)
            {
                // Every other thumbnail is deselected, leaving the clicked one as the only camera
                // in selectedCameras.
                if (o is Thumbnail && !object.ReferenceEquals(o, thumbnail)) 
                { 
                    Thumbnail thumb = (Thumbnail)o;
                    thumb.ToggleSelect(false);
                }
            }
            thumbnail.ToggleSelect(true);
            this.selectedCameras.Add(thumbnail.AssociatedCamera);
        }

        /// <summary>
        /// event handler for mousing hover over this camera
        /// </summary>
        public void OnThumbnailMouseHover(object thumbnail, Camera cam)
        {
            // The tooltip is shown for up to 30 seconds, which overrides the AutoPopDelay of 5000
            // set in the designer.
            this.toolTipCamProperties.Show(CameraTooltip(cam), (Control)thumbnail, 30000);
        }

        private void CameraThumbnailView_Enter(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
