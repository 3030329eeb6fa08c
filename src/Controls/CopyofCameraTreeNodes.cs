/*
 * Sorts cameras into tree nodes. Each CameraTreeNode subclass decides in PlaceCamera whether a
 * Camera belongs to it, and keeps accepted cameras in the inherited cameras dictionary keyed by
 * MacAddr. Local, global, new and missing nodes hold flat lists, filtered by locality,
 * configuration state or missing state. Family and group nodes build hierarchies on demand and
 * pass a camera down level by level: family nodes follow a product classification, group nodes
 * follow the camera's group paths. Most nodes register a callback on each camera they accept, so
 * later missing or configured notifications come back to the node that holds it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Utils;
using ObleNex.IQPhoenix.Utils;

namespace ObleNex.IQPhoenix.Controls
{
    public class CopyOfCameraTreeNodeLocal : CameraTreeNode
    {
        public CopyOfCameraTreeNodeLocal(string text, int imageIndex)
            : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("folder");
        }

        /// <summary>
        /// Accepts only local cameras. The MAC check stops the same camera from being added twice
        /// and from registering OnCamMissing twice on this node.
        /// </summary>
        public override void PlaceCamera(Camera cam)
        {
            if (cam.IsLocal && !cameras.ContainsKey(cam.MacAddr))
            {
                AddCamera(cam);
                cam.AddNotifyMissingCallback(OnCamMissing);
            }
        }
    }

    /// <summary>
    /// Holds non-local cameras, plus an IP range set through StartIpOrder and EndIpOrder.
    /// </summary>
    public class CopyOfCameraTreeNodeGlobal : CameraTreeNode
    {
        string startIp;
        string endIp;

        internal Dictionary<string, Camera> KnowCamerasInSearchRange
        {
            get
            {
                Dictionary<string, Camera> camsInRange = new Dictionary<string, Camera>(StringComparer.OrdinalIgnoreCase);
                uint start = Util.IPStrToHostOrderUInt(startIp);
                uint end = Util.IPStrToHostOrderUInt(endIp);

                foreach (KeyValuePair<string, Camera> pair in cameras)
                {
                    uint ip = Util.IPStrToHostOrderUInt(pair.Value.IpAddressStr);
                    if (ip >= start && ip <= end)
                    {
                        camsInRange.Add(pair.Key, pair.Value);
                    }
                }

                return camsInRange;
            }
        }

        public CopyOfCameraTreeNodeGlobal(string text, int imageIndex) : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("folder");
        }

        public override void PlaceCamera(Camera cam)
        {
            // Mirrors the local node's PlaceCamera with the IsLocal test negated.
            if (!cam.IsLocal && !cameras.ContainsKey(cam.MacAddr))
            {
                AddCamera(cam);
                cam.AddNotifyMissingCallback(OnCamMissing);
            }
        }
        

        public string StartIpOrder
        {
            get { return startIp; }
            set { startIp = value; }
        }

        public string EndIpOrder
        {
            get { return endIp; }
            set { endIp = value; }
        }
    }


    /// <summary>
    /// Holds cameras that are waiting for configuration, whatever their locality, and drops each
    /// one when it reports that it is configured.
    /// </summary>
    public class CopyOfCameraTreeNodeNew : CameraTreeNode
    {
        public CopyOfCameraTreeNodeNew(string text, int imageIndex)
            : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("group");
        }

        public override DragDropEffects AllowedDragEffect
        {
            // Cameras dragged from this node are moved, not copied.
            get { return DragDropEffects.Move; }
        }

        public override void PlaceCamera(Camera cam)
        {
            if (!cameras.ContainsKey(cam.MacAddr))
            {
                AddCamera(cam);
                // Registers the configured notification instead of the missing one, so
                // OnCameraConfigured later takes the camera out of this node.
                cam.AddNotifyConfiguredCallback(OnCameraConfigured);
            }
        }

        /// <summary>
        /// Removes the camera by MAC. If this node is currently selected, it reruns the manager's
        /// selection handler so the displayed list reflects the removal. A camera this node does
        /// not hold causes only the log line.
        /// </summary>
        private void OnCameraConfigured(Camera cam)
        {
            Program.logger.Info("" + cam + " is configured.");
            if (cameras.ContainsKey(cam.MacAddr))
            {
                cameras.Remove(cam.MacAddr);
                if (IsSelected)
                {
                    ((CameraTreeView)this.TreeView).iqmanager.OnAfterTreeNodeSelect(this);
                }
            }
        }

        /// <summary>
        /// The body is empty, so a missing notification changes nothing on this node.
        /// </summary>
        public override void OnCamMissing(Camera cam)
        {
        }
    }

    public class CopyOfCameraTreeNodeMissing : CameraTreeNode
    {
        public CopyOfCameraTreeNodeMissing(string text, int imageIndex)
            : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
        }

        /// <summary>
        /// Keeps membership in step with cam.IsMissing: a missing camera is added, any other camera
        /// is removed by MAC if present. No callback is registered here.
        /// </summary>
        public override void PlaceCamera(Camera cam)
        {
            // this node shows cameras that are missing
            // missing means it was found at least once,
            // is on our local subnet, and is now OFFLINE
            if (cam.IsMissing)
            {
                AddCamera(cam);
            }
            else // remove
            {
                if (cameras.ContainsKey(cam.MacAddr)) cameras.Remove(cam.MacAddr);
            }
        }

        /// <summary>
        /// Adds the camera on a missing notification unless its MAC is already held.
        /// </summary>
        public override void OnCamMissing(Camera cam)
        {
            if (!cameras.ContainsKey(cam.MacAddr))
            {
                AddCamera(cam);
            }
        }
    }
    
    /// <summary>
    /// A level in the product classification tree. Name holds the classification tag, and Text
    /// holds its localized resource string.
    /// </summary>
    public class CopyOfCameraTreeNodeFamily : CameraTreeNode
    {
        public CopyOfCameraTreeNodeFamily(string tag, int imageIndex)
            : base("", imageIndex)
        {
            Name = tag;
            string str = ObleNex.IQPhoenix.Properties.Resources.ResourceManager.GetString(tag);
            // If the resource lookup gives null or empty, the raw tag is shown as the label.
            this.Text = string.IsNullOrEmpty(str) ? tag : str;
            ColumnsToHide.Add("problem");
        }

        /// <summary>
        /// Same as the two-argument constructor, with a selected-image index added. The null base
        /// text is replaced right away.
        /// </summary>
        public CopyOfCameraTreeNodeFamily(string tag, int imageIndex, int selectedImageIndex)
            : base(null, imageIndex, selectedImageIndex)
        {
            Name = tag;
            string str = ObleNex.IQPhoenix.Properties.Resources.ResourceManager.GetString(tag);
            this.Text = string.IsNullOrEmpty(str) ? tag : str;
            ColumnsToHide.Add("problem");
        }

        public override void SetColumnsToHide()
        {
            ColumnsToHide.Clear();
            // A node with children acts as a folder, so the per-camera columns are hidden. A leaf
            // hides only the problem column.
            if (Nodes.Count > 0)
            {
                ColumnsToHide.Add("type");
                ColumnsToHide.Add("mac");
                ColumnsToHide.Add("ip");
                ColumnsToHide.Add("firmware");
                ColumnsToHide.Add("uptime");
                ColumnsToHide.Add("port");
                ColumnsToHide.Add("folder");
                ColumnsToHide.Add("group");
                ColumnsToHide.Add("problem");
            }
            else
            {
                ColumnsToHide.Add("problem");
            }
        }

        /// <summary>
        /// Routes a camera down the classification tree. The classification list names the levels
        /// from the top down. If this node's Name appears in it and is not the last entry, the
        /// camera passes to the child named by the next entry, which is created if absent. At the
        /// last entry the camera is held here. Example: with ["Cameras","Dome","X1"], a "Cameras"
        /// node passes to child "Dome", "Dome" passes to "X1", and "X1" holds the camera. A node
        /// whose Name is absent from the list ignores the camera.
        /// </summary>
        public override void PlaceCamera(Camera cam)
        {
            if (string.IsNullOrEmpty(cam.Info.product) || !ProductModels.Products.ContainsKey(cam.Info.product))
            {
                // handle this camera as unknown
                if (Parent == null) // allow only root nodes to handle Unknown cameras
                {
                    CopyOfCameraTreeNodeFamily unknownNode = null;
                    // The lookup uses the child's Name as its key.
                    if (!Nodes.ContainsKey("Unknown"))
                    {
                        unknownNode = new CopyOfCameraTreeNodeFamily("Unknown", (int)CameraTreeView.NodeIcon.Icon_FolderDynamic);
                        unknownNode.Name = "Unknown";
                        Nodes.Add(unknownNode);
                    }
                    else
                    {
                        unknownNode = (CopyOfCameraTreeNodeFamily)Nodes["Unknown"];
                    }

                    if (unknownNode != null)
                    {
                        int index = Nodes.IndexOf(unknownNode);
                        // Each time an unknown camera is placed, Unknown is moved to the end, so
                        // it sits after the classified children even though those are inserted
                        // alphabetically. Example: children [Unknown, Dome] give index 0 < 1, so
                        // Unknown is re-added and the order becomes [Dome, Unknown].
                        if (index < Nodes.Count - 1) // not last
                        {
                            unknownNode.Remove();
                            Nodes.Add(unknownNode); // and put it last
                        }

                        if (!unknownNode.cameras.ContainsKey(cam.MacAddr))
                        {
                            unknownNode.AddCamera(cam);
                            cam.AddNotifyMissingCallback(unknownNode.OnCamMissing);
                        }
                    }
                }
            }
            else
            {
                // handle the camera as known
                List<string> classification = ProductModels.Products[cam.Info.product];
                // Contains and IndexOf use ordinary case-sensitive string equality, unlike the
                // case-insensitive child lookup below.
                if (classification.Contains(Name))
                {
                    int index = classification.IndexOf(Name);
                    if (index < classification.Count - 1) // if not last level
                    {
                        string nextName = classification[index + 1];

                        CopyOfCameraTreeNodeFamily n = null;
                        // Every child is cast to the family type during the search, and names are
                        // matched ignoring case.
                        foreach (CopyOfCameraTreeNodeFamily cNode in Nodes)
                        {
                            if (string.Compare(cNode.Name, nextName, true) == 0)
                            {
                                n = cNode;
                                break;
                            }
                        }

                        if (n == null)
                        {                            
                            n = new CopyOfCameraTreeNodeFamily(nextName, (int)CameraTreeView.NodeIcon.Icon_FolderDynamic, (int)CameraTreeView.NodeIcon.Icon_FolderDynamic);
                            n.Name = nextName;
                            // The new child goes before the first child whose Text sorts after its
                            // own, ignoring case, or at the end if none does. Example: with
                            // children "Bullet" and "Dome", a new "Box" gets index 0.
                            int insertIndex = -1;
                            foreach (TreeNode tNode in Nodes)
                            {
                                if (string.Compare(tNode.Text, n.Text, true) > 0)
                                {
                                    insertIndex = Nodes.IndexOf(tNode);
                                    break;
                                }
                            }
                            if( insertIndex == -1)
                                insertIndex = Nodes.Count; 
                            Nodes.Insert(insertIndex, n);
                        }

                        if (n != null)
                        {
                            n.PlaceCamera(cam);
                        }
                    }
                    else // last level, handle cam here
                    {
                        // At the last level the MAC check keeps both the camera and its missing
                        // callback single.
                        if (!cameras.ContainsKey(cam.MacAddr))
                        {
                            AddCamera(cam);
                            cam.AddNotifyMissingCallback(OnCamMissing);
                        }
                    }
                }
            }            
        }

        public override void Reset()
        {
            // Only the child nodes are cleared; this node's own camera dictionary is kept.
            Nodes.Clear();
        }
    }

    

    /// <summary>
    /// A user-defined group. Its place in the hierarchy is read from its FullPath and compared with
    /// the cameras' GroupPaths.
    /// </summary>
    public class CopyOfCameraTreeNodeGroup : CameraTreeNode
    {
        /// <summary>
        /// Without arguments the node has empty text and image index 1.
        /// </summary>
        public CopyOfCameraTreeNodeGroup()
            : base("", 1)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("group");
        }

        public CopyOfCameraTreeNodeGroup(string text, int imageIndex)
            : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("group");
        }

        public CameraGrouplistViewItem AssociateListViewItem
        {
            // The linked list item is stored in TreeNode.Tag, so Tag must hold a
            // CameraGrouplistViewItem or null for this cast to succeed.
            get { return (CameraGrouplistViewItem)Tag; }
            set { Tag = value; }
        }
        public override bool Accepts(object obj)
        {
            // These are the same types that PasteItem handles.
            return obj is CopyOfCameraTreeNodeGroup || obj is Camera || obj is List<object> || obj is List<Camera>;
        }

        public override void SetColumnsToHide()
        {
            ColumnsToHide.Clear();
            // Only a pure folder, with children and no cameras of its own, hides the per-camera
            // columns.
            if (Nodes.Count > 0 && CameraCount == 0)
            {
                ColumnsToHide.Add("type");
                ColumnsToHide.Add("mac");
                ColumnsToHide.Add("ip");
                ColumnsToHide.Add("firmware");
                ColumnsToHide.Add("uptime");
                ColumnsToHide.Add("port");
                ColumnsToHide.Add("folder");
                ColumnsToHide.Add("group");
                ColumnsToHide.Add("problem");
            }
            else
            {
                ColumnsToHide.Add("problem");
                ColumnsToHide.Add("group");
            }
        }

        /// <summary>
        /// For each group path it builds cumulative prefixes: "A/B/C" gives "A", "A\B" and "A\B\C".
        /// If this node's FullPath is one of them, the camera goes to the child for the next
        /// prefix, or stays here at the last one. The match relies on FullPath using a backslash,
        /// the TreeView default separator. A camera with several paths can end up in several nodes.
        /// </summary>
        public override void PlaceCamera(Camera camera)
        {
            foreach (string path in camera.GroupPaths)
            {
                CaseInsensitiveList items = new CaseInsensitiveList();
                // Both slash kinds split the path and empty entries are dropped, so "A//B/" gives
                // the names A and B. A path with no names is passed over.
                string[] groupNames = path.Split(new char[2] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (groupNames.Length == 0)
                {
                    continue;
                }
                items.Add(groupNames[0]);
                for (int i = 1; i < groupNames.Length; ++i)
                {
                    string groupPath = items[i - 1] + "\\" + groupNames[i];
                    items.Add(groupPath);
                }

                if (items.Contains(FullPath))
                {
                    // The position of FullPath in items is also this node's depth along that path.
                    int index = items.IndexOf(FullPath);
                    if (index < items.Count - 1)
                    {
                        string nextPath = items[index + 1];

                        CopyOfCameraTreeNodeGroup n = null;
                        // Children are matched on FullPath ignoring case, so the prefixes above
                        // must be built the same way.
                        foreach (CopyOfCameraTreeNodeGroup cNode in Nodes)
                        {
                            if (string.Compare(cNode.FullPath, nextPath, true) == 0)
                            {
                                n = cNode;
                                break;
                            }
                        }

                        if (n == null)
                        {
                            // A prefix's index equals the index of its last segment, so the new
                            // child is labeled with that segment alone. Example: nextPath "A\B" at
                            // index 1 gives groupNames[1], "B".
                            n = new CopyOfCameraTreeNodeGroup(groupNames[items.IndexOf(nextPath)], (int)CameraTreeView.NodeIcon.IconFolderGroup);
                            Nodes.Add(n);
                        }

                        n.PlaceCamera(camera);
                    }
                    else // last level, handle cam here
                    {
                        // The MAC check stops both double insertion and double callback
                        // registration.
                        if (!cameras.ContainsKey(camera.MacAddr))
                        {
                            AddCamera(camera);
                            camera.AddNotifyMissingCallback(OnCamMissing);
                        }
                    }
                }
            }
        }

        public override void Reset()
        {
            // Unlike the family node's Reset, this one also empties this node's own camera
            // dictionary.
            Nodes.Clear();
            this.cameras.Clear();
        }

        /// <summary>
        /// Adds a uniquely keyed child and starts editing its label. The resource name is tried
        /// first, then the same name with (2), (3) and so on. Example: if children keyed "New
        /// Group" and "New Group(2)" exist, the new child gets "New Group(3)".
        /// </summary>
        public void CreateSubGroup()
        {
            string groupName = ObleNex.IQPhoenix.Properties.Resources.NewGroup;
            int count = 1;
            while (Nodes.ContainsKey(groupName))
            {
                ++count;
                groupName = ObleNex.IQPhoenix.Properties.Resources.NewGroup + "(" + count + ")";
            }

            CopyOfCameraTreeNodeGroup node = new CopyOfCameraTreeNodeGroup(groupName, (int)CameraTreeView.NodeIcon.IconFolderGroup);
            // Name stays null until AfterLabelEdit assigns it from the accepted label.
            node.Name = null;
            node.ContextMenuStrip = ContextMenuStrip;

            Nodes.Add(node);
            Expand();
            if (!node.IsEditing) node.BeginEdit();
        }

        public override DragDropEffects AllowedDragEffect
        {
            get { return DragDropEffects.Move; }
        }

        /// <summary>
        /// Copies this node's camera entries into the clone and registers the clone on each camera,
        /// so every camera lists both nodes. The context menu is shared by reference.
        /// </summary>
        public override object Clone()
        {
            CopyOfCameraTreeNodeGroup clonedNode = (CopyOfCameraTreeNodeGroup)base.Clone();
            foreach (KeyValuePair<string, Camera> pair in cameras)
            {
                clonedNode.cameras.Add(pair.Key, pair.Value);
                pair.Value.AddAssociatedNode(clonedNode);
            }

            clonedNode.ContextMenu = this.ContextMenu;
            return clonedNode;
        }

        /// <summary>
        /// Marks the camera as grouped, keys it by MAC and links it back to this node. A repeated
        /// MAC is ignored.
        /// </summary>
        public override void AddCamera(Camera camera)
        {
            if (!cameras.ContainsKey(camera.MacAddr))
            {
                camera.IsGrouped = true;
                cameras.Add(camera.MacAddr, camera);
                camera.AddAssociatedNode(this);
            }
        }

        public override void RemoveCamera(Camera camera)
        {
            if (cameras.ContainsKey(camera.MacAddr))
            {
                cameras.Remove(camera.MacAddr);
            }
            // The link is removed even when the camera was not held here.
            camera.RemoveAssociatedNode(this);
        }

        /// <summary>
        /// This method hides TreeNode.Remove rather than overriding it. Only calls made through a
        /// group-typed reference detach the cameras first.
        /// </summary>
        public void Remove()
        {
            DetachFromCameras(this);
            base.Remove();
        }

        /// <summary>
        /// Walks the whole subtree recursively and removes every node's link on every camera it
        /// holds. Each child must be a group node.
        /// </summary>
        private void DetachFromCameras(CopyOfCameraTreeNodeGroup groupNode)
        {
            foreach (KeyValuePair<string, Camera> pair in groupNode.cameras)
            {
                pair.Value.RemoveAssociatedNode(groupNode);
            }

            foreach (CopyOfCameraTreeNodeGroup n in groupNode.Nodes)
            {
                DetachFromCameras(n);
            }
        }

        /// <summary>
        /// Returns false only when the user declines to replace a same-named group. Every other
        /// path, including unsupported items, returns true.
        /// </summary>
        public bool PasteItem(object item)
        {
            if (item is CopyOfCameraTreeNodeGroup)
            {
                CopyOfCameraTreeNodeGroup node = (CopyOfCameraTreeNodeGroup)item;
                DialogResult ret = DialogResult.Yes;
                // The check uses the pasted node's Name as the key. On No, nothing is changed.
                if (Nodes.ContainsKey(node.Name))
                {
                    ret = MessageBox.Show("This group already contains a group named " + node.Name + ". Would you like to replace the existing group with this one?",
                        "Confirm Group Replace", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (ret == DialogResult.Yes)
                    {
                        Nodes.RemoveByKey(node.Name);
                    }
                    else
                    {
                        return false;
                    }
                }

                if (ret == DialogResult.Yes)
                {
                    // A node still attached to a tree is cloned so the original stays in place. A
                    // detached node is added as it is.
                    if (node.TreeView != null)
                    {
                        CopyOfCameraTreeNodeGroup cloned = (CopyOfCameraTreeNodeGroup)node.Clone();
                        Nodes.Add(cloned);
                    }
                    else
                    {
                        Nodes.Add(node);
                    }

                    return true;
                }
            }
            else if (item is Camera)
            {
                Camera camera = (Camera)item;
                if (!this.ContainsCamera(camera))
                {
                    AddCamera(camera);
                }
                return true;
            }
            else if (item is List<Camera>)
            {
                List<Camera> cameras = (List<Camera>)item;
                foreach (Camera camera in cameras)
                {
                    if (!this.ContainsCamera(camera))
                    {
                        AddCamera(camera);
                    }
                }
                return true;
            }
            else if (item is List<object>)
            {
                List<object> items = (List<object>)item;
                foreach (object obj in items)
                {
                    if (obj is CopyOfCameraTreeNodeGroup || obj is Camera)
                    {
                        // Nested results are ignored, so a replacement declined inside a list
                        // still ends in true.
                        PasteItem(obj);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Validates a group rename. Each rejection cancels the edit, shows a message and reopens
        /// editing.
        /// </summary>
        public void AfterLabelEdit(NodeLabelEditEventArgs e)
        {
            TreeNode node = e.Node;
            string newLabel = e.Label;
            // A null label, meaning the text was not changed, falls back to the current text.
            if (e.Label == null)
            {
                newLabel = node.Text;
            }

            if (newLabel.Length > 0)
            {
                // Name is cleared before the duplicate check so the node's own key doesn't match
                // itself when the label is unchanged.
                e.Node.Name = null;
                // Slashes are rejected because PlaceCamera splits group paths on both of them.
                if (newLabel.IndexOfAny(new char[] { '\\', '/', '\"', '|', ',' }) == -1)
                {
                    // Root-level groups are checked against the tree's top-level nodes instead of
                    // a parent's children.
                    if ((node.Parent != null && node.Parent.Nodes.ContainsKey(newLabel)) ||
                        (node.Parent == null && this.TreeView.Nodes.ContainsKey(newLabel)))
                    {
                        e.CancelEdit = true;
                        MessageBox.Show("A sub group with the name you specified already exists. Please enter a different name.", "Greate New Group", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                        e.Node.BeginEdit();
                        return;                        
                    }

                    // On success the label becomes the node's key, the node is selected, the
                    // manager is notified, the linked list item is renamed and the configuration
                    // is saved.
                    e.Node.EndEdit(false);
                    e.Node.Name = newLabel;
                    this.TreeView.SelectedNode = e.Node;
                    ((CameraTreeView)this.TreeView).iqmanager.OnAfterTreeNodeSelect((CameraTreeNode)e.Node);
                    if (this.AssociateListViewItem != null)
                    {
                        AssociateListViewItem.Text = newLabel;
                        
                    }
                    ((CameraTreeView)this.TreeView).iqmanager.SaveDefaultConfig();
                }
                else
                {
                    e.CancelEdit = true;
                    MessageBox.Show("Invalid group label.\nThe invalid characters are: \\ / \" | ,", "Greate New Group", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                    e.Node.BeginEdit();
                }
            }
            else
            {
                e.CancelEdit = true;
                MessageBox.Show("Invalid group label.\nThe label cannot be blank", "Greate New Group", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                e.Node.BeginEdit();
            }
        }
    }
}
