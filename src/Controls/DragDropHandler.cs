/*
 * Coordinates drag-and-drop of cameras and camera groups between the camera tree view and the
 * camera list view. A drag from the list carries a List<Object> of the selected cameras and group
 * nodes; a drag from the tree carries one CameraTreeNodeGroup. DragEnter handlers record the
 * destination and the pre-drag selection, DragOver handlers choose the allowed effect, and
 * GiveFeedback handlers highlight the group under the cursor. DragDrop handlers paste into the
 * target group with PasteItem and then save the configuration. Because DoDragDrop blocks until the
 * drop ends, the list's ItemDrag cleans up the source group only after the drop handler has run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IQDeviceDll;
using ObleNex.IQPhoenix.Utils;

namespace ObleNex.IQPhoenix.Controls
{
	internal class DragDropHandler
	{
		/// <summary>
		/// Set true by both DragEnter handlers and set false by the DragOver and DragDrop handlers.
		/// </summary>
		private bool dragging;

		public bool Dragging
		{
			get { return dragging; }
		}

		private CameraTreeView treeView;
		private CameraListView listView;
		private CameraThumbnailView thumbnailView;
		private IQmanager iqmgr;
		/// <summary>
		/// This is the tree selection captured when a drag entered a view. It is restored after
		/// hover highlighting, on tree DragLeave and after a drop, and the tree's DragOver takes
		/// its AllowedDragEffect.
		/// </summary>
		private CameraTreeNode selectedNodeBeforeDragging;
		/// <summary>
		/// These are the list rows selected when the drag entered the list; HighlightDropTarget
		/// never deselects them.
		/// </summary>
		private List<CameraListViewItem> selectedItemsBeforeDragging = new List<CameraListViewItem>();
		/// <summary>
		/// The view the drag last entered, set by the DragEnter handlers and read by
		/// HighlightDropTarget.
		/// </summary>
		private Control dragDestination;
		/// <summary>
		/// The view a drag started from; the list's DragOver accepts drops on blank space only when
		/// this is the tree.
		/// </summary>
		private Control dragSource;

		internal DragDropHandler(IQmanager iqmanager, CameraTreeView treeView, CameraListView listView, CameraThumbnailView thumbnailView)
		{
			this.iqmgr = iqmanager;
			this.treeView = treeView;
			this.listView = listView;
			this.thumbnailView = thumbnailView;
		}

		internal void HighlightDropTarget()
		{
			// GiveFeedback carries no coordinates, so the screen cursor position is used; both
			// hit-test helpers convert it to client coordinates.
			Point cursor = System.Windows.Forms.Cursor.Position;

			if (dragDestination is CameraTreeView)
			{
				TreeNode treeNode = GetTreeNodeAtCursor(cursor.X, cursor.Y);

                // Hovering a group selects and expands it, and hovering blank space restores the
                // pre-drag selection. Hovering a camera node leaves the selection as it is.
                if (treeNode != null && treeNode is CameraTreeNodeGroup)
				{
					treeView.SelectedNode = treeNode;
					treeNode.Expand();
				}
				else if (treeNode == null)
					treeView.SelectedNode = selectedNodeBeforeDragging;
			}
			else if (dragDestination is CameraListView)
			{
				CameraListViewItem listItem = GetListViewItemAtCursor(cursor.X, cursor.Y);
                                if (listItem != null && listItem is CameraGrouplistViewItem) 
				{
					// Only the hovered group row and the rows selected before the drag stay
					// selected, so moving from one group row to another clears the first
					// highlight.
					listItem.Selected = true;
					foreach (CameraListViewItem li in listView.Items)
					{
						if (!object.ReferenceEquals(li, listItem) && !selectedItemsBeforeDragging.Contains(li))
							li.Selected = false;
					}
					
				}
				else if (listItem == null)
				{
					// Over blank space only the remembered rows stay selected; over a camera row
					// nothing changes.
					foreach (CameraListViewItem li in listView.Items)
					{
						if (!selectedItemsBeforeDragging.Contains(li))
								  li.Selected = false;
					}
				}
			}
		}

		internal CameraListViewItem GetListViewItemAtCursor(int x, int y)
		{
			Point client = listView.PointToClient(new Point(x, y));
			// Returns null when no row is under the point; the cast assumes every row is a
			// CameraListViewItem.
			return (CameraListViewItem)listView.GetItemAt(client.X, client.Y);
		}


		#region the listView as the drag source
		internal void CameraListView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;

			dragSource = listView;
			CameraTreeNode node = (CameraTreeNode)treeView.SelectedNode;
			List<Object> stuffToMove = new List<object>();

			// Group rows contribute their tree node and camera rows contribute their camera. Rows
			// whose association is null are skipped, so the list can be shorter than the
			// selection.
			foreach (CameraListViewItem selectedItem in listView.SelectedItems)
			{
				object thingToMove;
				if (selectedItem is CameraGrouplistViewItem)
				{
					if (((CameraGrouplistViewItem)selectedItem).AssociatedGrpNode != null)
					{
						thingToMove = ((CameraGrouplistViewItem)selectedItem).AssociatedGrpNode;
						
						stuffToMove.Add(thingToMove);
					}
				}
				else 
				{
					if (selectedItem.AssociatedCamera != null)
					{
						thingToMove = selectedItem.AssociatedCamera;
						stuffToMove.Add(thingToMove);
					}
				}
				
			}

			// The allowed effect comes from the node selected in the tree, not from the dragged
			// items.
			DragDropEffects effect = node.AllowedDragEffect;
			// DoDragDrop blocks until the drop finishes, so the drop handler, with its PasteItem
			// calls and Remove of moved groups, has already run when this returns.
			DragDropEffects success = listView.DoDragDrop(stuffToMove, effect);
            if (success == DragDropEffects.None)
            {
                return;
            }
            
            // Cleanup happens only when the source node is a group. Moved cameras leave that group
            // and their rows leave the list, whatever non-None effect came back.
            if (node is CameraTreeNodeGroup)
            {
                CameraTreeNodeGroup sourceGroup = (CameraTreeNodeGroup)node;
                foreach (object thing in stuffToMove)
                {
                    if (thing is Camera)
                    {
                        sourceGroup.RemoveCamera((Camera)thing);
                        listView.RemoveCameraItem((Camera)thing);

                    }
                    else if (thing is CameraTreeNodeGroup)
                    {
                        CameraTreeNodeGroup movedNode = (CameraTreeNodeGroup)thing;
                        // A moved group still parented here was refused by the target. One whose
                        // parent changed was pasted and removed by the drop handler, so only its
                        // row is removed, by text. For example, dropping group "B" into group "C"
                        // makes B.Parent C, so row "B" goes.
                        if (!object.ReferenceEquals(node, movedNode.Parent))
                        {
                            //Cameratreeview removed the node already
                            listView.RemoveGroupItem(movedNode.Text);
                        }
                    }
                }
            }
		}

		internal void CameraListView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			HighlightDropTarget();
		}

		internal void CameraListView_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				// Drop coordinates arrive in screen space and are converted relative to the
				// sender.
				Point cursorPosition = ((Control)sender).PointToClient(new Point(e.X, e.Y));

                //The drop target is the camera list view
                ListViewItem listItem = listView.GetItemAt(cursorPosition.X, cursorPosition.Y);

                //Only groups can accept groups or cameras
                if (listItem != null && !(listItem is CameraGrouplistViewItem))
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }

                //The drop target is the blank space of the camera list view
                if (listItem == null)
                {
                    // Blank-space drops handle only a single group dragged from the tree, pasted
                    // into the current tree selection. A List<Object> from the list is ignored
                    // here, as DragOver also refuses it.
                    CameraTreeNode selectedNode = treeView.CurrentSelection;
                    if (selectedNode is CameraTreeNodeGroup && e.Data.GetDataPresent(typeof(CameraTreeNodeGroup)))
                    {
                        CameraTreeNodeGroup node = (CameraTreeNodeGroup)e.Data.GetData(typeof(CameraTreeNodeGroup));
                        if (object.ReferenceEquals(node.Parent, selectedNode))
                        {
                            //No reason to drop the node to its current parent
                            MessageBox.Show("Cannnot move " + node.Text + ". The destination folder is the same as the source folder",
                                    "Error Moving Group", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                        else if (((CameraTreeNodeGroup)selectedNode).PasteItem(node))
                        {
                            // Remove detaches the node from its old parent only after PasteItem
                            // has accepted it, so a refused paste does not detach it.
                            node.Remove();
                        }
                    }
                }
                else if (listItem is CameraGrouplistViewItem)
                {
                    CameraGrouplistViewItem listGrpItem = (CameraGrouplistViewItem)listItem;
                    if (listGrpItem.AssociatedGrpNode != null)
                    {
                        CameraTreeNodeGroup node = listGrpItem.AssociatedGrpNode;
                        if (e.Data.GetDataPresent(typeof(CameraTreeNodeGroup)))
                        {
                            CameraTreeNodeGroup droppedNode = (CameraTreeNodeGroup)e.Data.GetData(typeof(CameraTreeNodeGroup));
                            if (node.PasteItem(droppedNode))
                            {
                                droppedNode.Remove();
                            }
                        }
                        else if (e.Data.GetDataPresent(typeof(List<Object>)))
                        {
                            // Cameras are only pasted here; CameraListView_ItemDrag removes them
                            // from their source group after DoDragDrop returns. Accepted groups
                            // are detached right away.
                            List<Object> droppedNodeList = (List<Object>)e.Data.GetData(typeof(List<Object>));
                            foreach (Object thing in droppedNodeList)
                            {
                                if (node.PasteItem(thing) && thing is CameraTreeNodeGroup)
                                    ((CameraTreeNodeGroup)thing).Remove();
                            }
                        }
                        // Undoes the selection change HighlightDropTarget made while hovering.
                        treeView.SelectedNode = selectedNodeBeforeDragging;
                    }
                }
            }
			catch (Exception ex)
			{
				Program.logger.Error("CameraListViewDragDrop exception: " + e.GetType() + ", " + ex.Message + ", ", ex);

			}
			finally
			{
				// The early return for a camera row sits inside the try, so this block still runs.
				// The configuration is therefore saved after every drop on the list, including
				// refused drops and drops that threw.
				dragging = false;
				iqmgr.SaveDefaultConfig();
			}

		}
        
        internal void CameraListView_DragEnter(object sender, DragEventArgs e)
		{
			listView.Focus();
			dragDestination = listView;
			// Remembers the selection on entry so hover highlighting can be undone. The rows of an
			// earlier drag are forgotten first.
			selectedNodeBeforeDragging = (CameraTreeNode)treeView.SelectedNode;
			selectedItemsBeforeDragging.Clear();
			foreach (CameraListViewItem listItem in listView.SelectedItems)
			{
				selectedItemsBeforeDragging.Add(listItem);
			}
			dragging = true;
		}

        internal void CameraListView_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                // Only the two formats the ItemDrag handlers produce are accepted: a List<Object>
                // from the list or a single CameraTreeNodeGroup from the tree.
                if (!e.Data.GetDataPresent(typeof(List<Object>)) && !e.Data.GetDataPresent(typeof(CameraTreeNodeGroup)))
                {
                    //If the data being dragged is not a group or a camera, we want nothing to do with this drag drop
                    e.Effect = DragDropEffects.None;
                    return;
                }

                Point cursorPosition = listView.PointToClient(new Point(e.X, e.Y));

                //The drop target could be a listView or a CameraListViewItem/CameraGroupListViewItem
                ListViewItem listItem = listView.GetItemAt(cursorPosition.X, cursorPosition.Y);
                                                                
                //If the drop target is a listview item that is NOT a cameragrouplistviewitem we cannot drop there
                //Therefore we set the drag effect to none
                if (listItem != null && !(listItem is CameraGrouplistViewItem))
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }
                if (listItem == null)
                {
                    //If the dragsource is the left nav tree view, that is only possible if the left nav tree view contains
                    //mutliple UserCameras views. Handle that by canceling drags that can't happen (i.e. into the same user
                    //camera group)
                    e.Effect = DragDropEffects.None;
                    if (dragSource is CameraTreeView)
                    {
                        CameraTreeNode selectedNode = treeView.CurrentSelection;
                        if (selectedNode is CameraTreeNodeGroup && e.Data.GetDataPresent(typeof(CameraTreeNodeGroup)))
                        {
                            CameraTreeNodeGroup node = (CameraTreeNodeGroup)e.Data.GetData(typeof(CameraTreeNodeGroup));
                            if (!object.ReferenceEquals(node.Parent, selectedNode))
                                e.Effect = node.AllowedDragEffect;
                        }
                    }
                }
                else
                {
                    CameraGrouplistViewItem listGrpItem = (CameraGrouplistViewItem)listItem;
                    // Over a group row, the target group decides the effect; a row with no
                    // associated node leaves the effect as the event supplied it.
                    if (listGrpItem.AssociatedGrpNode != null)
                        e.Effect = listGrpItem.AssociatedGrpNode.AllowedDragEffect;
                }

            }
            catch (Exception ex)
            {
                Program.logger.Error("CameraListViewDragOver exception: " + e.GetType() + ", " + ex.Message, ex);
            }
            finally
            {
                dragging = false;
            }
        }




        #endregion

        #region the treeView as the drag source

        internal void CameraTreeView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;

			// Only non-root group nodes can be dragged from the tree; camera nodes and the root
			// are ignored.
			if (!(e.Item is CameraTreeNodeGroup))
				return;

			CameraTreeNodeGroup node = (CameraTreeNodeGroup)e.Item;

			//the root node is not allowed to be dragged
			if (node.Parent == null)
				return;

			dragSource = treeView;
			DragDropEffects effect = node.AllowedDragEffect;
			// The node itself is the drag data, so drop handlers see the CameraTreeNodeGroup
			// format. Nothing follows here, because the drop handlers call Remove on the node.
			treeView.DoDragDrop(node, effect);
		}


		internal void CameraTreeView_DragEnter(object sender, DragEventArgs e)
		{
			treeView.Focus();
			dragDestination = treeView;
			dragging = true;
			// Unlike the list's DragEnter, this does not reset the remembered list rows.
			selectedNodeBeforeDragging = (CameraTreeNode)treeView.SelectedNode;
		}


		internal void cameratreeView_DragLeave(object sender, EventArgs e)
		{
			// Restores the selection that HighlightDropTarget may have moved while the cursor was
			// over the tree.
			treeView.SelectedNode = selectedNodeBeforeDragging;

		}

		internal void CameraTreeView_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				
				if (!e.Data.GetDataPresent(typeof(List<Object>)) && !e.Data.GetDataPresent(typeof(CameraTreeNodeGroup)))
				{
					//If the data being dragged is not a group or a camera, we want nothing to do with this drag drop
					e.Effect = DragDropEffects.None;
					return;
				}

				//retrieve the node that the cursor is at
				CameraTreeNode node = GetTreeNodeAtCursor(e.X, e.Y);
							   
				//This means the drop target is outside the tree
				if (node == null)
				{
					// Drops outside the tree or on a camera node are refused; only group nodes
					// accept items.
					e.Effect = DragDropEffects.None;
					return;
				}
				else if (!(node is CameraTreeNodeGroup))
				{
					e.Effect = DragDropEffects.None;
					return;
				}

				//the drop target is a group
				e.Effect = selectedNodeBeforeDragging.AllowedDragEffect;
			}
			catch (Exception ex)
			{
				Program.logger.Error("CameraTreeViewDragOver exception: " + e.GetType() + ", " + ex.Message, ex);
			}
			finally
			{
				dragging = false;
			}
		}


		internal void CameraTreeView_GiveFeedback(object sender,System.Windows.Forms.GiveFeedbackEventArgs e)
		{
			HighlightDropTarget();
		}

		internal CameraTreeNode GetTreeNodeAtCursor(int x, int y)
		{
			Point client = treeView.PointToClient(new Point(x, y));
			TreeViewHitTestInfo info = treeView.HitTest(client);
			// HitTest gives a null node when nothing is under the point; the cast assumes every
			// tree node is a CameraTreeNode.
			return (CameraTreeNode)info.Node;
		}

		internal void CameraTreeView_DragDrop(object sender, DragEventArgs e)
		{
			try
			{

				//retrieve the node that the cursor is at
				CameraTreeNode node = GetTreeNodeAtCursor(e.X, e.Y);

				//This means the drop target is outside the tree
				if (node == null || !(node is CameraTreeNodeGroup))
				{
					e.Effect = DragDropEffects.None;
					return;
				}

				if (e.Data.GetDataPresent(typeof(CameraTreeNodeGroup)))
				{
					//Retrieve the dropped node from the IDataObject and add it to cameratreeview
					CameraTreeNodeGroup droppedNode = (CameraTreeNodeGroup)e.Data.GetData(typeof(CameraTreeNodeGroup));
					// A group dragged from the tree is detached from its old parent only after the
					// target group accepts it.
					if (((CameraTreeNodeGroup)node).PasteItem(droppedNode))
						droppedNode.Remove();

				}
				else if (e.Data.GetDataPresent(typeof(List<Object>)))
				{
					List<Object> droppedNodeList = (List<Object>)e.Data.GetData(typeof(List<Object>));
					foreach (Object thing in droppedNodeList)
					{
						// Each item is pasted on its own, so some may be accepted and others
						// refused. Accepted groups are detached here, while accepted cameras leave
						// their source group in CameraListView_ItemDrag.
						bool res = ((CameraTreeNodeGroup)node).PasteItem(thing);
						//Remove the dropped group from the cameratreeview if the dropped target is in a new folder
						if (res && thing is CameraTreeNodeGroup)
							((CameraTreeNodeGroup)thing).Remove();

					}
				}
				// Returns the tree selection to what it was before hovering changed it.
				treeView.SelectedNode = selectedNodeBeforeDragging;
			}
			 catch (Exception ex)
			{
				Program.logger.Error("CameraTreeViewDragDrop exception: " + e.GetType() + ", " + ex.Message, ex);
			}
				finally
			{
				dragging = false;
				// The configuration is saved after every tree drop, refused or failed ones
				// included, because the early return is inside the try.
				iqmgr.SaveDefaultConfig();
			}


		}
		#endregion

	}
}
