/*
 * Context menu for camera views that decides, as it opens, whether it may appear and which items
 * the view under it permits. The opening handler and each click handler look up the control the
 * menu was opened on. Most click handlers take that control's selected cameras and pass them
 * unchanged to the CameraOperations object given to Init; delete goes to the control's own handler
 * instead. Init must run before any forwarding item is clicked, since camOperations is null until
 * then. The items, their resources and their on-screen order come from InitializeComponent.
 */
namespace ObleNex.IQPhoenix.Controls
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using ObleNex.IQPhoenix.CamOps;

    /// <summary>
    /// Provides the context menu for camera operations
    /// </summary>
    public class CameraOperationsContextMenu : ContextMenuStrip 
    {
        /// <summary>
        /// Null until Init assigns it; every forwarding click handler dereferences it.
        /// </summary>
        CameraOperations camOperations;
        

        public CameraOperationsContextMenu() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores camOps as the target of every forwarded click; call this once after construction
        /// and before the menu is shown.
        /// </summary>
        public void Init(IQmanager iqmgr, CameraOperations camOps)
        {
            camOperations = camOps;
        }
        
        /// <summary>
        /// Runs each time before the menu appears; setting e.Cancel keeps it closed.
        /// </summary>
        private void CameraOperationsContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When the source control is not an ICameraView, the menu opens without cancelling and
            // with each item's Enabled state left as it was.
            ICameraView cameraView = this.SourceControl as ICameraView;
            
            if (cameraView != null)
            {
                // The variable holds the negation of GroupOrFamilySelected, so the menu is
                // cancelled exactly when GroupOrFamilySelected returns true.
                bool isGroupOrFamily = !cameraView.GroupOrFamilySelected();

                if (!isGroupOrFamily)
                {
                    e.Cancel = true;
                    return;
                }

                // Each flag is re-read at every opening, so a change of selection is reflected the
                // next time the menu opens. The add, new, rename, copy and paste items are not set
                // here and keep their designer state.
                contextMenuItemAssignIP.Enabled = cameraView.AllowAssignIP;
                contextMenuItemEdit.Enabled = cameraView.AllowEdit;
                contextMenuItemPingCam.Enabled = cameraView.AllowPingCam;
                contextMenuItemReboot.Enabled = cameraView.AllowReboot;
                contextMenuItemGoToBrowser.Enabled = cameraView.AllowBrowser;
                contextMenuItemFacDefault.Enabled = cameraView.AllowFactoryDefault;
                contextMenuItemSendCmd.Enabled = cameraView.AllowSendCmd;
                contextMenuItemMgmgPassword.Enabled = cameraView.AllowEnterMgmtpassword;
                contextMenuItemSetPassword.Enabled = cameraView.AllowChangePassword;
                contextMenuItemDelete.Enabled = cameraView.AllowDelete;
                contextMenuItemUpgrade.Enabled = cameraView.AllowFirmwareUpgrade;
                contextMenuItemGetConfig.Enabled = cameraView.AllowGetConfig;
                contextMenuItemSetConfig.Enabled = cameraView.AllowSetConfig;
                contextMenuItemSetOid.Enabled = cameraView.AllowSetOid;
            }
        }

        /// <summary>
        /// The selection is passed as read from the view; handling an empty list is left to
        /// CameraOperations.
        /// </summary>
        private void contextMenuItemUpgrade_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();
                camOperations.UpgradeFirmware(cameras);
            }
        }

        /// <summary>
        /// Like the other forwarding handlers, this does nothing when the menu was opened on a
        /// control that is not an ICameraView.
        /// </summary>
        private void contextMenuItemSetOid_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();
                camOperations.SetOid(cameras);
            }
        }

        private void contextMenuItemSetConfig_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();


                camOperations.SetConfiguration(cameras);
            }

        }

        private void contextMenuItemGetConfig_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();

                // Exactly one camera is required; with none or several selected, the click does
                // nothing and gives no feedback.
                if (cameras.Count == 1)
                {
                    camOperations.GetConfiguration(cameras);
                }
            }
        }


        private void contextMenuItemMgmtPassword_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();
                camOperations.SetManagementPassword(cameras);
            }
        }

        private void contextMenuItemDelete_Click(object sender, System.EventArgs e)
        {
            // Deletion needs the source control to implement ICameraEdit rather than ICameraView,
            // and the click's own sender and arguments are passed on.
            ICameraEdit cameraEdit = this.SourceControl as ICameraEdit;
            if (cameraEdit != null)
            {
                cameraEdit.OnDeleteClick(sender, e);
            }
        }

        private void contextMenuItemFacDefault_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();
                camOperations.FactoryDefault(cameras);
            }
        }

        private void contextMenuItemGoToBrowser_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();
                camOperations.GoToBrowser(cameras);
            }
        }

        private void contextMenuItemSendCmd_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();
                camOperations.SendCommand(cameras);
            }
 
        }

        private void contextMenuItemPingCam_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();
                camOperations.PingCameras(cameras);
            }
 
        }

        private void contextMenuItemEdit_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();

                camOperations.EditCamera(cameras);
            }
        }

        private void contextMenuItemReboot_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();

                camOperations.Reboot(cameras);
            }
        }

        private void contextMenuItemChangePassword_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();

                camOperations.ChangePassword(cameras);
            }
        }

        private void contextMenuItemAddCam_Click(object sender, System.EventArgs e)
        {            
            // Works without a source control or a selection, unlike the other handlers.
            camOperations.AddGlobalCamera();
        }

        private void contextMenuItemGetLogs_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();

                camOperations.RetrieveCameraLog(cameras);
            }
        }
        private void contextMenuItemAssignIP_Click(object sender, System.EventArgs e)
        {
            ICameraView cameraView = this.SourceControl as ICameraView;
            if (cameraView != null)
            {
                List<Camera> cameras = cameraView.GetSelectedCameras();

                camOperations.AssignIP(cameras);
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container only on an explicit dispose, then always lets the base class
            // release the menu itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary> 
        /// Required method for Designer support -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CameraOperationsContextMenu));
            this.contextMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemPingCam = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemSendCmd = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemGoToBrowser = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuItemGetConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemSetConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemFacDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemReboot = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemUpgrade = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemMgmgPassword = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemSetPassword = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuItemAddCam = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemAssignIP = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemNew = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemRename = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuItemSetOid = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // contextMenuItemEdit
            // 
            resources.ApplyResources(this.contextMenuItemEdit, "contextMenuItemEdit");
            this.contextMenuItemEdit.Name = "contextMenuItemEdit";
            this.contextMenuItemEdit.Click += new System.EventHandler(this.contextMenuItemEdit_Click);
            // 
            // contextMenuItemPingCam
            // 
            resources.ApplyResources(this.contextMenuItemPingCam, "contextMenuItemPingCam");
            this.contextMenuItemPingCam.Name = "contextMenuItemPingCam";
            this.contextMenuItemPingCam.Click += new System.EventHandler(this.contextMenuItemPingCam_Click);
            // 
            // contextMenuItemSendCmd
            // 
            resources.ApplyResources(this.contextMenuItemSendCmd, "contextMenuItemSendCmd");
            this.contextMenuItemSendCmd.Name = "contextMenuItemSendCmd";
            this.contextMenuItemSendCmd.Click += new System.EventHandler(this.contextMenuItemSendCmd_Click);
            // 
            // contextMenuItemGoToBrowser
            // 
            resources.ApplyResources(this.contextMenuItemGoToBrowser, "contextMenuItemGoToBrowser");
            this.contextMenuItemGoToBrowser.Name = "contextMenuItemGoToBrowser";
            this.contextMenuItemGoToBrowser.Click += new System.EventHandler(this.contextMenuItemGoToBrowser_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // contextMenuItemGetConfig
            // 
            resources.ApplyResources(this.contextMenuItemGetConfig, "contextMenuItemGetConfig");
            this.contextMenuItemGetConfig.Name = "contextMenuItemGetConfig";
            this.contextMenuItemGetConfig.Click += new System.EventHandler(this.contextMenuItemGetConfig_Click);
            // 
            // contextMenuItemSetConfig
            // 
            resources.ApplyResources(this.contextMenuItemSetConfig, "contextMenuItemSetConfig");
            this.contextMenuItemSetConfig.Name = "contextMenuItemSetConfig";
            this.contextMenuItemSetConfig.Click += new System.EventHandler(this.contextMenuItemSetConfig_Click);
            // 
            // contextMenuItemFacDefault
            // 
            resources.ApplyResources(this.contextMenuItemFacDefault, "contextMenuItemFacDefault");
            this.contextMenuItemFacDefault.Name = "contextMenuItemFacDefault";
            this.contextMenuItemFacDefault.Click += new System.EventHandler(this.contextMenuItemFacDefault_Click);
            // 
            // contextMenuItemReboot
            // 
            resources.ApplyResources(this.contextMenuItemReboot, "contextMenuItemReboot");
            this.contextMenuItemReboot.Name = "contextMenuItemReboot";
            this.contextMenuItemReboot.Click += new System.EventHandler(this.contextMenuItemReboot_Click);
            // 
            // contextMenuItemUpgrade
            // 
            resources.ApplyResources(this.contextMenuItemUpgrade, "contextMenuItemUpgrade");
            this.contextMenuItemUpgrade.Name = "contextMenuItemUpgrade";
            this.contextMenuItemUpgrade.Click += new System.EventHandler(this.contextMenuItemUpgrade_Click);
            // 
            // contextMenuItemMgmgPassword
            // 
            this.contextMenuItemMgmgPassword.Name = "contextMenuItemMgmgPassword";
            resources.ApplyResources(this.contextMenuItemMgmgPassword, "contextMenuItemMgmgPassword");
            this.contextMenuItemMgmgPassword.Click += new System.EventHandler(this.contextMenuItemMgmtPassword_Click);
            // 
            // contextMenuItemSetPassword
            // 
            resources.ApplyResources(this.contextMenuItemSetPassword, "contextMenuItemSetPassword");
            this.contextMenuItemSetPassword.Name = "contextMenuItemSetPassword";
            this.contextMenuItemSetPassword.Click += new System.EventHandler(this.contextMenuItemChangePassword_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // contextMenuItemAddCam
            // 
            this.contextMenuItemAddCam.Name = "contextMenuItemAddCam";
            resources.ApplyResources(this.contextMenuItemAddCam, "contextMenuItemAddCam");
            this.contextMenuItemAddCam.Click += new System.EventHandler(this.contextMenuItemAddCam_Click);
            // 
            // contextMenuItemDelete
            // 
            resources.ApplyResources(this.contextMenuItemDelete, "contextMenuItemDelete");
            this.contextMenuItemDelete.Name = "contextMenuItemDelete";
            this.contextMenuItemDelete.Click += new System.EventHandler(this.contextMenuItemDelete_Click);
            // 
            // contextMenuItemAssignIP
            // 
            this.contextMenuItemAssignIP.Name = "contextMenuItemAssignIP";
            resources.ApplyResources(this.contextMenuItemAssignIP, "contextMenuItemAssignIP");
            this.contextMenuItemAssignIP.Click += new System.EventHandler(this.contextMenuItemAssignIP_Click);
            // 
            // contextMenuItemNew
            // 
            this.contextMenuItemNew.Name = "contextMenuItemNew";
            resources.ApplyResources(this.contextMenuItemNew, "contextMenuItemNew");
            // 
            // contextMenuItemRename
            // 
            this.contextMenuItemRename.Name = "contextMenuItemRename";
            resources.ApplyResources(this.contextMenuItemRename, "contextMenuItemRename");
            // 
            // contextMenuItemCopy
            // 
            this.contextMenuItemCopy.Name = "contextMenuItemCopy";
            resources.ApplyResources(this.contextMenuItemCopy, "contextMenuItemCopy");
            // 
            // contextMenuItemPaste
            // 
            this.contextMenuItemPaste.Name = "contextMenuItemPaste";
            resources.ApplyResources(this.contextMenuItemPaste, "contextMenuItemPaste");
            // 
            // contextMenuItemSetOid
            // 
            resources.ApplyResources(this.contextMenuItemSetOid, "contextMenuItemSetOid");
            this.contextMenuItemSetOid.Name = "contextMenuItemSetOid";
            this.contextMenuItemSetOid.Click += new System.EventHandler(this.contextMenuItemSetOid_Click);
            // 
            // CameraOperationsContextMenu
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextMenuItemAssignIP,
            this.contextMenuItemEdit,
            this.contextMenuItemNew,
            this.contextMenuItemRename,
            this.contextMenuItemDelete,
            this.contextMenuItemPingCam,
            this.contextMenuItemSendCmd,
            this.contextMenuItemGoToBrowser,
            this.toolStripSeparator1,
            this.contextMenuItemSetOid,
            this.contextMenuItemGetConfig,
            this.contextMenuItemSetConfig,
            this.contextMenuItemFacDefault,
            this.contextMenuItemReboot,
            this.contextMenuItemUpgrade,
            this.contextMenuItemMgmgPassword,
            this.contextMenuItemSetPassword,
            this.toolStripSeparator2,
            this.contextMenuItemAddCam,
            this.contextMenuItemCopy,
            this.contextMenuItemPaste});
            resources.ApplyResources(this, "$this");
            this.Opening += new System.ComponentModel.CancelEventHandler(this.CameraOperationsContextMenu_Opening);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// These fields are assigned only in InitializeComponent. The on-screen order comes from
        /// the Items.AddRange call there, not from the order of these declarations.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemEdit;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemPingCam;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemSendCmd;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemGoToBrowser;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemGetConfig;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemSetConfig;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemFacDefault;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemReboot;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemUpgrade;
        /// <summary>
        /// This item is wired to contextMenuItemMgmtPassword_Click and enabled from
        /// AllowEnterMgmtpassword.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemMgmgPassword;
        /// <summary>
        /// This item is wired to contextMenuItemChangePassword_Click and enabled from
        /// AllowChangePassword.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemSetPassword;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemAddCam;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemDelete;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemAssignIP;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemNew;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemRename;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemCopy;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemPaste;
        private System.Windows.Forms.ToolStripMenuItem contextMenuItemSetOid;
        #endregion
    }
}
