/*
 * Shows discovered cameras in a tree of fixed root folders: all, local, global, new, missing,
 * families and groups, plus an error folder that is added only on request. Init must run after
 * construction; it builds the roots and wires in the manager, its clipboard and the group context
 * menu. PlaceCameras marshals itself onto the UI thread, flags missing cameras, offers each
 * incoming camera to every root node and then refreshes the manager's camera view. Mouse and
 * collapse handlers report selection changes to the manager. Copy, paste and delete are passed to
 * the group context menu after it is pointed at the selected group.
 */
namespace ObleNex.IQPhoenix.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using ObleNex.IQPhoenix.Properties;
	using ObleNex.IQPhoenix.Utils;
	using global::Utils;
	using log4net;

	public class CameraTreeView : TreeView, ICameraEdit
	{
		public CameraTreeNode treenodeAll;

		public CameraTreeNodeLocal treenodeLocal;

		public CameraTreeNodeGlobal treenodeGlobal;

		public CameraTreeNodeNew treenodeNew;

		public CameraTreeNodeMissing treenodeMissing;

		/// <summary>
		/// Kept out of Nodes until ShowErrorNode inserts it.
		/// </summary>
		private CameraTreeNodeError treenodeError;

		public CameraTreeNodeFamily treenodeFamily;

		public CameraTreeNodeGroup treenodeGroups;

		private ImageList imgListTreeView;

		private IContainer components;

		private GroupContextMenu contextMenuGroup;

		internal IQmanager iqmanager;

		private IQmanagerClipboard clipboard;

		/// <summary>
		/// Holds the node that was selected when the mouse went down, before the click changes the
		/// selection.
		/// </summary>
		private CameraTreeNode currentSelection;

		/// <summary>
		/// Created in Init so that PlaceCameras can call itself again through Invoke on the UI
		/// thread.
		/// </summary>
		private PlaceCamerasDelegate placeCamerasDelegate;

		private delegate void PlaceCamerasDelegate(List<Camera> cameras, bool local, bool checkMissing);

		public bool AllowCopy
		{
			get
			{
				return (this.SelectedNode != null) && (this.SelectedNode is CameraTreeNodeGroup);
			}
		}

		public bool AllowPaste
		{
			get
			{
				// Needs content on the clipboard, and the selected group must accept that content.
				return ((this.SelectedNode != null) && (this.SelectedNode is CameraTreeNodeGroup) && (this.clipboard.Content != null)) && ((CameraTreeNodeGroup)this.SelectedNode).Accepts(this.clipboard.Content);
			}
		}

		public bool AllowDelete
		{
			get
			{
				// A group without a parent is the groups root, so the root itself can never be
				// deleted.
				return ((this.SelectedNode != null) && (this.SelectedNode is CameraTreeNodeGroup)) && (this.SelectedNode.Parent != null);
			}
		}

		public bool AllowSelectedAll
		{
			get
			{
				return false;
			}
		}

		public bool AllowFind
		{
			get
			{
				// Is false only for a family node that has children; with no selection the `is`
				// test fails, so this returns true.
				return !(this.SelectedNode is CameraTreeNodeFamily) || (this.SelectedNode.Nodes.Count <= 0);
			}
		}

		public CameraTreeNode CurrentSelection
		{
			get
			{
				// Prefers the node captured on mouse down and falls back to SelectedNode; the
				// result is null if neither is set.
				return (this.currentSelection != null ? this.currentSelection : ((CameraTreeNode)this.SelectedNode));
			}
		}

		public CameraTreeView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Must run before PlaceCameras, Find or AllowPaste, which use the manager, the nodes and
		/// the clipboard set here. The order of the Nodes.Add calls sets the display order of the
		/// roots.
		/// </summary>
		public void Init(IQmanager iqmgr)
		{
			this.iqmanager = iqmgr;
			this.clipboard = iqmgr.Clipboard;
			this.placeCamerasDelegate = new PlaceCamerasDelegate(this.PlaceCameras);
			this.BeginUpdate();
			this.treenodeAll = new CameraTreeNode(Resources.FolderAll, (int)NodeIcon.Icon_FolderDynamic);
			this.treenodeAll.ColumnsToHide.Add("problem");
			this.treenodeLocal = new CameraTreeNodeLocal(Resources.FolderLocal, (int)NodeIcon.Icon_FolderDynamic);
			this.treenodeGlobal = new CameraTreeNodeGlobal(Resources.FolderGlobal, (int)NodeIcon.Icon_FolderDynamic);
			this.treenodeNew = new CameraTreeNodeNew(Resources.FolderNew, (int)NodeIcon.Icon_FolderDynamic);
			this.treenodeMissing = new CameraTreeNodeMissing(Resources.FolderMissing, (int)NodeIcon.Icon_FolderDynamic);
			this.treenodeError = new CameraTreeNodeError(Resources.FolderError, (int)NodeIcon.Icon_FolderDynamic, this);
			this.treenodeFamily = new CameraTreeNodeFamily("Families", (int)NodeIcon.Icon_FolderDynamic)
			{
				Name = "Families"
			};
			this.treenodeGroups = new CameraTreeNodeGroup(Resources.FolderGroups, (int)NodeIcon.IconFolderGroup)
			{
				ContextMenuStrip = this.contextMenuGroup
			};
			this.Nodes.Add(this.treenodeAll);
			this.Nodes.Add(this.treenodeLocal);
			this.Nodes.Add(this.treenodeGlobal);
			this.Nodes.Add(this.treenodeNew);
			this.Nodes.Add(this.treenodeMissing);
			this.Nodes.Add(this.treenodeFamily);
			this.Nodes.Add(this.treenodeGroups);
			this.treenodeAll.Expand();
			this.EndUpdate();
			this.contextMenuGroup.IQmanager = iqmgr;
		}

		public void ShowErrorNode()
		{
			// ContainsKey searches only the root level by Name, so repeated calls add the node
			// once. Inserting at the families index places it right after the missing folder.
			if (!this.Nodes.ContainsKey(this.treenodeError.Name))
			{
				this.Nodes.Insert(this.Nodes.IndexOf(this.treenodeFamily), this.treenodeError);
			}
		}

		/// <summary>
		/// A null grpRoot keeps the current groups root. Otherwise the loaded tree replaces it, is
		/// appended as the last root, and every node in it gets the group menu.
		/// </summary>
		public void SetViewAndGroupFromConfig(bool isDetailsView, CameraTreeNodeGroup grpRoot)
		{
			if (grpRoot != null)
			{
				if (this.treenodeGroups != null)
				{
					this.treenodeGroups.Remove();
				}
				this.treenodeGroups = grpRoot;
				this.SetGroupNodeContextMenu(this.treenodeGroups);
				this.Nodes.Add(this.treenodeGroups);
			}
		}

		private void SetGroupNodeContextMenu(TreeNode grpNode)
		{
			grpNode.ContextMenuStrip = this.contextMenuGroup;
			foreach (TreeNode node in grpNode.Nodes)
			{
				this.SetGroupNodeContextMenu(node);
			}
		}

		/// <summary>
		/// With checkMissing, each known camera (local cameras, or global cameras in the search
		/// range) that is absent from the incoming list is logged, handed to the missing node and
		/// flagged; the others are unflagged. Each incoming camera is then offered to every root
		/// node. Exceptions are logged and not rethrown.
		/// </summary>
		public void PlaceCameras(List<Camera> cameras, bool local, bool checkMissing)
		{
			if (base.InvokeRequired)
			{
				// Invoke blocks until the UI thread has run the call with the same arguments.
				this.Invoke(this.placeCamerasDelegate, new object[]
				{
					cameras, 
					local, 
					checkMissing
				});
			}
			else
			{
				try
				{
					List<Camera> list = new List<Camera>();
					if (checkMissing)
					{
						IEnumerable<KeyValuePair<string, Camera>> cameras2;
						if (local)
						{
							cameras2 = this.treenodeLocal.Cameras;
						}
						else
						{
							cameras2 = this.treenodeGlobal.KnowCamerasInSearchRange;
						}
						foreach (KeyValuePair<string, Camera> current in cameras2)
						{
							if (!cameras.Contains(current.Value))
							{
								Program.logger.Info(current.Key + " is missing.");
								this.treenodeMissing.OnCamMissing(current.Value);
								list.Add(current.Value);
								current.Value.IsMissing = true;
							}
							else
							{
								current.Value.IsMissing = false;
							}
						}
					}
					foreach (Camera current2 in cameras)
					{
						// Copies the new data onto the instance already stored under the same MAC,
						// so nodes that hold that instance see the update.
						if (this.treenodeAll.ContainsCamera(current2))
						{
							Camera camera = this.treenodeAll.GetCamera(current2.MacAddr);
							camera.CopyProperties(current2);
						}
						foreach (CameraTreeNode cameraTreeNode in this.Nodes)
						{
							cameraTreeNode.PlaceCamera(current2);
						}
					}
					if (this.SelectedNode != null)
					{
						// Redraws the camera list for the current folder after the tree has
						// changed.
						this.iqmanager.cameraView.ShowCameras((CameraTreeNode)this.SelectedNode);
					}
				}
				catch (Exception exception)
				{
					Program.logger.Error("Place camera exception: " + exception.GetType() + ", " + exception.Message, exception);
				}
			}
		}

		/// <summary>
		/// With no selection, selects the all folder first and notifies the manager. Matching is
		/// case-insensitive: "cam" becomes "CAM" and matches the name "Cam01". A camera is added
		/// once if any enabled field contains the text. The IP string is compared without
		/// upper-casing.
		/// </summary>
		internal List<Camera> Find(string searchText, bool searchName, bool searchType, bool searchMac, bool searchIp, bool searchFirmware, bool searchGroups)
		{
			if (this.SelectedNode == null)
			{
				this.SelectedNode = this.treenodeAll;
				this.iqmanager.OnAfterTreeNodeSelect(this.treenodeAll);
			}
			CameraTreeNode cameraTreeNode = (CameraTreeNode)this.SelectedNode;
			string searchText2 = searchText.ToUpperInvariant();
			List<Camera> list = new List<Camera>();
			foreach (KeyValuePair<string, Camera> current in cameraTreeNode.Cameras)
			{
				Camera value = current.Value;
				bool flag = (searchName && value.Info.name.ToUpperInvariant().Contains(searchText2))
					|| (searchType && value.Info.product.ToUpperInvariant().Contains(searchText2))
					|| (searchMac && value.MacAddr.ToUpperInvariant().Contains(searchText2))
					|| (searchIp && Util.GetIPStringFromNetworkOrder(value.Info.ipAddr).Contains(searchText2))
					|| (searchFirmware && value.Info.firmwareVersion.ToUpperInvariant().Contains(searchText2))
					|| (searchGroups && value.GroupPathStr.ToUpperInvariant().Contains(searchText2));
				if (flag)
				{
					list.Add(value);
				}
			}
			return list;
		}

		internal void OnAfterSelect(object obj, TreeViewEventArgs e)
		{
		}

		private void OnCameraTreeViewMouseDown(object sender, MouseEventArgs e)
		{
			// Records the selection as it was before this click.
			this.currentSelection = (CameraTreeNode)this.SelectedNode;
		}

		/// <summary>
		/// If the node selected before the click is a direct child of the collapsed node, the
		/// manager is told that the collapsed parent is now selected.
		/// </summary>
		private void OnCameraTreeViewAfterCollapse(object sender, TreeViewEventArgs e)
		{
			TreeNode parent = e.Node;
			if (this.currentSelection != null && object.ReferenceEquals(this.currentSelection.Parent, parent))
			{
				this.iqmanager.OnAfterTreeNodeSelect((CameraTreeNode)parent);
			}
		}

		/// <summary>
		/// Only hits on a label or an icon select a node; clicks on the expander or on empty space
		/// are ignored.
		/// </summary>
		private void OnCameraTreeViewMouseUp(object sender, MouseEventArgs e)
		{
			TreeViewHitTestInfo treeViewHitTestInfo = this.HitTest(e.X, e.Y);
			if (treeViewHitTestInfo.Location == TreeViewHitTestLocations.Label || treeViewHitTestInfo.Location == TreeViewHitTestLocations.Image)
			{
				CameraTreeNode cameraTreeNode = (CameraTreeNode)treeViewHitTestInfo.Node;
				if (cameraTreeNode != null && this.iqmanager.cameraView != null)
				{
					this.SelectedNode = cameraTreeNode;
					this.iqmanager.OnAfterTreeNodeSelect(cameraTreeNode);
				}
			}
		}

		/// <summary>
		/// Label editing is turned on only after a right click on a group node, and the menu is
		/// pointed at that group.
		/// </summary>
		private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button == MouseButtons.Right && e.Node is CameraTreeNodeGroup)
			{
				this.LabelEdit = true;
				CameraTreeNodeGroup selectedGroupNode = (CameraTreeNodeGroup)e.Node;
				this.contextMenuGroup.SelectedGroupNode = selectedGroupNode;
			}
			else
			{
				this.LabelEdit = false;
			}
		}

		/// <summary>
		/// The cast relies on LabelEdit being enabled only for group nodes.
		/// </summary>
		private void OnAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			((CameraTreeNodeGroup)e.Node).AfterLabelEdit(e);
		}

		/// <summary>
		/// Image indices 0 and 1 get the keys that match NodeIcon.Icon_FolderDynamic and
		/// IconFolderGroup.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CameraTreeView));
			this.imgListTreeView = new ImageList(this.components);
			this.contextMenuGroup = new GroupContextMenu(this.components);
			base.SuspendLayout();
			this.imgListTreeView.ImageStream = (ImageListStreamer)resources.GetObject("imgListTreeView.ImageStream");
			this.imgListTreeView.TransparentColor = Color.Transparent;
			this.imgListTreeView.Images.SetKeyName(0, "FolderDynamic.bmp");
			this.imgListTreeView.Images.SetKeyName(1, "FolderUser.bmp");
			this.contextMenuGroup.Name = "contextMenuGroup";
			this.contextMenuGroup.SelectedGroupNode = null;
			resources.ApplyResources(this.contextMenuGroup, "contextMenuGroup");
			this.AllowDrop = true;
			this.HideSelection = false;
			resources.ApplyResources(this, "$this");
			base.ImageList = this.imgListTreeView;
			base.LineColor = Color.Black;
			this.AfterCollapse += new TreeViewEventHandler(this.OnCameraTreeViewAfterCollapse);
			this.AfterLabelEdit += new NodeLabelEditEventHandler(this.OnAfterLabelEdit);
			base.MouseUp += new MouseEventHandler(this.OnCameraTreeViewMouseUp);
			base.MouseDown += new MouseEventHandler(this.OnCameraTreeViewMouseDown);
			base.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.OnNodeMouseClick);
			base.ResumeLayout(false);
		}

		/// <summary>
		/// Points the shared group menu at the selected group, so that it acts on that group
		/// instead of the last right-clicked one.
		/// </summary>
		public void OnCopyClick(object obj, EventArgs e)
		{
			if (this.SelectedNode != null && this.SelectedNode is CameraTreeNodeGroup)
			{
				this.contextMenuGroup.SelectedGroupNode = (CameraTreeNodeGroup)this.SelectedNode;
				this.contextMenuGroup.OnCopyClick(obj, e);
			}
		}

		public void OnPasteClick(object obj, EventArgs e)
		{
			if (this.SelectedNode != null && this.SelectedNode is CameraTreeNodeGroup)
			{
				this.contextMenuGroup.SelectedGroupNode = (CameraTreeNodeGroup)this.SelectedNode;
				this.contextMenuGroup.OnPasteClick(obj, e);
			}
		}

		/// <summary>
		/// Uses the same checks as AllowDelete, so the groups root is never passed on.
		/// </summary>
		public void OnDeleteClick(object obj, EventArgs e)
		{
			if (this.SelectedNode != null && this.SelectedNode is CameraTreeNodeGroup && this.SelectedNode.Parent != null)
			{
				this.contextMenuGroup.SelectedGroupNode = (CameraTreeNodeGroup)this.SelectedNode;
				this.contextMenuGroup.OnDeleteClick(obj, e);
			}
		}

		/// <summary>
		/// Each member is a separate bit, so the values can be combined, for example Ctrl with left
		/// mouse gives 9.
		/// </summary>
		[Flags]
		private enum KeyState
		{
			LeftMouse = 1,
			RightMouse = 2,
			ShiftKey = 4,
			CtrlKey = 8,
			MiddleMouse = 16,
			AltKey = 32
		}

		/// <summary>
		/// The values are indices into the tree view's image list.
		/// </summary>
		public enum NodeIcon
		{
			Icon_FolderDynamic = 0,
			IconFolderGroup = 1,
			ICON_CAMERAFOUND = 2,
			ICON_CAMERAGLOBAL = 3
		}
	}
}
