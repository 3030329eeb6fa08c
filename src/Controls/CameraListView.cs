/*
 * Shows the contents of one camera tree node as a details list: its child group and family nodes
 * become folder rows, and its cameras become ten-column rows keyed by MAC address. Init must run
 * before anything else, because it supplies the host manager, the shared clipboard and the
 * delegates that move refresh calls onto the UI thread. The Allow properties read the current
 * selection to decide which commands are enabled; most require a nonzero IP, and for several
 * cameras at least one with both an IP and an admin password. ShowCameras rebuilds the rows from a
 * node, ShowSearchResult narrows or extends them, and RefreshCameraProperties rewrites a row in
 * place. Copy, paste and delete act on tree nodes through the host manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Utils;

namespace ObleNex.IQPhoenix.Controls
{
	public class CameraListView : ListView, ICameraView, ICameraEdit
	{
		/// <summary>
		/// Signature used to re-invoke RefreshCameraProperties on the UI thread when it is called
		/// from another thread.
		/// </summary>
		private delegate void RefreshCameraDelegate(Camera camera);

		/// <summary>
		/// Flips on each repeated click on the same column and resets to ascending when a different
		/// column is clicked.
		/// </summary>
		private bool ReverseSort;
        /// <summary>
        /// Column fields are declared in display order, and that order fixes the sub-item indexes
        /// that ShowCameras and RefreshCameraProperties write to.
        /// </summary>
        private ColumnHeaderCameraProperties columnName;
        private ColumnHeaderCameraProperties columnType;
        private ColumnHeaderCameraProperties columnMAC;
        private ColumnHeaderCameraProperties columnIP;
        private ColumnHeaderCameraProperties columnFirmware;
        private ColumnHeaderCameraProperties columnUpTime;
        private ColumnHeaderCameraProperties columnPort;
        private ColumnHeaderCameraProperties columnFolder;
        private ColumnHeaderCameraProperties columnGroup;
        private ColumnHeaderCameraProperties columnProblem;

		private ImageList imgList;
		private IContainer components;
		private IQmanager iqmanager;
		/// <summary>
		/// -1 matches no column, so the first header click on any column always sorts ascending.
		/// </summary>
		private int CurrentSortColumn = -1;
		private Utils.IQmanagerClipboard clipboard;

		private ThreadStart refreshCurrentViewDelegate;
		private RefreshCameraDelegate refreshCameraDelegate;
		
		public CameraListView()
		{
			InitializeComponent();
            // These names must match the strings in a tree node's ColumnsToHide, because
            // ShowCameras compares col.Name against that list to hide or show each column.
            this.columnName.Name = "name";
            this.columnType.Name = "type";
            this.columnMAC.Name = "mac";
            this.columnIP.Name = "ip";
            this.columnFirmware.Name = "firmware";
            this.columnUpTime.Name = "uptime";
            this.columnPort.Name = "port";
            this.columnFolder.Name = "folder";
            this.columnGroup.Name = "group";
            this.columnProblem.Name = "problem";

            // InitializeComponent set VisibleWidth to 0, so it is overwritten here with the width
            // the resources applied; the cast requires every column to be a
            // ColumnHeaderCameraProperties.
            foreach (ColumnHeaderCameraProperties col in Columns)
            {
                col.VisibleWidth = col.Width;
            }
		}

		/// <summary>
		/// Both delegates are created here, so the cross-thread paths of RefreshCameraProperties
		/// and RefreshCurrentView have nothing to invoke until Init has run.
		/// </summary>
		internal void Init(IQmanager formIQmanager)
		{
			this.iqmanager = formIQmanager;
			this.clipboard = iqmanager.Clipboard;
			refreshCameraDelegate = new RefreshCameraDelegate(RefreshCameraProperties);
			refreshCurrentViewDelegate = new ThreadStart(RefreshCurrentView);
		}

		/// <summary>
		/// With one item, a camera with a nonzero IP is enough and the password is not checked.
		/// With several, at least one must have both a nonzero IP and a non-empty admin password;
		/// for example, three selected with two lacking a password gives a count of 2, not 3, so
		/// the result is true.
		/// </summary>
		private bool AllowMultipleCamOp
		{
			get
			{
				if (this.SelectedItems.Count < 1 || GroupOrFamilySelected())
				{
					return false;
				}

				if (this.SelectedItems.Count == 1)
				{
					CameraListViewItem selectedItem = (CameraListViewItem)this.SelectedItems[0];
					return selectedItem.AssociatedCamera != null 
						&& selectedItem.AssociatedCamera.Info.ipAddr != 0;
				}

				bool res = true;
				int emptyPasswordCount = 0;
				// AssociatedCamera is dereferenced without a null test because
				// GroupOrFamilySelected already returned false, which means every selected item
				// has a camera.
				foreach (CameraListViewItem item in this.SelectedItems)
				{
					if ( item.AssociatedCamera.Info.ipAddr == 0
						|| string.IsNullOrEmpty(item.AssociatedCamera.AdminPassword))
					{
						emptyPasswordCount++;
					}
				}

				if (emptyPasswordCount == this.SelectedItems.Count)
				{
					res = false;
				}

				return res;
			}
		}

		public bool AllowFactoryDefault
		{
			get
			{
				return AllowMultipleCamOp;
			}
		}


		/// <summary>
		/// Opening a browser follows exactly the same selection rule as ping.
		/// </summary>
		public bool AllowBrowser
		{
			get
			{
				return AllowPingCam;
			}
		}

		/// <summary>
		/// Needs exactly one camera row, flagged IsGsauce, that has a nonzero IP.
		/// </summary>
		public bool AllowSendCmd
		{
			get
			{
                if (this.SelectedItems.Count != 1 || GroupOrFamilySelected())
                {
					return false;
                }

				CameraListViewItem selectedItem = (CameraListViewItem)this.SelectedItems[0];
				return selectedItem.AssociatedCamera != null 
					&& selectedItem.AssociatedCamera.IsGsauce
					&& selectedItem.AssociatedCamera.Info.ipAddr != 0;
			}
		}

		/// <summary>
		/// Like AllowMultipleCamOp, but passwords are ignored: several items pass when at least one
		/// has a nonzero IP.
		/// </summary>
		public bool AllowPingCam
		{
			get
			{
                if (this.SelectedItems.Count < 1 || GroupOrFamilySelected())
                {
                    return false;
                }

				if (this.SelectedItems.Count == 1)
				{
					CameraListViewItem selectedItem = (CameraListViewItem)this.SelectedItems[0];
					return selectedItem.AssociatedCamera != null 
						   && selectedItem.AssociatedCamera.Info.ipAddr != 0;
				}

				bool res = true;
				int emptyIPCount = 0;
				foreach (CameraListViewItem item in this.SelectedItems)
				{
					if ( item.AssociatedCamera.Info.ipAddr == 0)
					{
						emptyIPCount++;
					}
				}

				if (emptyIPCount == this.SelectedItems.Count)
				{
					res = false;
				}

				return res;
			}
		}

		public bool AllowReboot
		{
			get
			{
				return AllowMultipleCamOp;
			}
		}

		/// <summary>
		/// Only the first selected item decides, and group or family rows are not excluded first;
		/// the only test is that it has a camera with a nonzero IP.
		/// </summary>
		public bool AllowChangePassword
		{
			get
			{
				if (SelectedItems.Count == 0)
				{
					return false;
				}

				CameraListViewItem selectedItem = (CameraListViewItem)this.SelectedItems[0];
				return (selectedItem.AssociatedCamera != null && selectedItem.AssociatedCamera.Info.ipAddr != 0); 
			}
		}

		public bool AllowEnterMgmtpassword
		{
			get
			{
                return this.SelectedItems.Count > 0 && !GroupOrFamilySelected();
			}
		}

		/// <summary>
		/// One camera passes whatever its IP. For several items the IP is ignored and only a
		/// non-empty admin password on at least one of them counts.
		/// </summary>
		public bool AllowAssignIP
		{
			get
			{
                if (this.SelectedItems.Count < 1 || GroupOrFamilySelected())
                {
                    return false;
                }

                if (this.SelectedItems.Count == 1 && ((CameraListViewItem)this.SelectedItems[0]).AssociatedCamera != null)
				{
					return true; 
				}

				// multiple items requires at least one item with known password.
				bool res = true;
				int emptyPasswordCount = 0;
				foreach (CameraListViewItem item in this.SelectedItems)
				{
					if ( string.IsNullOrEmpty(item.AssociatedCamera.AdminPassword))
					{
						emptyPasswordCount++;
					}
				}

				if (emptyPasswordCount == this.SelectedItems.Count)
				{
					res = false;
				}

				return res;

			}
		}

		/// <summary>
		/// Only a single camera row with a nonzero IP; any multi-selection returns false.
		/// </summary>
		public bool AllowEdit
		{
			get
			{
                if (this.SelectedItems.Count < 1 || GroupOrFamilySelected())
                {
                    return false;
                }
				if (this.SelectedItems.Count == 1 && ((CameraListViewItem)this.SelectedItems[0]).AssociatedCamera != null		// single item requires known IP address
					&& ((CameraListViewItem)this.SelectedItems[0]).AssociatedCamera.Info.ipAddr != 0) 
				{
                    return true;
                }

                return false;
			}
		}

		/// <summary>
		/// Copying is blocked when the tree's selected node is a family that has child nodes, which
		/// is the same test OnCopyClick repeats.
		/// </summary>
		public bool AllowCopy
		{
			get
			{
				bool res = (this.SelectedItems.Count > 0);
				if (res)
				{
					CameraTreeNode selectedNode = this.iqmanager.GetSelectedNode();
					if (selectedNode is CameraTreeNodeFamily && selectedNode.Nodes.Count > 0)
					{
						res = false;
					}
				}

				return res;
			}
		}

		public bool AllowPaste
		{
			get
			{
				// Paste availability is delegated to the tree view, so the list and the tree
				// agree.
				return this.iqmanager.treeviewCameras.AllowPaste;
			}
		}

		public bool AllowDelete
		{
			get
			{
				return this.SelectedItems.Count > 0;
			}
		}

		/// <summary>
		/// Same family-with-children rule as AllowCopy, applied to the whole item count instead of
		/// the selection.
		/// </summary>
		public bool AllowSelectedAll
		{
			get
			{
				bool res = (this.Items.Count > 0);
				if (res)
				{
					CameraTreeNode selectedNode = this.iqmanager.GetSelectedNode();
					if (selectedNode is CameraTreeNodeFamily && selectedNode.Nodes.Count > 0)
					{
						res = false;
					}
				}
				return res;
			}
		}

		public bool AllowFind
		{
			get
			{
				return this.iqmanager.treeviewCameras.AllowFind;
			}
		}

		/// <summary>
		/// Groups go to the clipboard as clones of their tree nodes, and cameras go as the Camera
		/// objects themselves. The content is replaced only when something was collected, so an
		/// empty selection leaves the previous clipboard untouched.
		/// </summary>
		public void OnCopyClick(object obj, EventArgs e)
		{
			CameraTreeNode selectedNode = this.iqmanager.GetSelectedNode();
            if (selectedNode is CameraTreeNodeFamily && selectedNode.Nodes.Count > 0)
            {
                return;
            }

			List<object> objectList = new List<object>();
			foreach (CameraListViewItem item in this.SelectedItems)
			{
				if (item is CameraGrouplistViewItem)
				{
					CameraGrouplistViewItem gItem = (CameraGrouplistViewItem)item;
					if (gItem.AssociatedGrpNode != null)
					{
						objectList.Add(gItem.AssociatedGrpNode.Clone());
					}
				}
				else if (item.AssociatedCamera != null)
				{
					objectList.Add(item.AssociatedCamera);
				}
			}

			if (objectList.Count > 0)
			{
				this.clipboard.Content = objectList;
			}
		}

		/// <summary>
		/// Pasting only goes into a group node. Reselecting that node afterwards makes the manager
		/// rebuild the list so the pasted items show up.
		/// </summary>
		public void OnPasteClick(object sender, EventArgs e)
		{
			CameraTreeNode selectedNode = this.iqmanager.GetSelectedNode();
			if (selectedNode == null || !(selectedNode is CameraTreeNodeGroup) || this.clipboard.Content == null)
			{
				return;
			}

			CameraTreeNodeGroup selectedGrp = (CameraTreeNodeGroup)selectedNode;
			selectedGrp.PasteItem(this.clipboard.Content);
			this.iqmanager.OnAfterTreeNodeSelect(selectedGrp);			
		}

		/// <summary>
		/// A camera that belongs to a group cannot be removed while a non-group node is shown; it
		/// is collected into one message instead. Group rows remove their tree node as well as the
		/// row.
		/// </summary>
		public void OnDeleteClick(object sender, EventArgs e)
		{
			CameraTreeNode selectedNode = this.iqmanager.GetSelectedNode();
			if (selectedNode == null || this.SelectedItems.Count == 0)
			{
				return;	// For safety.
			}

			DialogResult res = MessageBox.Show("Are you sure you want to delete the selected item(s)?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if ( res != DialogResult.Yes)
			{
				return;
			}

            // Read again after the modal dialog, so the removal targets whatever node is selected
            // once the user has confirmed.
            selectedNode = this.iqmanager.GetSelectedNode();

			StringBuilder sb = new StringBuilder("");
			foreach (CameraListViewItem item in this.SelectedItems)
			{
				if (item is CameraGrouplistViewItem)
				{
                    if (((CameraGrouplistViewItem)item).AssociatedGrpNode != null)
                    {
					    CameraTreeNodeGroup removeGrpNode = ((CameraGrouplistViewItem)item).AssociatedGrpNode;
					    ((CameraGrouplistViewItem)item).AssociatedGrpNode = null;	// for safety
					    removeGrpNode.Remove();
                    }

                    item.Remove();
				}
				else if (item.AssociatedCamera != null)
				{
					Camera cam = item.AssociatedCamera;
					if (cam.BelongToGroup && !(selectedNode is CameraTreeNodeGroup))
					{
						sb.Append(System.Environment.NewLine + cam.ToString() + ": " + cam.GroupPathStr);
					}
					else
					{
						selectedNode.RemoveCamera(cam);
						item.Remove();
						item.AssociatedCamera = null;	// Should do a full-cleaning, because the garbage collector may NOT be called for a long while.
						// The configuration is saved after each camera removed from a group node,
						// so deleting N cameras saves N times.
						if (selectedNode is CameraTreeNodeGroup)
						{
							this.iqmanager.SaveDefaultConfig();
						}
					}
				}
			}

			if (sb.Length > 0)
			{
				MessageBox.Show("The following cameras are in groups and cannot be deleted:" + sb.ToString(), "Cannot Delete", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}	
		}

		/// <summary>
		/// Same rule as AllowEdit: exactly one camera row with a nonzero IP.
		/// </summary>
		public bool AllowGetLog
		{
			get
			{
				if (this.SelectedItems.Count < 1 || GroupOrFamilySelected())
				{
					return false;
				}

				if (this.SelectedItems.Count == 1 && ((CameraListViewItem)this.SelectedItems[0]).AssociatedCamera != null		// single item requires known IP address
					&& ((CameraListViewItem)this.SelectedItems[0]).AssociatedCamera.Info.ipAddr != 0) 
				{
					return true;
				}

				return false;
			}
		}


		/// <summary>
		/// With several items every camera must share the first item's platform, or the result is
		/// false at the first mismatch; for example, two on platform A and one on platform B fail.
		/// Past that, at least one item needs a nonzero IP and an admin password.
		/// </summary>
		public bool AllowFirmwareUpgrade
		{
			get
			{
				if (this.SelectedItems.Count < 1 || GroupOrFamilySelected())
				{
					return false;
				}

				if (this.SelectedItems.Count == 1)
				{
					CameraListViewItem selectedItem = (CameraListViewItem)this.SelectedItems[0];
					return (selectedItem.AssociatedCamera.Info.ipAddr != 0);
				}
                
				bool res = true;
				uint platform = ((CameraListViewItem)this.SelectedItems[0]).AssociatedCamera.Info.platform;
				int emptyIPCount = 0;
				foreach (CameraListViewItem item in this.SelectedItems)
				{
					if (item.AssociatedCamera.Info.platform != platform)
					{
						return false;
					}
					if ( item.AssociatedCamera.Info.ipAddr == 0 || string.IsNullOrEmpty(item.AssociatedCamera.AdminPassword))
					{
						emptyIPCount++;
					}
				}

				if (emptyIPCount == this.SelectedItems.Count)
				{
					res = false;
				}

				return res;
			}
		}

		/// <summary>
		/// Same rule as AllowMultipleCamOp; the single case can skip the null test because
		/// GroupOrFamilySelected already excluded rows without a camera.
		/// </summary>
		public bool AllowSetOid
		{
			get
			{
				if (this.SelectedItems.Count < 1 || GroupOrFamilySelected())
				{
					return false;
				}

				if (this.SelectedItems.Count == 1)
				{
					CameraListViewItem item = (CameraListViewItem)this.SelectedItems[0];
					return (item.AssociatedCamera.Info.ipAddr != 0);
				}

				bool res = true;
				int emptyIPCount = 0;
				foreach (CameraListViewItem item in this.SelectedItems)
				{
					if (item.AssociatedCamera.Info.ipAddr == 0 || string.IsNullOrEmpty(item.AssociatedCamera.AdminPassword))
					{
						emptyIPCount++;
					}
				}

				if (emptyIPCount == this.SelectedItems.Count)
				{
					res = false;
				}
			
				return res;
			}
		}

		/// <summary>
		/// Exactly one camera row with a nonzero IP; no password is needed.
		/// </summary>
		public bool AllowGetConfig
		{
			get
			{
				if (this.SelectedItems.Count != 1 || GroupOrFamilySelected())
				{
					return false;
				}

				CameraListViewItem item = (CameraListViewItem)this.SelectedItems[0];
				return (item.AssociatedCamera.Info.ipAddr != 0);
			}
		}

		/// <summary>
		/// Same platform and IP-plus-password rule as AllowFirmwareUpgrade.
		/// </summary>
		public bool AllowSetConfig
		{
			get
			{
				if (this.SelectedItems.Count < 1 || GroupOrFamilySelected())
				{
					return false;
				}

				if (this.SelectedItems.Count == 1)
				{
					CameraListViewItem item = (CameraListViewItem)this.SelectedItems[0];
					return (item.AssociatedCamera.Info.ipAddr != 0);
				}

				bool res = true;
				uint platform = ((CameraListViewItem)this.SelectedItems[0]).AssociatedCamera.Info.platform;
				int emptyIPCount = 0;
				foreach (CameraListViewItem item in this.SelectedItems)
				{
					if (item.AssociatedCamera.Info.platform != platform)
					{
						return false;   // If platform is different, disallow set config.
					}
					if (item.AssociatedCamera.Info.ipAddr == 0 || string.IsNullOrEmpty(item.AssociatedCamera.AdminPassword))
					{
						emptyIPCount++;
					}
				}

				if (emptyIPCount == this.SelectedItems.Count)
				{
					res = false;
				}

				return res;
			}
		}

        /// <summary>
        /// Progress and status text go to the host manager's status strip, so Init must have run.
        /// </summary>
        public void ShowProgress(int progress)
        {
            iqmanager.StatusStrip.ShowProgress(progress);
        }

        public void ShowStatusText(string status)
        {
            iqmanager.StatusStrip.ShowStatusText(status);
        }

        /// <summary>
        /// Only group rows are skipped; unlike GetCamerasInView, an item without a camera adds its
        /// null entry to the list.
        /// </summary>
        public List<Camera> GetSelectedCameras()
        {
            List<Camera> list = new List<Camera>();
            foreach (CameraListViewItem item in this.SelectedItems)
            {
                if (!(item is CameraGrouplistViewItem))
                {
                    list.Add(item.AssociatedCamera);
                }
            }

            return list;
        }

		public List<Camera> GetCamerasInView()
		{
			List<Camera> list = new List<Camera>();
			foreach (CameraListViewItem item in this.Items)
			{
				if (!(item is CameraGrouplistViewItem) && item.AssociatedCamera != null)
				{
					list.Add(item.AssociatedCamera);
				}
			}

			return list;
		}

		/// <summary>
		/// Finds the row by the camera's MacAddr key and rewrites every cell except the MAC cell at
		/// index 2, since the MAC is the key. A camera that has no row is ignored, and exceptions
		/// are logged rather than thrown.
		/// </summary>
		public void RefreshCameraProperties(Camera camera)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(refreshCameraDelegate, new object[] { camera });
				return;
			}

			Program.logger.Info("RefreshCameraProperties for " + camera);
            try
            {
                if (Items.ContainsKey(camera.MacAddr))
                {
                    CameraListViewItem camItem = (CameraListViewItem)Items[camera.MacAddr];
                    // Lets each cell keep its own style instead of taking the row's style.
                    camItem.UseItemStyleForSubItems = false;
                    camItem.SubItems[0].Text = camera.Info.name;
                    camItem.SubItems[1].Text = camera.Info.product;
                    camItem.SubItems[3].Text = Util.GetIPStringFromNetworkOrder(camera.Info.ipAddr);
                    camItem.SubItems[4].Text = camera.Info.firmwareVersion;
                    camItem.SubItems[5].Text = camera.Uptime;
                    camItem.SubItems[6].Text = camera.Info.httpPort.ToString();
                    camItem.SubItems[7].Text = (camera.IsLocal) ? ObleNex.IQPhoenix.Properties.Resources.FolderLocal : ObleNex.IQPhoenix.Properties.Resources.FolderGlobal;
                    // The group cell shows the group path again, as ShowCameras does; the problem
                    // cell is blanked.
                    camItem.SubItems[8].Text = camera.GroupPathStr;
                    camItem.SubItems[9].Text = "";
                    SetItemIcon(camera, camItem);

                    camItem.AssociatedCamera = camera;
                }
            }
            catch (Exception ex)
            {
                Program.logger.Error("CameraListView Refresh Camera Properties exception: " + ex.GetType() + ", " + ex.Message + ", " + ex.StackTrace);
            }
		}

		/// <summary>
		/// Visibility is decided first by SetColumnsToHide, then all rows are dropped and rebuilt
		/// inside BeginUpdate and EndUpdate so the control repaints once. Child nodes come before
		/// cameras, and every listed camera starts its uptime fetch again.
		/// </summary>
		public void ShowCameras(CameraTreeNode camTreeNode)
		{
            camTreeNode.SetColumnsToHide();

            this.BeginUpdate();

			foreach (CameraListViewItem item in this.Items)
			{
				if (item is CameraGrouplistViewItem)
				{
					((CameraGrouplistViewItem)item).AssociatedGrpNode = null;	// Should do a full-cleaning, because the garbage collector may NOT be called for a long while.
				}
				else
				{
					item.AssociatedCamera = null;	// Should do a full-cleaning, because the garbage collector may NOT be called for a long while.
				}
			}

			this.Items.Clear();

			foreach (CameraTreeNode node in camTreeNode.Nodes)
			{
				// Image index 0 is the user-folder image for groups, and 1 is the dynamic-folder
				// image for families and other nodes; node rows are keyed by their text.
				CameraListViewItem item;
				if (node is CameraTreeNodeGroup)
				{
					item = new CameraGrouplistViewItem(node.Text, ((CameraTreeNodeGroup)node));
					item.ImageIndex = 0;
				}
				else if (node is CameraTreeNodeFamily)
				{
					item = new CameraFamilyListViewItem(node.Text, ((CameraTreeNodeFamily)node));
					item.ImageIndex = 1;
				}
				else
				{
					item = new CameraListViewItem(node.Text);
					item.ImageIndex = 1;
				}

				item.Name = node.Text;
				Items.Add(item);
			}

            // Tracks the longest group path in characters, which is later compared with the
            // header's text length.
            int maxWidth = 0;
			foreach (KeyValuePair<string, Camera> pair in camTreeNode.Cameras)
			{
				Camera cam = pair.Value;
				
				CameraListViewItem camItem = new CameraListViewItem(cam.Info.name);
				camItem.UseItemStyleForSubItems = false;
				camItem.SubItems.Add(cam.Info.product);
				camItem.SubItems.Add(Util.GetMACString(cam.Info.macAddr));	// MAC Address
				camItem.SubItems.Add(Util.GetIPStringFromNetworkOrder(cam.Info.ipAddr));
				camItem.SubItems.Add(cam.Info.firmwareVersion);
				camItem.SubItems.Add(cam.Uptime);
				camItem.SubItems.Add(cam.Info.httpPort.ToString());
				camItem.SubItems.Add(cam.IsLocal ? ObleNex.IQPhoenix.Properties.Resources.FolderLocal : ObleNex.IQPhoenix.Properties.Resources.FolderGlobal);
				camItem.SubItems.Add(cam.GroupPathStr);
                if (maxWidth < cam.GroupPathStr.Length)
                {
                    maxWidth = cam.GroupPathStr.Length;
                }

				// The problem cell starts empty; the order of these adds must match the column
				// order and the indexes RefreshCameraProperties uses.
				camItem.SubItems.Add("");
                camItem.AssociatedCamera = cam;
                SetItemIcon(cam, camItem);

				camItem.Name = cam.MacAddr;
				Items.Add(camItem);

				cam.StartGettingUptime();
			}

            foreach (ColumnHeaderCameraProperties col in Columns)
            {
                if (camTreeNode.ColumnsToHide.Contains(col.Name))
                {
                    col.Visible = false;
                }
                else
                {
                    col.Visible = true;
                }
            }

            // Auto-size the group column only when a group path is longer than its header text
            if (columnGroup.Visible && maxWidth > columnGroup.Text.Length)
            {
                columnGroup.Width = -1;
            }

			EndUpdate();
		}

		/// <summary>
		/// Image indexes follow the order set in InitializeComponent: 2 regular, 3 dome, 4 regular
		/// missing, 5 dome missing. The product, in upper case, is checked with Contains against
		/// the DomeModels setting, and an empty product always gets a regular icon.
		/// </summary>
		private static void SetItemIcon(Camera camera, ListViewItem lvi)
		{
			if (!string.IsNullOrEmpty(camera.Info.product))
			{
				if (Properties.Settings.Default.DomeModels.Contains(camera.Info.product.ToUpperInvariant()))
				{
					if (camera.IsMissing)
					{
						lvi.ImageIndex = 5;
					}
					else
					{
						lvi.ImageIndex = 3;
					}
				}
				else
				{
					if (camera.IsMissing)
					{
						lvi.ImageIndex = 4;
					}
					else
					{
						lvi.ImageIndex = 2;
					}
				}
			}
			else
			{
				if (camera.IsMissing)
				{
					lvi.ImageIndex = 4;
				}
				else
				{
					lvi.ImageIndex = 2;
				}
			}
		}

		/// <summary>
		/// Marshals itself onto the UI thread and then refreshes every row that is not a group, one
		/// camera at a time.
		/// </summary>
		public void RefreshCurrentView()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(refreshCurrentViewDelegate);
				return;
			}

			foreach (CameraListViewItem item in this.Items)
			{
				if (!(item is CameraGrouplistViewItem))
				{
					RefreshCameraProperties(item.AssociatedCamera);
				}
			}
		}

		/// <summary>
		/// Selects every row directly and does not consult AllowSelectedAll.
		/// </summary>
		public void SelectAll()
		{
			foreach (ListViewItem item in this.Items)
			{
				item.Selected = true;
			}
		}

		/// <summary>
		/// Camera rows are keyed by MacAddr, as in ShowCameras, so a camera with no row is ignored.
		/// </summary>
		public void RemoveCameraItem(Camera camera)
		{
			if (this.Items.ContainsKey(camera.MacAddr))
			{
				CameraListViewItem item = (CameraListViewItem)this.Items[camera.MacAddr];
				item.AssociatedCamera = null;
				item.Remove();
			}
		}

        /// <summary>
        /// Group rows are keyed by their node text, so the name must match that text exactly.
        /// </summary>
        public void RemoveGroupItem(string groupName)
        {
            if (this.Items.ContainsKey(groupName))
            {
                ListViewItem item = this.Items[groupName];
                item.Remove();
            }
        }

        /// <summary>
        /// List cameras matching search results. 
        /// </summary>
        /// <param name="cameras">The cameras found by the search.</param>
        public void ShowSearchResult(List<Camera> cameras)
        {
            // An empty or null result leaves the current rows unchanged.
            if (cameras == null || cameras.Count == 0)
            {
                return;
            }

            this.BeginUpdate();

            // The items are copied to an ArrayList first so rows can be removed while iterating.
            // Group rows always go, and camera rows stay only if the search returned their camera.
            foreach (CameraListViewItem item in new System.Collections.ArrayList(this.Items))
            {
                if (item is CameraGrouplistViewItem)
                {
                    ((CameraGrouplistViewItem)item).AssociatedGrpNode = null;	// Should do a full-cleaning, because the garbage collector may NOT be called for a long while.
                    item.Remove();
                }
                else if (!cameras.Contains(item.AssociatedCamera))
                {
                    item.AssociatedCamera = null;	// Should do a full-cleaning, because the garbage collector may NOT be called for a long while.
                    item.Remove();
                }
            }

            int maxWidth = 0;
            // Cameras that already have a row keep it; only new ones are built and start their
            // uptime fetch. Column visibility is left as it was.
            foreach (Camera cam in cameras)
            {
                if (!this.Items.ContainsKey(cam.MacAddr))
                {
                    CameraListViewItem camItem = new CameraListViewItem(cam.Info.name);
                    camItem.UseItemStyleForSubItems = false;
                    camItem.SubItems.Add(cam.Info.product);
                    camItem.SubItems.Add(Util.GetMACString(cam.Info.macAddr));	// MAC Address
                    camItem.SubItems.Add(Util.GetIPStringFromNetworkOrder(cam.Info.ipAddr));
                    camItem.SubItems.Add(cam.Info.firmwareVersion);
                    camItem.SubItems.Add(cam.Uptime);
                    camItem.SubItems.Add(cam.Info.httpPort.ToString());
                    camItem.SubItems.Add(cam.IsLocal ? ObleNex.IQPhoenix.Properties.Resources.FolderLocal : ObleNex.IQPhoenix.Properties.Resources.FolderGlobal);
                    camItem.SubItems.Add(cam.GroupPathStr);
                    if (maxWidth < cam.GroupPathStr.Length)
                    {
                        maxWidth = cam.GroupPathStr.Length;
                    }

                    camItem.SubItems.Add("");
                    camItem.AssociatedCamera = cam;
                    SetItemIcon(cam, camItem);

                    camItem.Name = cam.MacAddr;
                    Items.Add(camItem);

                    cam.StartGettingUptime();
                }
            }

            EndUpdate();
        }

		/// <summary>
		/// Counts every row, including group and family rows.
		/// </summary>
		public int VisibleItemCount
		{
			get
			{
				return Items.Count;
			}
		}
        
		/// <summary>
		/// Sorts a ListView using a ListViewItemComparer
		/// </summary>
		/// <param name="o">The ListView to sort</param>
		/// <param name="ccea">The System.Windows.Forms.ColumnClickEventArgs</param>
		public void DoColumnSort(object o, ColumnClickEventArgs ccea)
		{
			// Clicking column 3 sorts it ascending, clicking it again reverses it, and then
			// clicking column 5 sorts that ascending. Assigning a new comparer to
			// ListViewItemSorter makes the ListView sort right away.
			if(CurrentSortColumn == ccea.Column)
			{
				ReverseSort = !ReverseSort;
			}
			else
			{
				ReverseSort = false;
			}
            
			this.ListViewItemSorter = new ListViewItemComparer(ccea.Column, ReverseSort);
			this.CurrentSortColumn =ccea.Column;
		}

		/// <summary>
		/// The image list order fixes the image indexes used elsewhere, and the AddRange order
		/// fixes the sub-item indexes; the columns' text and widths come from resources.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CameraListView));
			this.imgList = new ImageList(components);
            this.columnName = new ColumnHeaderCameraProperties();
            this.columnType = new ColumnHeaderCameraProperties();
            this.columnMAC = new ColumnHeaderCameraProperties();
            this.columnIP = new ColumnHeaderCameraProperties();
            this.columnFirmware = new ColumnHeaderCameraProperties();
            this.columnUpTime = new ColumnHeaderCameraProperties();
            this.columnPort = new ColumnHeaderCameraProperties();
            this.columnFolder = new ColumnHeaderCameraProperties();
            this.columnGroup = new ColumnHeaderCameraProperties();
            this.columnProblem = new ColumnHeaderCameraProperties(); 
			this.SuspendLayout();
			// 
			// imgList
			// 
			this.imgList.ImageStream = ((ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
			this.imgList.TransparentColor = Color.Transparent;
			this.imgList.Images.SetKeyName(0, "FolderUser.bmp");
			this.imgList.Images.SetKeyName(1, "FolderDynamic.bmp");
			this.imgList.Images.SetKeyName(2, "regular.gif");
			this.imgList.Images.SetKeyName(3, "Dome.gif");
			this.imgList.Images.SetKeyName(4, "RegularMissing.gif");
			this.imgList.Images.SetKeyName(5, "domeMissing.gif");
			// 
			// columnName
			// 
			resources.ApplyResources(this.columnName, "columnName");
            this.columnName.Visible = true;
            this.columnName.VisibleWidth = 0;
			// 
			// columnType
			// 
			resources.ApplyResources(this.columnType, "columnType");
            this.columnType.Visible = true;
            this.columnType.VisibleWidth = 0;
			// 
			// columnMAC
			// 
			resources.ApplyResources(this.columnMAC, "columnMAC");
            this.columnMAC.Visible = true;
            this.columnMAC.VisibleWidth = 0;
			// 
			// columnIP
			// 
			resources.ApplyResources(this.columnIP, "columnIP");
            this.columnIP.Visible = true;
            this.columnIP.VisibleWidth = 0;
			// 
			// columnFirmware
			// 
			resources.ApplyResources(this.columnFirmware, "columnFirmware");
            this.columnFirmware.Visible = true;
            this.columnFirmware.VisibleWidth = 0;
			// 
			// columnUpTime
			// 
			resources.ApplyResources(this.columnUpTime, "columnUpTime");
            this.columnUpTime.Visible = true;
            this.columnUpTime.VisibleWidth = 0;
			// 
			// columnPort
			// 
			resources.ApplyResources(this.columnPort, "columnPort");
            this.columnPort.Visible = true;
            this.columnPort.VisibleWidth = 0;
			// 
			// columnFolder
			// 
			resources.ApplyResources(this.columnFolder, "columnFolder");
            this.columnFolder.Visible = true;
            this.columnFolder.VisibleWidth = 0;
			// 
			// columnGroup
			// 
			resources.ApplyResources(this.columnGroup, "columnGroup");
            this.columnGroup.Visible = true;
            this.columnGroup.VisibleWidth = 0;
			// 
			// columnProblem
			// 
			resources.ApplyResources(this.columnProblem, "columnProblem");
            this.columnProblem.Visible = true;
            this.columnProblem.VisibleWidth = 0;
			// 
			// this
			// 
			this.AllowColumnReorder = true;
			this.AllowDrop = true;
			this.Columns.AddRange(new ColumnHeader[] {
							this.columnName,
							this.columnType,
							this.columnMAC,
							this.columnIP,
							this.columnFirmware,
							this.columnUpTime,
							this.columnPort,
							this.columnFolder,
							this.columnGroup,
							this.columnProblem});
			this.FullRowSelect = true;
			this.HideSelection = false;
			this.SmallImageList = this.imgList;
			this.View = View.Details;
			
			this.ItemActivate += new EventHandler(CameraListView_ItemActivate);
			this.ColumnClick += new ColumnClickEventHandler(this.DoColumnSort);
			this.ColumnWidthChanging += new ColumnWidthChangingEventHandler(CameraListView_ColumnWidthChanging);
			
			this.ResumeLayout(false);
		}

		/// <summary>
		/// A hidden column cannot be dragged wider: the new width is forced to 0 and the resize is
		/// cancelled.
		/// </summary>
		private void CameraListView_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{
			ColumnHeaderCameraProperties col = (ColumnHeaderCameraProperties)Columns[e.ColumnIndex];
			if (!col.Visible)
			{
				e.NewWidth = 0;
				e.Cancel = true;
			}

		}

		/// <summary>
		/// True when any selected row is a group row or has no camera, so family rows and plain
		/// node rows count as well; an empty selection gives false.
		/// </summary>
		public bool GroupOrFamilySelected()
		{
			bool res = false;
			if ( this.SelectedItems.Count > 0)
			{
				foreach (CameraListViewItem item in this.SelectedItems)
				{
					if (item is CameraGrouplistViewItem ||
						item.AssociatedCamera == null)	
					{
						res = true;
						break;
					}
				}
			}
			else
			{
				res = false;
			}

			return res;
		}

		private void CameraListView_ItemActivate(object sender, EventArgs e)
		{
			if (this.SelectedItems == null || this.SelectedItems.Count == 0)
			{
				return;
			}

			CameraListViewItem item = (CameraListViewItem)this.SelectedItems[0];
			if (!(item is CameraGrouplistViewItem) && item.AssociatedCamera != null)
			{
				Camera cam = item.AssociatedCamera;
				if (cam.Info.ipAddr != 0)
				{
					Process.Start("http://" + Util.GetIPStringFromNetworkOrder(cam.Info.ipAddr) + ":" + cam.Info.httpPort);
				}
			}
			else if (item is CameraGrouplistViewItem)
			{
				CameraGrouplistViewItem grpItem = (CameraGrouplistViewItem)item;
				this.iqmanager.treeviewCameras.SelectedNode = grpItem.AssociatedGrpNode;
				this.iqmanager.OnAfterTreeNodeSelect(grpItem.AssociatedGrpNode);
			}
            else if (item is CameraFamilyListViewItem)
            {
                CameraFamilyListViewItem familyItem = (CameraFamilyListViewItem)item;
                this.iqmanager.treeviewCameras.SelectedNode = familyItem.AssociatedFamilyNode;
				this.iqmanager.OnAfterTreeNodeSelect(familyItem.AssociatedFamilyNode);
            }
		}
	}
}
