/*
 * Context menu for group nodes, offering new group, rename, delete, copy and paste. The target
 * group is kept in the menu's Tag through SelectedGroupNode, and the IQmanager setter supplies the
 * manager and its shared clipboard; it must be set before SelectedGroupNode, whose setter reads
 * the clipboard. Paste and delete refresh the manager's selection and save the default
 * configuration afterwards.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using ObleNex.IQPhoenix.Utils;

namespace ObleNex.IQPhoenix.Controls
{
    public class GroupContextMenu : ContextMenuStrip
    {
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuNewGroup;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuRename;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuDelete;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuCopy;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuPaste;

        private IQmanagerClipboard clipboard;
        private IQmanager iqmanager;

        public GroupContextMenu(IContainer container)
            : base(container)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GroupContextMenu));
            this.toolStripMenuNewGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // toolStripMenuNewGroup
            // 
            this.toolStripMenuNewGroup.Name = "toolStripMenuNewGroup";
            resources.ApplyResources(this.toolStripMenuNewGroup, "toolStripMenuNewGroup");
            this.toolStripMenuNewGroup.Click += new System.EventHandler(this.OnNewGroupClick);
            // 
            // toolStripMenuRename
            // 
            this.toolStripMenuRename.Name = "toolStripMenuRename";
            resources.ApplyResources(this.toolStripMenuRename, "toolStripMenuRename");
            this.toolStripMenuRename.Click += new System.EventHandler(this.OnRenameClick);
            // 
            // toolStripMenuDelete
            // 
            this.toolStripMenuDelete.Name = "toolStripMenuDelete";
            resources.ApplyResources(this.toolStripMenuDelete, "toolStripMenuDelete");
            this.toolStripMenuDelete.Click += new System.EventHandler(this.OnDeleteClick);
            // 
            // toolStripMenuCopy
            // 
            this.toolStripMenuCopy.Name = "toolStripMenuCopy";
            resources.ApplyResources(this.toolStripMenuCopy, "toolStripMenuCopy");
            this.toolStripMenuCopy.Click += new System.EventHandler(this.OnCopyClick);
            // 
            // toolStripMenuPaste
            // 
            this.toolStripMenuPaste.Name = "toolStripMenuPaste";
            resources.ApplyResources(this.toolStripMenuPaste, "toolStripMenuPaste");
            this.toolStripMenuPaste.Click += new System.EventHandler(this.OnPasteClick);
            // 
            // GroupContextMenu
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuNewGroup,
            this.toolStripMenuRename,
            this.toolStripMenuDelete,
            this.toolStripMenuCopy,
            this.toolStripMenuPaste});
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }

        internal void OnCopyClick(object sender, EventArgs e)
        {
            // Stores a clone, so the clipboard holds a detached copy that PasteItem adds as-is the
            // first time.
            clipboard.Content = SelectedGroupNode.Clone();
        }

        internal void OnPasteClick(object sender, EventArgs e)
        {
            
            if (SelectedGroupNode == null)
                return;

            SelectedGroupNode.PasteItem(clipboard.Content);
                    
            iqmanager.OnAfterTreeNodeSelect(SelectedGroupNode);
            iqmanager.SaveDefaultConfig();

        }

        internal void OnDeleteClick(object sender, EventArgs e)
        {
            if (SelectedGroupNode == null)
                return;

            DialogResult result = MessageBox.Show("Are you sure you want to delete the group \""+SelectedGroupNode.Text+"\" and all its sub-groups?", "Confirm Group Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.No)
                return;

            // Parent is non-null here because the setter enables Delete only for non-root groups;
            // it is kept before Remove detaches the node.
            CameraTreeNode priorSelectedTreeNode = (CameraTreeNode)SelectedGroupNode.Parent;
            SelectedGroupNode.Remove();

            //restore the selection to its parent node
            priorSelectedTreeNode.TreeView.SelectedNode = priorSelectedTreeNode;
            iqmanager.OnAfterTreeNodeSelect(priorSelectedTreeNode);

            iqmanager.SaveDefaultConfig();
        }

        private void OnNewGroupClick(object sender, EventArgs e)
        {
            if (SelectedGroupNode != null)
            {
                SelectedGroupNode.CreateSubGroup();
            }
        }

        private void OnRenameClick(object sender, EventArgs e)
        {
            if (SelectedGroupNode != null && !SelectedGroupNode.IsEditing)
            {
                SelectedGroupNode.BeginEdit();
            }
        }

        
        public CameraTreeNodeGroup SelectedGroupNode
        {
            get { return (CameraTreeNodeGroup)this.Tag; }
            set
            {
                this.Tag = value;
                if (value != null)
                {

                    // Root groups cannot be deleted, and Paste is enabled only when the clipboard
                    // holds something this group's Accepts allows.
                    toolStripMenuDelete.Enabled = value.Parent != null;
                    toolStripMenuPaste.Enabled = clipboard.Content != null && SelectedGroupNode.Accepts(clipboard.Content);

                }

            }
        }

        public IQmanager IQmanager
        {
            set
            {
                iqmanager = value;
                clipboard = iqmanager.Clipboard;
            }
        }
    }
}
