/*
 * Runs the main window: it ties the camera tree, the details list and the thumbnail view together
 * and sends menu and toolbar commands to shared helpers. The field cameraView holds whichever of
 * the two right-hand views is in front. The View, Tools, Select All and Find handlers act on it,
 * so every view switch must update both the field and the z-order together. Local discovery runs
 * on a BackgroundWorker and global discovery through a dialog callback, and both end by selecting
 * a root tree node and calling PlaceCameras. Camera configuration is read from an XML file at load
 * and written back on closing, while window size, state and thumbnail interval go to application
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;

using ObleNex.IQPhoenix.Controls;
using ObleNex.IQPhoenix.CamOps;
using ObleNex.IQPhoenix.Dialogs;
using ObleNex.IQPhoenix.Utils;
using ObleNex.IQPhoenix.Properties;

namespace ObleNex.IQPhoenix
{
    /// <summary>
    /// Main form for the camera manager.
    /// </summary>
    public partial class IQmanager : Form
    {
        /// <summary>
        /// A relative path, so File.Exists and the save resolve it against the process working
        /// directory rather than the executable folder. Both the startup import in IQmanager_Load
        /// and SaveDefaultConfig on closing use this same file.
        /// </summary>
        private readonly string CONFIGURATION_FILE = "Cameras.xml";
        /// <summary>
        /// Created in the constructor's runtime block and handed out through the Clipboard
        /// property.
        /// </summary>
        private IQmanagerClipboard clipboard;
        /// <summary>
        /// Runs the camera commands on lists taken from cameraView. The same instance is given to
        /// the context menu, so the menu bar and the right-click menu share one set of operations.
        /// </summary>
        private CameraOperations camOperations;
        /// <summary>
        /// Holds the drag and drop handlers attached to the tree and list events in the
        /// constructor. It receives the tree, the list and the thumbnail view so it can work across
        /// them.
        /// </summary>
        private DragDropHandler dragDropHandler;

        // help file control
        private Process helpProc;

        /// <summary>
        /// Constructor.
        /// </summary>
        public IQmanager()
        {
            // Must run first, because it creates every control the rest of the constructor
            // dereferences and attaches handlers to.
            InitializeComponent();

            // Everything inside this block is runtime wiring: helper objects, view initialisation
            // and event handlers that the designer file does not attach.
            if (!this.DesignMode)
            {
                this.clipboard = new IQmanagerClipboard();
                this.dragDropHandler = new DragDropHandler(this,
                                        this.treeviewCameras,
                                        this.listViewCamDetails,
                                        this.cameraThumbnailView);

                // Default to camera details view
                this.cameraView = this.listViewCamDetails;

                // Built before the context menu's Init below, which receives this same instance.
                this.camOperations = new CameraOperations(this);

                // Each view gets a reference to the form before any handler below can fire on it.
                this.treeviewCameras.Init(this);

                this.listViewCamDetails.Init(this);

                this.cameraThumbnailView.Init(this);

                this.camOpsContextMenu.Init(this, camOperations);

                // The list and the thumbnail view both sit in Panel2, stacked on each other.
                // Bringing the list to the front makes it the visible one, which matches the
                // cameraView default set above.
                this.listViewCamDetails.BringToFront();

                // The menu bar and the toolbar each have a Details and a Thumbnail item. Both
                // pairs go to the same two handlers, which check either item's Checked state.
                this.detailsToolStripMenuItem.Click += new System.EventHandler(OnMenuViewDetails);
                this.thumbnailToolStripMenuItem.Click += new System.EventHandler(OnMenuViewThumbnails);
                this.toolBarMenuItemDetails.Click += new System.EventHandler(OnMenuViewDetails);
                this.toolBarMenuItemThumbnail.Click += new System.EventHandler(OnMenuViewThumbnails);

                // Each interval item stores its value in settings and passes it to the thumbnail
                // view. IQmanager_Load restores which item is checked.
                this.toolStripMenuItem5Sec.Click += new System.EventHandler(this.toolStripMenuItem5Sec_Click);
                this.toolStripMenuItem10Sec.Click += new System.EventHandler(this.toolStripMenuItem10Sec_Click);
                this.toolStripMenuItem15Sec.Click += new System.EventHandler(this.toolStripMenuItem15Sec_Click);
                this.toolStripMenuItem30Sec.Click += new System.EventHandler(this.toolStripMenuItem30Sec_Click);
                this.toolStripMenuItem60Sec.Click += new System.EventHandler(this.toolStripMenuItem60Sec_Click);

                // List drag events go to the handler. AllowDrop is already set on the list and the
                // tree in the designer, so these events can fire.
                this.listViewCamDetails.DragEnter += new DragEventHandler(this.dragDropHandler.CameraListView_DragEnter);
                this.listViewCamDetails.GiveFeedback += new GiveFeedbackEventHandler(this.dragDropHandler.CameraListView_GiveFeedback);
                this.listViewCamDetails.ItemDrag += new ItemDragEventHandler(this.dragDropHandler.CameraListView_ItemDrag);
                this.listViewCamDetails.DragOver += new DragEventHandler(this.dragDropHandler.CameraListView_DragOver);
                this.listViewCamDetails.DragDrop += new DragEventHandler(this.dragDropHandler.CameraListView_DragDrop);

                // Tree drag events also go to the handler, so cameras can be dragged between tree
                // nodes and between the tree and the list.
                this.treeviewCameras.ItemDrag += new ItemDragEventHandler(this.dragDropHandler.CameraTreeView_ItemDrag);
                this.treeviewCameras.DragEnter += new DragEventHandler(this.dragDropHandler.CameraTreeView_DragEnter);
                this.treeviewCameras.DragLeave += new EventHandler(this.dragDropHandler.cameratreeView_DragLeave);
                this.treeviewCameras.DragDrop += new DragEventHandler(this.dragDropHandler.CameraTreeView_DragDrop);
                this.treeviewCameras.DragOver += new DragEventHandler(this.dragDropHandler.CameraTreeView_DragOver);
                this.treeviewCameras.GiveFeedback += new GiveFeedbackEventHandler(this.dragDropHandler.CameraTreeView_GiveFeedback);
            }
        }

        #region properties

        /// <summary>
        /// Property wrapper for the clipboard.
        /// </summary>
        public IQmanagerClipboard Clipboard
        {
            // Null only if the constructor's runtime block was skipped.
            get { return clipboard; }
        }

        #endregion

        #region TreeNode event handling

        /// <summary>
        /// Callback notification of when the tree view node selection changed.
        /// </summary>
        /// <param name="node">Tree node that is selected.</param>
        internal void OnAfterTreeNodeSelect(CameraTreeNode node)
        {
            // Nothing happens, not even a status update, while no view is assigned.
            if (this.cameraView != null)
            {
                this.cameraView.ShowCameras(node);
                // The item count adds direct child nodes to cameras. For example, a node with 12
                // cameras and 3 subgroups shows "path: 15 items".
                statusStrip.ShowStatusText(node.FullPath + ": " + (node.CameraCount+node.Nodes.Count) + " items");
            }
        }
        #endregion

        #region Discovery

        private void OnMenuSearchLocal(Object obj, EventArgs ea)
        {
            // RunWorkerAsync throws InvalidOperationException on a busy worker. If a run is still
            // going, this loop keeps pumping window messages until it finishes, then starts a
            // fresh run.
            while (this.discoveryWorker.IsBusy)
            {
                Application.DoEvents();
            }

            this.discoveryWorker.RunWorkerAsync();
            this.statusStrip.ShowStatusText("Discovering local cameras...");
            // Started here and ended by ShowProgress(-1) in discoveryWorker_RunWorkerCompleted.
            this.statusStrip.ShowProgress(100);
        }

        private void OnMenuSearchGlobal(Object obj, EventArgs ea)
        {
            // The dialog is modeless (Show, not ShowDialog), so the toolbar button is disabled
            // until searchGlobalDlg_Closed re-enables it. Results come back through
            // GlobalDisoveryCallback.
            DialogSearchGlobal searchGlobalDlg = new DialogSearchGlobal(this.GlobalDisoveryCallback, this);
            searchGlobalDlg.Closed+=new EventHandler(searchGlobalDlg_Closed);
            searchGlobalDlg.Show();
            this.toolStripBtnSearchGlobal.Enabled = false;
            this.statusStrip.ShowStatusText("Discovering global cameras...");
        }

        void searchGlobalDlg_Closed(object sender, EventArgs e)
        {
            this.toolStripBtnSearchGlobal.Enabled = true;
        }

        /// <summary>
        /// Method called by DialogSearchGlobal to assigned an IP addresss range for global search.
        /// Globaln search will always mark the root of the tree (treenodeGlobal).
        /// </summary>
        /// <param name="startIp">IP address fromname string, e.g., 10.0.0.1</param>
        /// <param name="endIp">IP address to, e.g., 10.0.1.254</param>
        internal void SetGlobalSearchRange(string startIp, string endIp)
        {
            this.treeviewCameras.treenodeGlobal.StartIpOrder = startIp;
            this.treeviewCameras.treenodeGlobal.EndIpOrder = endIp;
        }

        /// <summary>
        /// Property wrapper for accessing cameras found in the global search range.
        /// </summary>
        internal Dictionary<string, Camera> KnowCamerasInRange
        {
            get
            {
                // Gives callers the global root node's map of cameras it knows within the current
                // search range.
                return this.treeviewCameras.treenodeGlobal.KnowCamerasInSearchRange;
            }
        }

        /// <summary>
        /// Called by after global search finishes a discovery run to update the node
        /// tree with results.
        /// </summary>
        /// <param name="discoveredCameras">New cameras found.</param>
        private void GlobalDisoveryCallback(List<Camera> discoveredCameras)
        {
            // A null list changes nothing, so the status bar keeps showing "Discovering global
            // cameras...".
            if (discoveredCameras != null)
            {
                this.treeviewCameras.SelectedNode = this.treeviewCameras.treenodeGlobal; // selecting this node will also update the list view panel
                // The second argument is false for global cameras; the local discovery path passes
                // true. NewCamFound passes the camera's IsLocal flag in the same position.
                this.treeviewCameras.PlaceCameras(discoveredCameras, false, true);
                statusStrip.ShowStatusText(discoveredCameras.Count + " cameras discovered");
            }
        }

        /// <summary>
        /// Property wrapper for the status strip control.
        /// </summary>
        public IQmanagerStatus StatusStrip
        {
            get { return statusStrip; }
        }

        /// <summary>
        /// Method called on discoveryWorker thread to discover cameras.
        /// </summary>
        private void discoveryWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it touches no controls and hands the list back through
            // e.Result. The completed handler receives it on the thread that started the worker.
            List<Camera> result = CameraDiscovery.DiscoverLocalCameras();
            e.Result = result;
        }

        /// <summary>
        /// Method called to display results after discoveryWorker_DoWork returns.
        /// </summary>
        private void discoveryWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread, so it can update the tree and status bar directly.
            List<Camera> result = (List<Camera>)e.Result;
            this.treeviewCameras.SelectedNode = this.treeviewCameras.treenodeLocal; // selecting this node will also update the list view panel
            // Local results go under treenodeLocal, with true as the second argument, the mirror
            // of the global callback.
            this.treeviewCameras.PlaceCameras(result, true, true);
            statusStrip.ShowStatusText(result.Count + " cameras discovered");
            // Ends the progress display started in OnMenuSearchLocal.
            this.statusStrip.ShowProgress(-1);
        }

        #endregion Discovery


        internal CameraTreeNode GetSelectedNode()
        {
            // The cast assumes every tree node is a CameraTreeNode. It returns null when nothing
            // is selected.
            return (CameraTreeNode)this.treeviewCameras.SelectedNode;
        }

        #region File
        private void OnMenuFileImport(Object obj, EventArgs ea)
        {
            // Answering Yes opens the export dialog first. Cancelling that dialog does not stop
            // the import that follows.
            DialogResult result = MessageBox.Show("Save current configuration?", "Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                OnMenuFileExport(null, null);
            }

            // The dialog is disposed after use on both the OK and Cancel paths.
            OpenFileDialog importConfig_dlg = new OpenFileDialog();
            importConfig_dlg.Title = "Import Config File";
            importConfig_dlg.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";
            importConfig_dlg.FilterIndex = 0;
            importConfig_dlg.Multiselect = false;
            importConfig_dlg.RestoreDirectory = true;
            if (importConfig_dlg.ShowDialog() == DialogResult.OK)
            {
                // ImportConfig checks again that the file exists and replaces the whole tree only
                // if the load succeeds.
                ImportConfig(importConfig_dlg.FileName);
            }
            importConfig_dlg.Dispose();
        }

        private void OnMenuFileExport(Object obj, EventArgs ea)
        {
            // Export writes the same data as SaveDefaultConfig: all cameras under treenodeAll, the
            // groups node, and whether the details view is active. The only difference is the
            // user-chosen path.
            SaveFileDialog exportConfig_dlg = new SaveFileDialog();
            exportConfig_dlg.Title = "Export Config File";
            exportConfig_dlg.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";
            exportConfig_dlg.FilterIndex = 0;
            exportConfig_dlg.RestoreDirectory = true;
            if (exportConfig_dlg.ShowDialog() == DialogResult.OK)
            {
                // Write the current configration to selected filename
                IQmanagerConfiguration.SaveConfiguration(exportConfig_dlg.FileName, this.treeviewCameras.treenodeAll.Cameras,
                    this.treeviewCameras.treenodeGroups, this.cameraView is CameraListView);
            }
            exportConfig_dlg.Dispose();
        }

        private void OnMenuFileExit(Object obj, EventArgs ea)
        {
            // Close runs OnClosing, which saves the configuration and settings without asking.
            this.Close();
        }
        #endregion

        #region Edit
        private void OnMenuEditCopy(Object obj, EventArgs ea)
        {
            // Copy, Paste and Delete go to whichever control inside the split container has focus,
            // if it implements ICameraEdit. Otherwise they do nothing.
            if (this.splitContainer1.ActiveControl is ICameraEdit)
            {
                ((ICameraEdit)this.splitContainer1.ActiveControl).OnCopyClick(obj, ea);
            }
        }

        private void OnMenuEditPaste(Object obj, EventArgs ea)
        {
            if (this.splitContainer1.ActiveControl is ICameraEdit)
            {
                ((ICameraEdit)this.splitContainer1.ActiveControl).OnPasteClick(obj, ea);
            }
        }

        private void OnMenuEditDelete(Object obj, EventArgs ea)
        {
            if (this.splitContainer1.ActiveControl is ICameraEdit)
            {
                ((ICameraEdit)this.splitContainer1.ActiveControl).OnDeleteClick(obj, ea);
            }
        }

        private void OnMenuEditSelectAll(Object obj, EventArgs ea)
        {
            // Unlike Copy and Paste, Select All acts on the visible camera view and ignores focus.
            if (this.cameraView != null)
            {
                this.cameraView.SelectAll();
            }
        }

        private void OnMenuEditFind(Object obj, EventArgs ea)
        {
            // The null check must come before Trim. The second test rejects whitespace-only input
            // such as "   ", which falls through to the focus branch instead of searching.
            if (!String.IsNullOrEmpty(this.toolStripFindText.Text) && 
                !String.IsNullOrEmpty(this.toolStripFindText.Text.Trim()))
            {
                // Searches for the trimmed text, so " cam1 " searches "cam1". The six flags come
                // from the Find drop-down, where Name, Type, MAC and IP start checked and Firmware
                // and Group start unchecked.
                List<Camera> foundCamerasList = this.treeviewCameras.Find(
                    this.toolStripFindText.Text.Trim(),
                    this.toolStripItemSearchName.Checked,
                    this.toolStripItemSearchType.Checked,
                    this.toolStripItemSearchMac.Checked,
                    this.toolStripItemSearchIp.Checked,
                    this.toolStripItemSearchFirmware.Checked,
                    this.toolStripItemSearchGrp.Checked);

                if (foundCamerasList.Count > 0)
                {
                    Program.logger.Info("Searching \"" + this.toolStripFindText.Text + "\" found " + foundCamerasList.Count + " cameras.");
                    // Results replace the view's contents without changing the tree selection.
                    // Clear Find is enabled so the full list can be restored.
                    this.cameraView.ShowSearchResult(foundCamerasList);
                    this.toolStripItemClearFind.Enabled = true;
                }
                else
                {
                    MessageBox.Show("No cameras found matching \"" + this.toolStripFindText.Text + "\"", "Find", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                // With no usable text, focus moves to the box and its contents are selected for
                // retyping.
                this.toolStripFindText.Focus();
                this.toolStripFindText.SelectAll();
            }
        }

        private void toolStripFindText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter in the find box runs the same Find path as the button.
            if (!String.IsNullOrEmpty(this.toolStripFindText.Text) && e.KeyChar == (Char)Keys.Return)
            {
                this.OnMenuEditFind(null, null);
            }
        }

        private void toolStripItemClearFind_Click(object sender, EventArgs e)
        {
            // Clear Find restores the list only when fewer items are visible than the selected
            // node holds. For example, 3 shown of 20 re-shows all 20, while a view already showing
            // all 20 leaves the item enabled.
            int cameraViewItemCount = this.cameraView.VisibleItemCount;
            CameraTreeNode treeNode = (CameraTreeNode)this.treeviewCameras.SelectedNode;
            if (cameraViewItemCount < treeNode.CameraCount)
            {
                this.OnAfterTreeNodeSelect(treeNode); // to re-display all items
                toolStripItemClearFind.Enabled = false;
            }
        }
        #endregion

        #region View
        private void OnMenuViewRefresh(Object obj, EventArgs ea)
        {
            // Refresh starts only when the selected node holds at least one camera. Otherwise the
            // status bar is left unchanged.
            if (this.treeviewCameras.SelectedNode != null && 
                ((CameraTreeNode)this.treeviewCameras.SelectedNode).CameraCount > 0)
            {
                // OnRefreshDone is given as the completion callback. It redraws the current view
                // and ends the progress display.
                this.camOperations.Refresh(new AsyncCallback(OnRefreshDone));
                this.statusStrip.ShowStatusText("Refreshing...");
                this.statusStrip.ShowProgress(100);
            }
        }

        void OnRefreshDone(IAsyncResult ar)
        {
            this.cameraView.RefreshCurrentView();
            this.statusStrip.ShowStatusText("Refresh done.");
            this.statusStrip.ShowProgress(-1);
        }

        private void OnMenuViewDetails(Object obj, EventArgs ea)
        {
            // With CheckOnClick, the clicked item is already toggled when Click fires, so clicking
            // an already-checked item unchecks it and nothing happens. The partner item's check
            // state is resynchronised in OnMenuView_DropDownOpening.
            if (this.detailsToolStripMenuItem.Checked || this.toolBarMenuItemDetails.Checked)
            {
                // Already in details view, so there is no switch and no reload.
                if (this.cameraView is CameraListView) return; // no action is required
                this.listViewCamDetails.BringToFront();
                this.cameraView = this.listViewCamDetails;
                // Stops thumbnail image updates, because the thumbnail view is now hidden behind
                // the list.
                this.cameraThumbnailView.StopShowCamImages();
                if (this.treeviewCameras.SelectedNode != null)
                {
                    this.listViewCamDetails.ShowCameras((CameraTreeNode)this.treeviewCameras.SelectedNode);
                }
            }
        }

        /// <summary>
        /// Mirrors OnMenuViewDetails, but it also sets both thumbnail items checked itself.
        /// </summary>
        private void OnMenuViewThumbnails(Object obj, EventArgs ea)
        {
            if (this.thumbnailToolStripMenuItem.Checked || this.toolBarMenuItemThumbnail.Checked)
            {
                if (this.cameraView is CameraThumbnailView) return; // no action is required
                this.thumbnailToolStripMenuItem.Checked = true;
                this.toolBarMenuItemThumbnail.Checked = true;
                this.cameraThumbnailView.BringToFront();
                this.cameraView = this.cameraThumbnailView;

                if (this.treeviewCameras.SelectedNode != null)
                {
                    this.cameraThumbnailView.ShowCameras((CameraTreeNode)this.treeviewCameras.SelectedNode);
                }
            }
        }
        #endregion


        #region Tools Menu

        private void toolsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Enables Tools items from the current view's Allow flags each time the menu opens.
            // Add Camera, Set OID, Open Cmd and the thumbnail options are not touched here.
            assignIPToolStripMenuItem.Enabled = this.cameraView.AllowAssignIP;
            editCamToolStripMenuItem.Enabled = this.cameraView.AllowEdit;
            upgradeFirmwareToolStripMenuItem.Enabled = this.cameraView.AllowFirmwareUpgrade;
            getConfigToolStripMenuItem.Enabled = this.cameraView.AllowGetConfig;
            setConfigToolStripMenuItem.Enabled = this.cameraView.AllowSetConfig;
            enterPasswordToolStripMenuItem.Enabled = this.cameraView.AllowEnterMgmtpassword;
        }

        /// <summary>
        /// Method called when "Assign IP" menu item is selected.
        /// </summary>
        private void OnMenuToolsAssignIP(object sender, EventArgs e)
        {
            // Toolbar buttons never go through the Tools drop-down check, so the handler checks
            // the flag again and shows a message instead.
            if (!this.cameraView.AllowAssignIP)
            {
                MessageBox.Show("Operation not applicable.", "Assign IP", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            List<Camera> camList = this.cameraView.GetSelectedCameras();
            this.camOperations.AssignIP(camList);
        } // end of AssignIP menu

        /// <summary>
        /// Method called when "Upgrade Firmware" menu item is selected.
        /// </summary>
        private void OnMenuUpgradeFirmware(object sender, EventArgs e)
        {
            if (!this.cameraView.AllowFirmwareUpgrade)
            {
                MessageBox.Show("Operation not applicable.", "Upgrade Firmware", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            List<Camera> camList = this.cameraView.GetSelectedCameras();
            this.camOperations.UpgradeFirmware(camList);
        } // End of generic menu on Firmware Upgrade

        private void OnMenuLoadApps(object sender, EventArgs e)
        {
            // Load Application is gated by the same AllowFirmwareUpgrade flag as firmware upgrade.
            if (!this.cameraView.AllowFirmwareUpgrade)
            {
                MessageBox.Show("Operation not applicable.", "Load Application", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            List<Camera> camList = this.cameraView.GetSelectedCameras();
            this.camOperations.LoadApplication(camList);
        }

        /// <summary>
        /// Launch the window for camera edits.
        /// </summary>
        private void OnMenuToolsEdit(object obj, EventArgs ea)
        {
            List<Camera> camList = cameraView.GetSelectedCameras();
            // Edit runs only for exactly one selected camera. Zero or several selected cameras are
            // ignored without a message.
            if (camList.Count == 1)
            {
                this.camOperations.EditCamera(camList);
            }
        }

        /// <summary>
        /// Method to retrieve current configuration for the selected camera.
        /// </summary>
        private void OnMenuToolsGetConfig(object sender, EventArgs e)
        {
            List<Camera> camList = cameraView.GetSelectedCameras();
            // Same single-selection rule as Edit. Set Config, Set OID and the password item below
            // pass on any selection, including an empty one.
            if (camList.Count == 1)
            {
                this.camOperations.GetConfiguration(camList);
            }
        }

        private void OnMenuToolsSetConfig(object sender, EventArgs e)
        {
            List<Camera> camList = cameraView.GetSelectedCameras();
            this.camOperations.SetConfiguration(camList);
        }

        private void OnMenuToolsSetOID(object sender, EventArgs e)
        {
            List<Camera> camList = cameraView.GetSelectedCameras();
            this.camOperations.SetOid(camList);
        }

        private void OnMenuToolsEnterPassword(object sender, EventArgs e)
        {
            List<Camera> camList = cameraView.GetSelectedCameras();
            this.camOperations.SetManagementPassword(camList);
        }

        /// <summary>
        /// Public method to add a new camera to the tree view.
        /// </summary>
        public void NewCamFound(Camera newCam)
        {
            List<Camera> newCams = new List<Camera>();
            newCams.Add(newCam);
            // Selects the matching root node before placing, so the view shows the node the camera
            // lands in.
            if (newCam.IsLocal)
            {
                this.treeviewCameras.SelectedNode = this.treeviewCameras.treenodeLocal;
            }
            else
            {
                this.treeviewCameras.SelectedNode = this.treeviewCameras.treenodeGlobal;
            }
            // Uses false as the third argument, as ImportConfig does, unlike the discovery
            // results, which pass true.
            this.treeviewCameras.PlaceCameras(newCams, newCam.IsLocal, false);
        }

        /// <summary>
        /// Launch a command window in CMD mode.
        /// </summary>
        private void OnMenuToolsOpenCmd(object sender, EventArgs e)
        {
            // The /K switch keeps an interactive command window open.
            ProcessStartInfo processStart = new ProcessStartInfo("cmd.exe", "/K");

            Process.Start(processStart);
        }

        private void OnMenuView_DropDownOpening(object sender, EventArgs e)
        {
            // Before either View drop-down shows, all four items are synchronised with cameraView.
            // The thumbnail items are checked whenever the view is not the list.
            this.toolBarMenuItemDetails.Checked = this.cameraView is CameraListView;
            this.toolBarMenuItemThumbnail.Checked = !(this.cameraView is CameraListView);

            this.detailsToolStripMenuItem.Checked = this.cameraView is CameraListView;
            this.thumbnailToolStripMenuItem.Checked = !(this.cameraView is CameraListView);
        }
        private void OnMenuEditDropDownOpening(object sender, EventArgs e)
        {
            // When the focused control is not an ICameraEdit, the Edit items keep whatever enabled
            // state they last had.
            if (this.splitContainer1.ActiveControl is ICameraEdit)
            {
                ICameraEdit editControl = (ICameraEdit)this.splitContainer1.ActiveControl;
                copyToolStripMenuItem.Enabled = editControl.AllowCopy;
                pasteToolStripMenuItem.Enabled = editControl.AllowPaste;
                deleteToolStripMenuItem.Enabled = editControl.AllowDelete;
                selectAllToolStripMenuItem.Enabled = editControl.AllowSelectedAll;
                findToolStripMenuItem.Enabled = editControl.AllowFind;
            }
        }

        #endregion

        #region Help Menu
        private void OnMenuHelpAbout(object sender, EventArgs e)
        {
            // Shown modally and disposed once closed.
            DialogAbout aboutBox = new DialogAbout();
            aboutBox.ShowDialog();
            aboutBox.Dispose();
        }

        private void OnMenuHelpSupport(object sender, EventArgs e)
        {
            Process.Start("http://www.cameravendor.example");
        }

        private void OnMenuHelpTopics(object sender, EventArgs e)
        {
            // Starts at most one help process. While the previous one is still running, this does
            // nothing.
            if ((this.helpProc == null) || this.helpProc.HasExited)
            {
                // The help file is found next to the running assembly, unlike the camera
                // configuration, which uses the working directory.
                string assemblyLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string helpFile = System.IO.Path.Combine(assemblyLocation, Settings.Default.HelpFileName);
                if (File.Exists(helpFile))
                {
                    this.helpProc = System.Diagnostics.Process.Start(helpFile);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Could not find the IQmanager help file.",
                        "IQmanager", System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        #endregion

        #region Thumbnails
        private void toolStripMenuItem5Sec_Click(object sender, EventArgs e)
        {
            // The setting is stored in memory here. It is written to disk by the next
            // Settings.Default.Save in IQmanager_Resize or OnClosing.
            Settings.Default.ThumbnailIntervalSec = 5;
            this.cameraThumbnailView.OnIntervalChanged(5);
        }

        private void toolStripMenuItem10Sec_Click(object sender, EventArgs e)
        {
            Settings.Default.ThumbnailIntervalSec = 10;
            this.cameraThumbnailView.OnIntervalChanged(10);
        }

        private void toolStripMenuItem15Sec_Click(object sender, EventArgs e)
        {
            Settings.Default.ThumbnailIntervalSec = 15;
            this.cameraThumbnailView.OnIntervalChanged(15);
        }

        private void toolStripMenuItem30Sec_Click(object sender, EventArgs e)
        {
            Settings.Default.ThumbnailIntervalSec = 30;
            this.cameraThumbnailView.OnIntervalChanged(30);
        }

        private void toolStripMenuItem60Sec_Click(object sender, EventArgs e)
        {
            Settings.Default.ThumbnailIntervalSec = 60;
            this.cameraThumbnailView.OnIntervalChanged(60);
        }
        #endregion

        #region Toolbar

        private void toolStripBtnView_ButtonClick(object sender, EventArgs e)
        {
            // The button's main part only opens its Details or Thumbnail drop-down.
            this.toolStripBtnView.ShowDropDown();
        }
        #endregion

        private void OnMenuToolsAddCamera(object sender, EventArgs e)
        {
            camOperations.AddGlobalCamera();
        }

        private void IQmanager_Load(object sender, EventArgs e)
        {
            // The window state is restored first. The saved size is applied only when the state is
            // Normal, so a maximised window keeps the designer size underneath.
            this.WindowState = Settings.Default.WindowState;

            // Size should default to whatever was set in the designer.  Only update
            // the size if the window has been resized.
            if (this.WindowState == FormWindowState.Normal)
            {
                this.Size = Settings.Default.WindowSize;
            }

            Version appVer = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            this.Text = "IQmanager " + (appVer.Revision > 0 ? "B" + appVer : appVer.ToString(3));

            // At most one interval item gets checked. A stored value outside 5, 10, 15, 30 and 60
            // leaves all five unchecked.
            int thumbnailIntervalSec = Settings.Default.ThumbnailIntervalSec;
            this.toolStripMenuItem60Sec.Checked = (thumbnailIntervalSec == 60);
            this.toolStripMenuItem30Sec.Checked = (thumbnailIntervalSec == 30);
            this.toolStripMenuItem15Sec.Checked = (thumbnailIntervalSec == 15);
            this.toolStripMenuItem10Sec.Checked = (thumbnailIntervalSec == 10);
            this.toolStripMenuItem5Sec.Checked = (thumbnailIntervalSec == 5);

            // Load the camera configurations if available.
            if (File.Exists(this.CONFIGURATION_FILE))
            {
                // The startup import uses the same ImportConfig path as File > Import, so a load
                // failure shows the same error message.
                this.ImportConfig(this.CONFIGURATION_FILE);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs cea)
        {
            // Just exit, no save window prompt.
            Program.logger.Info("IQmanager closing. Saving configurations");

            // Update the application settings for next app launch
            SaveDefaultConfig();

            // Save window state
            Program.logger.Info("Current window state: " + this.WindowState);
            // A minimised window is saved as Normal, so the next launch does not open minimised.
            if (this.WindowState == FormWindowState.Minimized)
            {
                Settings.Default.WindowState = FormWindowState.Normal;
            }
            else
            {
                Settings.Default.WindowState = this.WindowState;
            }
            Settings.Default.Save();

            // Calling the base class raises the Closing event for any other listeners after the
            // saves above.
            base.OnClosing(cea);
        }

        /// <summary>
        /// Writes to the working-directory configuration file and records which view is active.
        /// </summary>
        internal void SaveDefaultConfig()
        {
            // Save the camera configurations to a file
            IQmanagerConfiguration.SaveConfiguration(this.CONFIGURATION_FILE, this.treeviewCameras.treenodeAll.Cameras,
                this.treeviewCameras.treenodeGroups, this.cameraView is CameraListView);
        }

        private void ImportConfig(string configFile)
        {
            // A missing file shows an error, and the current tree stays as it is.
            if (!File.Exists(configFile))
            {
                MessageBox.Show("File " + configFile + " does not exist", "IQmanager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Import configuration
            List<Camera> localCamsList;
            List<Camera> globalCamsList;

            // Load the configuration file with the following output parameters:
            // localCamsList (local cameras)
            // globalCamsList (global cameras)
            // isDetailsView (tree view vs list view)
            // groups (all group file names under the group node)
            bool loadStatus = IQmanagerConfiguration.LoadConfiguration(configFile, out localCamsList, out globalCamsList, out bool isDetailsView, out CameraTreeNodeGroup groups);
            // A failed load returns before the tree nodes and the visible view are reset, so the
            // cameras shown stay, and so does the file they are saved to.
            if (loadStatus == false)
            {
                // The configuration file's path is included in the message so the user can find
                // the file that failed.
                System.Windows.Forms.MessageBox.Show(
                    "Failed to load the configuration file \"" + configFile + "\". " + Environment.NewLine +
                    "Please make sure the file is not corrupted.",
                    "Load Configuration Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // Reset
            this.Reset();

            // Only the local camera count is logged; global cameras are placed below without a log
            // line.
            Program.logger.Info(localCamsList.Count + " local cameras loaded from configuration");

            // Default to camera details
            if (isDetailsView == true)
            {
                // The view saved in the file decides which panel is in front and which one
                // cameraView points to.
                this.listViewCamDetails.BringToFront();
                this.cameraView = this.listViewCamDetails;
            }
            else
            {
                this.cameraThumbnailView.BringToFront();
                this.cameraView = this.cameraThumbnailView;
            }

            Program.logger.Info("ImportConfig. IsDetailsView: " + isDetailsView);
            // All four view items are set directly here, because no drop-down is opening at this
            // point.
            this.detailsToolStripMenuItem.Checked = isDetailsView;
            this.toolBarMenuItemDetails.Checked = isDetailsView;
            this.thumbnailToolStripMenuItem.Checked = !isDetailsView;
            this.toolBarMenuItemThumbnail.Checked = !isDetailsView;

            this.treeviewCameras.SetViewAndGroupFromConfig(isDetailsView, groups);
            // All Cameras is selected before the cameras are placed, so the view shows them as
            // they are added.
            this.treeviewCameras.SelectedNode = this.treeviewCameras.treenodeAll; // select All Cameras node
            // Empty lists are skipped, so PlaceCameras is called only with cameras to add.
            if (localCamsList.Count > 0)
            {
                this.treeviewCameras.PlaceCameras(localCamsList, true, false);
            }
            if (globalCamsList.Count > 0)
            {
                this.treeviewCameras.PlaceCameras(globalCamsList, false, false);
            }
        }

        private void Reset()
        {
            // Resets only the top-level tree nodes.
            foreach (CameraTreeNode treenode in treeviewCameras.Nodes)
            {
                treenode.Reset();
            }

            // Only the view currently in front is cleared. The hidden view keeps its previous
            // contents until it is shown again.
            if (cameraView is CameraListView)
            {
                ((CameraListView)this.cameraView).Items.Clear();
            }
            else
            {
                ((CameraThumbnailView)cameraView).Controls.Clear();
            }
        }

        private void IQmanager_Resize(object sender, EventArgs e)
        {
            // This event is raised both when the window is minimized and when it is 
            // restored to its previous size.  Do not save the window size when it 
            // is being minimized.
            if (this.WindowState == FormWindowState.Normal)
            {
                // Saved on every resize while Normal, so the stored size is the last normal size.
                // Resizes while minimised or maximised leave it untouched.
                Settings.Default.WindowSize = this.Size;
                Settings.Default.Save();
            }
        }
    }
}
