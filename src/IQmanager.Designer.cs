namespace ObleNex.IQPhoenix
{
    partial class IQmanager
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.ToolStripMenuItem searchTheseFieldsToolStripMenuItem;
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IQmanager));
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripBtnSearchLocal = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripBtnSearchGlobal = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripBtnAssignIP = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripBtnUpgradeFirmware = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripBtnLoadApplication = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripBtnRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripBtnView = new System.Windows.Forms.ToolStripSplitButton();
            this.toolBarMenuItemDetails = new ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem();
            this.toolBarMenuItemThumbnail = new ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripFindText = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripBtnFind = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            searchTheseFieldsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemSearchName = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemSearchType = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemSearchMac = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemSearchIp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemSearchFirmware = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripItemSearchGrp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripItemClearFind = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeviewCameras = new ObleNex.IQPhoenix.Controls.CameraTreeView();
            this.listViewCamDetails = new ObleNex.IQPhoenix.Controls.CameraListView();
            this.camOpsContextMenu = new ObleNex.IQPhoenix.Controls.CameraOperationsContextMenu();
            this.cameraThumbnailView = new ObleNex.IQPhoenix.Controls.CameraThumbnailView();
            this.discoveryWorker = new System.ComponentModel.BackgroundWorker();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.findToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.detailsToolStripMenuItem = new ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem();
            this.thumbnailToolStripMenuItem = new ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.assignIPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editCamToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addCameraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.upgradeFirmwareToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setOIDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.getConfigToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setConfigToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enterPasswordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openCmdToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.thumbnailOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5Sec = new ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem();
            this.toolStripMenuItem10Sec = new ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem();
            this.toolStripMenuItem15Sec = new ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem();
            this.toolStripMenuItem30Sec = new ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem();
            this.toolStripMenuItem60Sec = new ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iQmanagerTopicsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iQmanagerSupportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutIQmanagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip = new ObleNex.IQPhoenix.Controls.IQmanagerStatus();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // searchTheseFieldsToolStripMenuItem
            // 
            resources.ApplyResources(searchTheseFieldsToolStripMenuItem, "searchTheseFieldsToolStripMenuItem");
            searchTheseFieldsToolStripMenuItem.Name = "searchTheseFieldsToolStripMenuItem";
            // 
            // toolStrip
            // 
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripBtnSearchLocal,
            this.toolStripSeparator7,
            this.toolStripBtnSearchGlobal,
            this.toolStripSeparator8,
            this.toolStripBtnAssignIP,
            this.toolStripSeparator9,
            this.toolStripBtnUpgradeFirmware,
            this.toolStripSeparator12,
            this.toolStripBtnLoadApplication,
            this.toolStripSeparator10,
            this.toolStripBtnRefresh,
            this.toolStripSeparator11,
            this.toolStripBtnView,
            this.toolStripSeparator3,
            this.toolStripLabel1,
            this.toolStripFindText,
            this.toolStripBtnFind});
            this.toolStrip.Name = "toolStrip";
            // 
            // toolStripBtnSearchLocal
            // 
            this.toolStripBtnSearchLocal.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripBtnSearchLocal, "toolStripBtnSearchLocal");
            this.toolStripBtnSearchLocal.Name = "toolStripBtnSearchLocal";
            this.toolStripBtnSearchLocal.Click += new System.EventHandler(this.OnMenuSearchLocal);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // toolStripBtnSearchGlobal
            // 
            this.toolStripBtnSearchGlobal.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripBtnSearchGlobal, "toolStripBtnSearchGlobal");
            this.toolStripBtnSearchGlobal.Name = "toolStripBtnSearchGlobal";
            this.toolStripBtnSearchGlobal.Click += new System.EventHandler(this.OnMenuSearchGlobal);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            // 
            // toolStripBtnAssignIP
            // 
            this.toolStripBtnAssignIP.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripBtnAssignIP, "toolStripBtnAssignIP");
            this.toolStripBtnAssignIP.Name = "toolStripBtnAssignIP";
            this.toolStripBtnAssignIP.Click += new System.EventHandler(this.OnMenuToolsAssignIP);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            // 
            // toolStripBtnUpgradeFirmware
            // 
            this.toolStripBtnUpgradeFirmware.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripBtnUpgradeFirmware, "toolStripBtnUpgradeFirmware");
            this.toolStripBtnUpgradeFirmware.Name = "toolStripBtnUpgradeFirmware";
            this.toolStripBtnUpgradeFirmware.Click += new System.EventHandler(this.OnMenuUpgradeFirmware);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            resources.ApplyResources(this.toolStripSeparator12, "toolStripSeparator12");
            // 
            // toolStripBtnLoadApplication
            // 
            this.toolStripBtnLoadApplication.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripBtnLoadApplication, "toolStripBtnLoadApplication");
            this.toolStripBtnLoadApplication.Name = "toolStripBtnLoadApplication";
            this.toolStripBtnLoadApplication.Click += new System.EventHandler(this.OnMenuLoadApps);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            // 
            // toolStripBtnRefresh
            // 
            this.toolStripBtnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripBtnRefresh, "toolStripBtnRefresh");
            this.toolStripBtnRefresh.Name = "toolStripBtnRefresh";
            this.toolStripBtnRefresh.Click += new System.EventHandler(this.OnMenuViewRefresh);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            resources.ApplyResources(this.toolStripSeparator11, "toolStripSeparator11");
            // 
            // toolStripBtnView
            // 
            this.toolStripBtnView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripBtnView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolBarMenuItemDetails,
            this.toolBarMenuItemThumbnail});
            resources.ApplyResources(this.toolStripBtnView, "toolStripBtnView");
            this.toolStripBtnView.Name = "toolStripBtnView";
            this.toolStripBtnView.ButtonClick += new System.EventHandler(this.toolStripBtnView_ButtonClick);
            this.toolStripBtnView.DropDownOpening += new System.EventHandler(this.OnMenuView_DropDownOpening);
            // 
            // toolBarMenuItemDetails
            // 
            this.toolBarMenuItemDetails.CheckOnClick = true;
            this.toolBarMenuItemDetails.Name = "toolBarMenuItemDetails";
            resources.ApplyResources(this.toolBarMenuItemDetails, "toolBarMenuItemDetails");
            // 
            // toolBarMenuItemThumbnail
            // 
            this.toolBarMenuItemThumbnail.CheckOnClick = true;
            this.toolBarMenuItemThumbnail.Name = "toolBarMenuItemThumbnail";
            resources.ApplyResources(this.toolBarMenuItemThumbnail, "toolBarMenuItemThumbnail");
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // toolStripLabel1
            // 
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            this.toolStripLabel1.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
            this.toolStripLabel1.Name = "toolStripLabel1";
            // 
            // toolStripFindText
            // 
            this.toolStripFindText.Name = "toolStripFindText";
            resources.ApplyResources(this.toolStripFindText, "toolStripFindText");
            this.toolStripFindText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.toolStripFindText_KeyPress);
            // 
            // toolStripBtnFind
            // 
            this.toolStripBtnFind.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripBtnFind.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            searchTheseFieldsToolStripMenuItem,
            this.toolStripSeparator4,
            this.toolStripItemSearchName,
            this.toolStripItemSearchType,
            this.toolStripItemSearchMac,
            this.toolStripItemSearchIp,
            this.toolStripItemSearchFirmware,
            this.toolStripItemSearchGrp,
            this.toolStripSeparator5,
            this.toolStripItemClearFind});
            resources.ApplyResources(this.toolStripBtnFind, "toolStripBtnFind");
            this.toolStripBtnFind.Name = "toolStripBtnFind";
            this.toolStripBtnFind.ButtonClick += new System.EventHandler(this.OnMenuEditFind);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // toolStripItemSearchName
            // 
            this.toolStripItemSearchName.Checked = true;
            this.toolStripItemSearchName.CheckOnClick = true;
            this.toolStripItemSearchName.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.toolStripItemSearchName, "toolStripItemSearchName");
            this.toolStripItemSearchName.Name = "toolStripItemSearchName";
            // 
            // toolStripItemSearchType
            // 
            this.toolStripItemSearchType.Checked = true;
            this.toolStripItemSearchType.CheckOnClick = true;
            this.toolStripItemSearchType.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.toolStripItemSearchType, "toolStripItemSearchType");
            this.toolStripItemSearchType.Name = "toolStripItemSearchType";
            // 
            // toolStripItemSearchMac
            // 
            this.toolStripItemSearchMac.Checked = true;
            this.toolStripItemSearchMac.CheckOnClick = true;
            this.toolStripItemSearchMac.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.toolStripItemSearchMac, "toolStripItemSearchMac");
            this.toolStripItemSearchMac.Name = "toolStripItemSearchMac";
            // 
            // toolStripItemSearchIp
            // 
            this.toolStripItemSearchIp.Checked = true;
            this.toolStripItemSearchIp.CheckOnClick = true;
            this.toolStripItemSearchIp.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.toolStripItemSearchIp, "toolStripItemSearchIp");
            this.toolStripItemSearchIp.Name = "toolStripItemSearchIp";
            // 
            // toolStripItemSearchFirmware
            // 
            this.toolStripItemSearchFirmware.CheckOnClick = true;
            resources.ApplyResources(this.toolStripItemSearchFirmware, "toolStripItemSearchFirmware");
            this.toolStripItemSearchFirmware.Name = "toolStripItemSearchFirmware";
            // 
            // toolStripItemSearchGrp
            // 
            this.toolStripItemSearchGrp.CheckOnClick = true;
            resources.ApplyResources(this.toolStripItemSearchGrp, "toolStripItemSearchGrp");
            this.toolStripItemSearchGrp.Name = "toolStripItemSearchGrp";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // toolStripItemClearFind
            // 
            resources.ApplyResources(this.toolStripItemClearFind, "toolStripItemClearFind");
            this.toolStripItemClearFind.Name = "toolStripItemClearFind";
            this.toolStripItemClearFind.Click += new System.EventHandler(this.toolStripItemClearFind_Click);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeviewCameras);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.listViewCamDetails);
            this.splitContainer1.Panel2.Controls.Add(this.cameraThumbnailView);
            // 
            // treeviewCameras
            // 
            this.treeviewCameras.AllowDrop = true;
            this.treeviewCameras.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.treeviewCameras, "treeviewCameras");
            this.treeviewCameras.HideSelection = false;
            this.treeviewCameras.Name = "treeviewCameras";
            // 
            // listViewCamDetails
            // 
            this.listViewCamDetails.AllowColumnReorder = true;
            this.listViewCamDetails.AllowDrop = true;
            this.listViewCamDetails.ContextMenuStrip = this.camOpsContextMenu;
            resources.ApplyResources(this.listViewCamDetails, "listViewCamDetails");
            this.listViewCamDetails.FullRowSelect = true;
            this.listViewCamDetails.HideSelection = false;
            this.listViewCamDetails.Name = "listViewCamDetails";
            this.listViewCamDetails.UseCompatibleStateImageBehavior = false;
            this.listViewCamDetails.View = System.Windows.Forms.View.Details;
            // 
            // camOpsContextMenu
            // 
            this.camOpsContextMenu.Name = "cameraOperationsContextMenu1";
            resources.ApplyResources(this.camOpsContextMenu, "camOpsContextMenu");
            // 
            // cameraThumbnailView
            // 
            resources.ApplyResources(this.cameraThumbnailView, "cameraThumbnailView");
            this.cameraThumbnailView.BackColor = System.Drawing.SystemColors.Window;
            this.cameraThumbnailView.ContextMenuStrip = this.camOpsContextMenu;
            this.cameraThumbnailView.Name = "cameraThumbnailView";
            // 
            // discoveryWorker
            // 
            this.discoveryWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.discoveryWorker_DoWork);
            this.discoveryWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.discoveryWorker_RunWorkerCompleted);
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
            resources.ApplyResources(this.menuStrip, "menuStrip");
            this.menuStrip.Name = "menuStrip";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            resources.ApplyResources(this.importToolStripMenuItem, "importToolStripMenuItem");
            this.importToolStripMenuItem.Click += new System.EventHandler(this.OnMenuFileImport);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            resources.ApplyResources(this.exportToolStripMenuItem, "exportToolStripMenuItem");
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.OnMenuFileExport);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.OnMenuFileExit);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.selectAllToolStripMenuItem,
            this.toolStripSeparator2,
            this.findToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
            this.editToolStripMenuItem.DropDownOpening += new System.EventHandler(this.OnMenuEditDropDownOpening);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.OnMenuEditCopy);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.OnMenuEditPaste);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.OnMenuEditDelete);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            resources.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.OnMenuEditSelectAll);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // findToolStripMenuItem
            // 
            this.findToolStripMenuItem.Name = "findToolStripMenuItem";
            resources.ApplyResources(this.findToolStripMenuItem, "findToolStripMenuItem");
            this.findToolStripMenuItem.Click += new System.EventHandler(this.OnMenuEditFind);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshToolStripMenuItem,
            this.toolStripSeparator1,
            this.detailsToolStripMenuItem,
            this.thumbnailToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
            this.viewToolStripMenuItem.DropDownOpening += new System.EventHandler(this.OnMenuView_DropDownOpening);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            resources.ApplyResources(this.refreshToolStripMenuItem, "refreshToolStripMenuItem");
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.OnMenuViewRefresh);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // detailsToolStripMenuItem
            // 
            this.detailsToolStripMenuItem.CheckOnClick = true;
            this.detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
            resources.ApplyResources(this.detailsToolStripMenuItem, "detailsToolStripMenuItem");
            // 
            // thumbnailToolStripMenuItem
            // 
            this.thumbnailToolStripMenuItem.CheckOnClick = true;
            this.thumbnailToolStripMenuItem.Name = "thumbnailToolStripMenuItem";
            resources.ApplyResources(this.thumbnailToolStripMenuItem, "thumbnailToolStripMenuItem");
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.assignIPToolStripMenuItem,
            this.editCamToolStripMenuItem,
            this.addCameraToolStripMenuItem,
            this.upgradeFirmwareToolStripMenuItem,
            this.setOIDToolStripMenuItem,
            this.getConfigToolStripMenuItem,
            this.setConfigToolStripMenuItem,
            this.enterPasswordToolStripMenuItem,
            this.openCmdToolStripMenuItem,
            this.toolStripSeparator6,
            this.thumbnailOptionsToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            resources.ApplyResources(this.toolsToolStripMenuItem, "toolsToolStripMenuItem");
            this.toolsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.toolsToolStripMenuItem_DropDownOpening);
            // 
            // assignIPToolStripMenuItem
            // 
            this.assignIPToolStripMenuItem.Name = "assignIPToolStripMenuItem";
            resources.ApplyResources(this.assignIPToolStripMenuItem, "assignIPToolStripMenuItem");
            this.assignIPToolStripMenuItem.Click += new System.EventHandler(this.OnMenuToolsAssignIP);
            // 
            // editCamToolStripMenuItem
            // 
            this.editCamToolStripMenuItem.Name = "editCamToolStripMenuItem";
            resources.ApplyResources(this.editCamToolStripMenuItem, "editCamToolStripMenuItem");
            this.editCamToolStripMenuItem.Click += new System.EventHandler(this.OnMenuToolsEdit);
            // 
            // addCameraToolStripMenuItem
            // 
            this.addCameraToolStripMenuItem.Name = "addCameraToolStripMenuItem";
            resources.ApplyResources(this.addCameraToolStripMenuItem, "addCameraToolStripMenuItem");
            this.addCameraToolStripMenuItem.Click += new System.EventHandler(this.OnMenuToolsAddCamera);
            // 
            // upgradeFirmwareToolStripMenuItem
            // 
            this.upgradeFirmwareToolStripMenuItem.Name = "upgradeFirmwareToolStripMenuItem";
            resources.ApplyResources(this.upgradeFirmwareToolStripMenuItem, "upgradeFirmwareToolStripMenuItem");
            this.upgradeFirmwareToolStripMenuItem.Click += new System.EventHandler(this.OnMenuUpgradeFirmware);
            // 
            // setOIDToolStripMenuItem
            // 
            this.setOIDToolStripMenuItem.Name = "setOIDToolStripMenuItem";
            resources.ApplyResources(this.setOIDToolStripMenuItem, "setOIDToolStripMenuItem");
            this.setOIDToolStripMenuItem.Click += new System.EventHandler(this.OnMenuToolsSetOID);
            // 
            // getConfigToolStripMenuItem
            // 
            this.getConfigToolStripMenuItem.Name = "getConfigToolStripMenuItem";
            resources.ApplyResources(this.getConfigToolStripMenuItem, "getConfigToolStripMenuItem");
            this.getConfigToolStripMenuItem.Click += new System.EventHandler(this.OnMenuToolsGetConfig);
            // 
            // setConfigToolStripMenuItem
            // 
            this.setConfigToolStripMenuItem.Name = "setConfigToolStripMenuItem";
            resources.ApplyResources(this.setConfigToolStripMenuItem, "setConfigToolStripMenuItem");
            this.setConfigToolStripMenuItem.Click += new System.EventHandler(this.OnMenuToolsSetConfig);
            // 
            // enterPasswordToolStripMenuItem
            // 
            this.enterPasswordToolStripMenuItem.Name = "enterPasswordToolStripMenuItem";
            resources.ApplyResources(this.enterPasswordToolStripMenuItem, "enterPasswordToolStripMenuItem");
            this.enterPasswordToolStripMenuItem.Click += new System.EventHandler(this.OnMenuToolsEnterPassword);
            // 
            // openCmdToolStripMenuItem
            // 
            this.openCmdToolStripMenuItem.Name = "openCmdToolStripMenuItem";
            resources.ApplyResources(this.openCmdToolStripMenuItem, "openCmdToolStripMenuItem");
            this.openCmdToolStripMenuItem.Click += new System.EventHandler(this.OnMenuToolsOpenCmd);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // thumbnailOptionsToolStripMenuItem
            // 
            this.thumbnailOptionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem5Sec,
            this.toolStripMenuItem10Sec,
            this.toolStripMenuItem15Sec,
            this.toolStripMenuItem30Sec,
            this.toolStripMenuItem60Sec});
            this.thumbnailOptionsToolStripMenuItem.Name = "thumbnailOptionsToolStripMenuItem";
            resources.ApplyResources(this.thumbnailOptionsToolStripMenuItem, "thumbnailOptionsToolStripMenuItem");
            // 
            // toolStripMenuItem5Sec
            // 
            this.toolStripMenuItem5Sec.CheckOnClick = true;
            this.toolStripMenuItem5Sec.Name = "toolStripMenuItem5Sec";
            resources.ApplyResources(this.toolStripMenuItem5Sec, "toolStripMenuItem5Sec");
            // 
            // toolStripMenuItem10Sec
            // 
            this.toolStripMenuItem10Sec.CheckOnClick = true;
            this.toolStripMenuItem10Sec.Name = "toolStripMenuItem10Sec";
            resources.ApplyResources(this.toolStripMenuItem10Sec, "toolStripMenuItem10Sec");
            // 
            // toolStripMenuItem15Sec
            // 
            this.toolStripMenuItem15Sec.CheckOnClick = true;
            this.toolStripMenuItem15Sec.Name = "toolStripMenuItem15Sec";
            resources.ApplyResources(this.toolStripMenuItem15Sec, "toolStripMenuItem15Sec");
            // 
            // toolStripMenuItem30Sec
            // 
            this.toolStripMenuItem30Sec.CheckOnClick = true;
            this.toolStripMenuItem30Sec.Name = "toolStripMenuItem30Sec";
            resources.ApplyResources(this.toolStripMenuItem30Sec, "toolStripMenuItem30Sec");
            // 
            // toolStripMenuItem60Sec
            // 
            this.toolStripMenuItem60Sec.CheckOnClick = true;
            this.toolStripMenuItem60Sec.Name = "toolStripMenuItem60Sec";
            resources.ApplyResources(this.toolStripMenuItem60Sec, "toolStripMenuItem60Sec");
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.iQmanagerTopicsToolStripMenuItem,
            this.iQmanagerSupportToolStripMenuItem,
            this.aboutIQmanagerToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // iQmanagerTopicsToolStripMenuItem
            // 
            this.iQmanagerTopicsToolStripMenuItem.Name = "iQmanagerTopicsToolStripMenuItem";
            resources.ApplyResources(this.iQmanagerTopicsToolStripMenuItem, "iQmanagerTopicsToolStripMenuItem");
            this.iQmanagerTopicsToolStripMenuItem.Click += new System.EventHandler(this.OnMenuHelpTopics);
            // 
            // iQmanagerSupportToolStripMenuItem
            // 
            this.iQmanagerSupportToolStripMenuItem.Name = "iQmanagerSupportToolStripMenuItem";
            resources.ApplyResources(this.iQmanagerSupportToolStripMenuItem, "iQmanagerSupportToolStripMenuItem");
            this.iQmanagerSupportToolStripMenuItem.Click += new System.EventHandler(this.OnMenuHelpSupport);
            // 
            // aboutIQmanagerToolStripMenuItem
            // 
            this.aboutIQmanagerToolStripMenuItem.Name = "aboutIQmanagerToolStripMenuItem";
            resources.ApplyResources(this.aboutIQmanagerToolStripMenuItem, "aboutIQmanagerToolStripMenuItem");
            this.aboutIQmanagerToolStripMenuItem.Click += new System.EventHandler(this.OnMenuHelpAbout);
            // 
            // statusStrip
            // 
            resources.ApplyResources(this.statusStrip, "statusStrip");
            this.statusStrip.Name = "statusStrip";
            // 
            // IQmanager
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.menuStrip);
            this.Name = "IQmanager";
            this.Load += new System.EventHandler(this.IQmanager_Load);
            this.Resize += new System.EventHandler(this.IQmanager_Resize);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal ObleNex.IQPhoenix.Controls.ICameraView cameraView;

        internal System.Windows.Forms.ToolStrip toolStrip;

        private ObleNex.IQPhoenix.Controls.IQmanagerStatus statusStrip;

        private System.Windows.Forms.SplitContainer splitContainer1;
        internal ObleNex.IQPhoenix.Controls.CameraTreeView treeviewCameras;
        private System.Windows.Forms.ToolStripButton toolStripBtnSearchLocal;
        private System.Windows.Forms.ToolStripButton toolStripBtnSearchGlobal;
        private System.Windows.Forms.ToolStripButton toolStripBtnAssignIP;
        private System.Windows.Forms.ToolStripButton toolStripBtnUpgradeFirmware;
        private System.Windows.Forms.ToolStripButton toolStripBtnRefresh;
        private System.Windows.Forms.ToolStripSplitButton toolStripBtnView;
        private ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem toolBarMenuItemDetails;
        private ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem toolBarMenuItemThumbnail;
        internal ObleNex.IQPhoenix.Controls.CameraListView listViewCamDetails;
        private ObleNex.IQPhoenix.Controls.CameraThumbnailView cameraThumbnailView;
        private System.ComponentModel.BackgroundWorker discoveryWorker;
        private ObleNex.IQPhoenix.Controls.CameraOperationsContextMenu camOpsContextMenu;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem detailsToolStripMenuItem;
        private ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem thumbnailToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem findToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem assignIPToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addCameraToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem upgradeFirmwareToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem getConfigToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setConfigToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem enterPasswordToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openCmdToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem thumbnailOptionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem iQmanagerTopicsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem iQmanagerSupportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutIQmanagerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editCamToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox toolStripFindText;
        private System.Windows.Forms.ToolStripSplitButton toolStripBtnFind;
        private System.Windows.Forms.ToolStripMenuItem toolStripItemSearchName;
        private System.Windows.Forms.ToolStripMenuItem toolStripItemSearchType;
        private System.Windows.Forms.ToolStripMenuItem toolStripItemSearchMac;
        private System.Windows.Forms.ToolStripMenuItem toolStripItemSearchIp;
        private System.Windows.Forms.ToolStripMenuItem toolStripItemSearchFirmware;
        private System.Windows.Forms.ToolStripMenuItem toolStripItemSearchGrp;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem toolStripMenuItem5Sec;
        private ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem toolStripMenuItem10Sec;
        private ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem toolStripMenuItem15Sec;
        private ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem toolStripMenuItem30Sec;
        private ObleNex.IQPhoenix.Controls.ToolStripRadioButtonMenuItem toolStripMenuItem60Sec;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripMenuItem setOIDToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripItemClearFind;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripButton toolStripBtnLoadApplication;
    }
}
