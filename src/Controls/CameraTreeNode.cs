/*
 * Sorts cameras into a tree of nodes. Each node keeps its own camera map keyed by MAC address,
 * ignoring case, and each subclass decides in PlaceCamera whether a camera belongs there. A node
 * takes a camera through AddCamera, which also records the node in the camera's list of associated
 * nodes, and most nodes then subscribe to the camera's missing notification. Family and group
 * nodes recurse, creating child nodes as needed, so a camera ends at the deepest node that its
 * product family or group path names. Each node also carries a list of column names to hide,
 * filled by its constructor or by SetColumnsToHide, and group nodes add paste, rename, clone and
 * removal while keeping camera associations in step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using ObleNex.IQPhoenix.Utils;

namespace ObleNex.IQPhoenix.Controls
{
    /// <summary>
    /// Base node that holds the cameras placed under it and supplies defaults that subclasses
    /// override: PlaceCamera takes any camera not already held, dragging gives Copy, and Accepts
    /// rejects every pasted object.
    /// </summary>
    public class CameraTreeNode : TreeNode
    {
        /// <summary>
        /// Keyed by Camera.MacAddr with ordinal case-insensitive comparison, so MACs that differ
        /// only in letter case count as one camera; subclasses read and change it directly,
        /// bypassing AddCamera.
        /// </summary>
        protected Dictionary<string, Camera> cameras;
        private readonly CaseInsensitiveList columnsToHide;

        /// <summary>
        /// Both constructors start with an empty camera map and column list; subclass constructors
        /// then add their column names.
        /// </summary>
        public CameraTreeNode(string text, int imageIndex, int selectedImageIndex)
            : base(text, imageIndex, selectedImageIndex)
        {
            cameras = new Dictionary<string, Camera>(StringComparer.OrdinalIgnoreCase);
            columnsToHide = new CaseInsensitiveList();
        }

        public CameraTreeNode(string text, int imageIndex)
            :base(text, imageIndex, imageIndex)
        {
            cameras = new Dictionary<string, Camera>(StringComparer.OrdinalIgnoreCase);
            columnsToHide = new CaseInsensitiveList();
        }

        /// <summary>
        /// Does nothing here; family and group nodes override it to rebuild ColumnsToHide from
        /// whether they currently have child nodes.
        /// </summary>
        public virtual void SetColumnsToHide()
        {

        }

        /// <summary>
        /// Exposes the map only as an enumerable sequence of MAC and camera pairs.
        /// </summary>
        public IEnumerable<KeyValuePair<string, Camera>> Cameras
        {
            get { return cameras; }
        }
        public int CameraCount
        {
            get { return cameras.Count; }
        }

        public CaseInsensitiveList ColumnsToHide
        {
            get { return columnsToHide; }
        }

        /// <summary>
        /// Matches by MAC alone, so a different Camera object with the same MAC, in any letter
        /// case, counts as contained.
        /// </summary>
        public bool ContainsCamera(Camera cam)
        {
            return cameras.ContainsKey(cam.MacAddr);
        }

        /// <summary>
        /// Returns null rather than throwing when the MAC is not held.
        /// </summary>
        public Camera GetCamera(string cameraMac)
        {
            if (cameras.ContainsKey(cameraMac))
            {
                return cameras[cameraMac];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for a MAC already present, which is why each
        /// PlaceCamera checks ContainsKey first; registering the node with the camera lets
        /// RemoveCamera later find every node holding it.
        /// </summary>
        public virtual void AddCamera(Camera camera)
        {
            cameras.Add(camera.MacAddr, camera);
            camera.AddAssociatedNode(this);
        }

        /// <summary>
        /// Acts only for cameras that do not belong to a group: it removes the camera from every
        /// associated node, not just this one, then clears the camera's association list; for a
        /// grouped camera nothing changes, even in this node.
        /// </summary>
        public virtual void RemoveCamera(Camera camera)
        {
            if (!camera.BelongToGroup)
            {
                foreach (CameraTreeNode node in camera.AssociatedNodes)
                {
                    if (node.cameras.ContainsKey(camera.MacAddr))
                    {
                        node.cameras.Remove(camera.MacAddr);
                    }
                }
                camera.ClearAssociatedNodes();
            }
        }

        /// <summary>
        /// Effect for drags from this node: Copy by default, while new and group nodes return Move
        /// and the error node None.
        /// </summary>
        public virtual DragDropEffects AllowedDragEffect
        {
            get
            {
                return DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Adds the camera once and subscribes OnCamMissing; a camera already held by MAC is
        /// ignored, so placing it again does not register the callback twice.
        /// </summary>
        public virtual void PlaceCamera(Camera camera)
        {
            if (!cameras.ContainsKey(camera.MacAddr))
            {
                AddCamera(camera);
                camera.AddNotifyMissingCallback(this.OnCamMissing);
            }
        }

        public virtual void OnCamMissing(Camera cam)
        {
            Program.logger.Info(cam.MacAddr + " reported missing.");
        }

        /// <summary>
        /// Paste and drop check; only group nodes override it to accept anything.
        /// </summary>
        public virtual bool Accepts(object obj)
        {
            return false;
        }

        /// <summary>
        /// Hides TreeNode.FullPath so that a path is available even while the node is detached from
        /// a TreeView. When attached, the base property and the view's separator are used. When
        /// detached, it walks up through Parent and joins the texts with a backslash: a node C
        /// under B under root A gives pathNodes [C, B, A], emitted in reverse as A\B\C. Calls made
        /// through a plain TreeNode reference still reach the base property.
        /// </summary>
        public new string FullPath
        {
            get
            {
                if (TreeView != null)
                {
                    return base.FullPath;
                }
                else
                {
                    List<string> pathNodes = new List<string>();
                    pathNodes.Add(Text);
                    TreeNode tn;
                    for (tn = this; tn.Parent != null; tn = tn.Parent)
                    {
                        pathNodes.Add(tn.Parent.Text);
                    }

                    StringBuilder fullPath = new StringBuilder();
                    for (int i = pathNodes.Count - 1; i >= 1; i--)
                    {
                        fullPath.Append(pathNodes[i] + "\\");
                    }
                    fullPath.Append(pathNodes[0]);

                    return fullPath.ToString();
                }
            }
        }
        /// <summary>
        /// Empties the camera map only; camera association lists and callbacks are left as they
        /// are.
        /// </summary>
        public virtual void Reset()
        {
            cameras.Clear();
        }

    }
    
    /// <summary>
    /// Takes only cameras whose IsLocal is true; otherwise places cameras like the base node.
    /// </summary>
    public class CameraTreeNodeLocal : CameraTreeNode
    {
        public CameraTreeNodeLocal(string text, int imageIndex)
            : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("folder");
        }

        public override void PlaceCamera(Camera cam)
        {
            if (cam.IsLocal && !cameras.ContainsKey(cam.MacAddr))
            {
                AddCamera(cam);
                cam.AddNotifyMissingCallback(this.OnCamMissing);
            }
        }

    }
    
    /// <summary>
    /// Takes only non-local cameras and carries an IP range set through StartIpOrder and
    /// EndIpOrder.
    /// </summary>
    public class CameraTreeNodeGlobal : CameraTreeNode
    {
        private string startIp;
        private string endIp;
        
        public CameraTreeNodeGlobal(string text, int imageIndex)
            : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("folder");
        }

        internal Dictionary<string,Camera> KnowCamerasInSearchRange
        {
            get 
            {
                Dictionary<string, Camera> result = new Dictionary<string, Camera>(StringComparer.OrdinalIgnoreCase);
                uint startIpInInt = global::Utils.Util.IPStrToHostOrderUInt(startIp);
                uint endIpInInt = global::Utils.Util.IPStrToHostOrderUInt(endIp);
                uint ipInInt;
                foreach (KeyValuePair<string, Camera> entry in cameras)
                {
                    ipInInt = global::Utils.Util.IPStrToHostOrderUInt(entry.Value.IpAddressStr);
                    if (ipInInt >= startIpInInt && ipInInt <= endIpInInt)
                    {
                        result.Add(entry.Key, entry.Value);
                    }
                }
                return result;
            }
        }

        public override void PlaceCamera(Camera cam)
        {

            if (!cam.IsLocal && !cameras.ContainsKey(cam.MacAddr))
            {
                AddCamera(cam);
                cam.AddNotifyMissingCallback(this.OnCamMissing);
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
    /// Holds cameras until they report being configured; dragging from it moves rather than copies.
    /// </summary>
    public class CameraTreeNodeNew : CameraTreeNode
    {
        public CameraTreeNodeNew(string text, int imageIndex)
            : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("group");
        }

        override public DragDropEffects AllowedDragEffect
        {
            get
            {
                return DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Subscribes to the configured notification instead of the missing one, so the camera
        /// leaves this node once it is configured.
        /// </summary>
        public override void PlaceCamera(Camera cam)
        {
            if (!cameras.ContainsKey(cam.MacAddr))
            {
                AddCamera(cam);
                cam.AddNotifyConfiguredCallback(this.OnCameraConfigured);
            }
        }

        /// <summary>
        /// Removes the camera from this node's map only, then, if this node is selected, asks the
        /// manager to re-run its selection handling so the shown cameras are refreshed.
        /// </summary>
        void OnCameraConfigured(Camera cam)
        {
            Program.logger.Info(cam + " is configured.");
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
        /// Overridden to do nothing, so a missing camera is neither logged nor moved by this node.
        /// </summary>
        override public void OnCamMissing(Camera cam)
        {
        }

    }
    
    public class CameraTreeNodeMissing : CameraTreeNode
    {
        public CameraTreeNodeMissing(string text, int imageIndex)
            : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
        }


        /// <summary>
        /// Keeps membership in step with IsMissing in both directions: a missing camera is added
        /// once, and a camera no longer missing is taken out of the map.
        /// </summary>
        public override void PlaceCamera(Camera cam)
        {
            if (cam.IsMissing)
            {
                if (!cameras.ContainsKey(cam.MacAddr))
                {
                    AddCamera(cam);
                }
            }
            else
            {
                if (cameras.ContainsKey(cam.MacAddr))
                {
                    cameras.Remove(cam.MacAddr);
                }
            }
        }

        /// <summary>
        /// Adds the reported camera unless it is already held by MAC.
        /// </summary>
        public override void OnCamMissing(Camera cam)
        {
            if (!this.cameras.ContainsKey(cam.MacAddr))
            {
                
                AddCamera(cam);
            }
        }

    }
    
    /// <summary>
    /// Node for one level of a product family hierarchy; its Name is matched against the family
    /// lists in ProductModels.Products.
    /// </summary>
    public class CameraTreeNodeFamily : CameraTreeNode
    {
        /// <summary>
        /// The tag becomes the node Name, used as the collection key and in family matching; the
        /// Text is the resource string with that name, or the tag itself when the string is missing
        /// or empty.
        /// </summary>
        public CameraTreeNodeFamily(string tag, int imageIndex)
            : base("", imageIndex)
        {

            this.Name = tag;
            string nodeText = Properties.Resources.ResourceManager.GetString(tag);
            if (!string.IsNullOrEmpty(nodeText))
            {
                this.Text = nodeText;
            }
            else
            {
                this.Text = tag;
            }
            ColumnsToHide.Add("problem");
        }

        /// <summary>
        /// Same as the constructor above but with a separate selected image; PlaceCamera uses this
        /// form when it creates child levels.
        /// </summary>
        public CameraTreeNodeFamily(string tag, int imageIndex, int selectedImageIndex) : base(null, imageIndex, selectedImageIndex)
        {

            this.Name = tag;
            string nodeText = Properties.Resources.ResourceManager.GetString(tag);
            if (!string.IsNullOrEmpty(nodeText))
            {
                this.Text = nodeText;
            }
            else
            {
                this.Text = tag;
            }
            ColumnsToHide.Add("problem");
        }
        /// <summary>
        /// A family node with children hides every per-camera column listed, while a leaf hides
        /// only the problem column.
        /// </summary>
        public override void SetColumnsToHide()
        {
            ColumnsToHide.Clear();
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
        /// Routes a camera down the family hierarchy. ProductModels.Products maps a product to an
        /// ordered list of family names. If this node's Name is in that list and is not the last
        /// entry, the camera goes to the child named by the next entry, which is created when
        /// absent; otherwise the camera is stored here. For example, the list [X, Y, Z] at node X
        /// passes to child Y, then to Z, where it is stored. A node whose Name is not in the list
        /// does nothing.
        /// </summary>
        public override void PlaceCamera(Camera cam)
        {
            // Cameras with no product or an unlisted product are handled only by a root node
            // (Parent null), which files them under an Unknown child; non-root nodes just return.
            if(string.IsNullOrEmpty(cam.Info.product) || !ProductModels.Products.ContainsKey(cam.Info.product))
            {
                if (this.Parent == null)
                {
                    CameraTreeNodeFamily ctnf = null;
                    if (!Nodes.ContainsKey("Unknown"))
                    {
                        ctnf = new CameraTreeNodeFamily("Unknown", (int)CameraTreeView.NodeIcon.Icon_FolderDynamic);
                        ctnf.Name = "Unknown";
                        Nodes.Add(ctnf);
                    }
                    else
                    {
                        ctnf = (CameraTreeNodeFamily)Nodes["Unknown"];
                    }
                    if (ctnf != null)
                    {
                        // Moves Unknown to the end whenever it is not already the last child, so
                        // it stays below the model folders.
                        int index = Nodes.IndexOf(ctnf);
                        if (index < Nodes.Count - 1)
                        {
                            ctnf.Remove();
                            Nodes.Add(ctnf);
                        }
                        if (!ctnf.cameras.ContainsKey(cam.MacAddr))
                        {
                            ctnf.AddCamera(cam);
                            cam.AddNotifyMissingCallback(ctnf.OnCamMissing);
                        }
                    }
                }
                return;
            }


            List<string> family = ProductModels.Products[cam.Info.product];
            if (family.Contains(this.Name))
            {
                int index = family.IndexOf(this.Name);
                if (index < family.Count - 1)
                {
                    string nextModel = family[index + 1];
                    CameraTreeNodeFamily nextNode = null;
                    // The foreach cast expects every child to be a family node; names are compared
                    // ignoring case.
                    foreach (CameraTreeNodeFamily childNode in Nodes)
                    {
                        if (String.Compare(childNode.Name, nextModel, true) == 0)
                        {
                            nextNode = childNode;
                            break;
                        }
                    }

                    CameraTreeNodeFamily newNode;
                    if (nextNode == null)
                    {
                        newNode = new CameraTreeNodeFamily(nextModel, (int)CameraTreeView.NodeIcon.Icon_FolderDynamic, (int)CameraTreeView.NodeIcon.Icon_FolderDynamic);
                        newNode.Name = nextModel;
                        // Finds the first child whose Text sorts after the new node's, ignoring
                        // case, and inserts before it, or appends when none does; for example,
                        // children [Alpha, Gamma] and a new Beta give index 1.
                        int i = -1;
                        foreach (TreeNode node in Nodes)
                        {//alphabetical order
                            if (String.Compare(node.Text, newNode.Text, true) > 0)
                            {
                                i = Nodes.IndexOf(node);
                                break;
                            }
                        }
                        if (i == -1)
                        {
                            i = Nodes.Count;
                        }

                        Nodes.Insert(i, newNode);
                    }
                    else
                    {
                        newNode = nextNode;
                    }

                    // Recurses, so the next level repeats the same test with its own Name.
                    newNode.PlaceCamera(cam);
                }
                else
                {
                    if (!cameras.ContainsKey(cam.MacAddr))
                    {
                        AddCamera(cam);
                        cam.AddNotifyMissingCallback(this.OnCamMissing);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the child nodes only; this node's own camera map is left as it is.
        /// </summary>
        public override void Reset()
        {
            Nodes.Clear();
        }
    }
    
    /// <summary>
    /// User-defined group folder. Cameras arrive from their GroupPaths, by paste or by drag, and
    /// each add marks the camera as grouped.
    /// </summary>
    public class CameraTreeNodeGroup : CameraTreeNode
    {
        /// <summary>
        /// The parameterless constructor lets TreeNode.Clone create an instance of this type.
        /// </summary>
        public CameraTreeNodeGroup()
            : base("", 1)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("group");


        }
        public CameraTreeNodeGroup(string text, int imageIndex)
            : base(text, imageIndex)
        {
            ColumnsToHide.Add("problem");
            ColumnsToHide.Add("group");

        }
        
        /// <summary>
        /// Kept in the node's Tag; the getter casts whatever Tag holds.
        /// </summary>
        public CameraGrouplistViewItem AssociateListViewItem
        {
            get { return (CameraGrouplistViewItem)Tag; }
            set { Tag = value; }
        }

        /// <summary>
        /// Accepts groups, single cameras and lists of either kind, the same four types that
        /// PasteItem handles.
        /// </summary>
        public override bool Accepts(object obj)
        {
            bool result = obj is CameraTreeNodeGroup || obj is Camera ||
                obj is List<object> || obj is List<Camera>;
            return result;
        }

        /// <summary>
        /// A group that has subgroups but no cameras of its own hides all per-camera columns;
        /// otherwise only the problem and group columns are hidden.
        /// </summary>
        public override void SetColumnsToHide()
        {
            ColumnsToHide.Clear();
            if (Nodes.Count > 0 && this.CameraCount == 0)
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
        /// For each of the camera's group paths, builds the cumulative prefixes: A/B/C gives [A,
        /// A\B, A\B\C], joined with a backslash to match FullPath. If this node's FullPath equals
        /// one prefix, ignoring case, the camera moves one level down to the child whose FullPath
        /// is the next prefix, created when absent; at the last prefix it is stored here. A path
        /// that does not pass through this node leaves it unchanged, and a camera with several
        /// paths can end up in several groups.
        /// </summary>
        public override void PlaceCamera(Camera camera)
        {
            foreach (string groupPath in camera.GroupPaths)
            {
                CaseInsensitiveList tree = new CaseInsensitiveList();
                // Both slash kinds separate names, and empty segments are dropped, so "A//B" and
                // "A\B" name the same group. A path with no names is passed over.
                string[] ss = groupPath.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (ss.Length == 0)
                {
                    continue;
                }
                tree.Add(ss[0]);
                for (int i = 1; i < ss.Length; i++)
                {
                    string node = tree[i - 1] + "\\" + ss[i];
                    tree.Add(node);
                }

                if (tree.Contains(this.FullPath))
                {
                    int index = tree.IndexOf(this.FullPath);
                    if (index < tree.Count - 1)
                    {
                        string nextNode = tree[index + 1];
                        CameraTreeNodeGroup nextCameraGroup = null;
                        foreach (CameraTreeNodeGroup childNode in Nodes)
                        {
                            if (String.Compare(childNode.FullPath, nextNode, true) == 0)
                            {
                                nextCameraGroup = childNode;
                                break;
                            }
                        }
                        if (nextCameraGroup == null)
                        {
                            // tree.IndexOf(nextNode) is index + 1, so the new child's text is the
                            // segment at that depth, for example B for the prefix A\B.
                            nextCameraGroup = new CameraTreeNodeGroup(ss[tree.IndexOf(nextNode)], (int)CameraTreeView.NodeIcon.IconFolderGroup);
                            Nodes.Add(nextCameraGroup);
                        }
                        nextCameraGroup.PlaceCamera(camera);
                    }
                    else
                    {
                        if (!cameras.ContainsKey(camera.MacAddr))
                        {
                            AddCamera(camera);
                            camera.AddNotifyMissingCallback(this.OnCamMissing);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the base version, this also drops all subgroups.
        /// </summary>
        public override void Reset()
        {
            Nodes.Clear();
            cameras.Clear();
        }

        /// <summary>
        /// Adds a child named from the NewGroup resource, trying the plain name, then (2), (3) and
        /// so on until no child has that key, then starts label editing. For example, with children
        /// keyed NewGroup and NewGroup(2), the new child gets NewGroup(3).
        /// </summary>
        public void CreateSubGroup()
        {
            string baseNodeName = Properties.Resources.NewGroup;
            int index = 1;

            while (Nodes.ContainsKey(baseNodeName))
            {
                index++;
                //creat New Group(12) node
                baseNodeName = Properties.Resources.NewGroup + "(" + index + ")";
            }

            CameraTreeNodeGroup newGroup = new CameraTreeNodeGroup(baseNodeName, (int)CameraTreeView.NodeIcon.IconFolderGroup);
            //key should be null, because the key may contains chars invalid
            newGroup.Name = null;
            // Shares the parent's menu, so the same group actions work on the new child.
            newGroup.ContextMenuStrip = this.ContextMenuStrip;
            Nodes.Add(newGroup);
            Expand();
            if (!newGroup.IsEditing)
            {
                newGroup.BeginEdit();
            }
        }

        public override DragDropEffects AllowedDragEffect
        {
            get
            {
                return DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Clones through TreeNode.Clone, then copies this node's camera map into the clone and
        /// registers the clone with each camera, so the copy takes part in camera associations like
        /// a node filled by AddCamera.
        /// </summary>
        public override object Clone()
        {
            CameraTreeNodeGroup cameraNodeGroupClone = (CameraTreeNodeGroup)base.Clone();
            foreach (KeyValuePair<string, Camera> entry in cameras)
            {
                cameraNodeGroupClone.cameras.Add(entry.Key, entry.Value);
                entry.Value.AddAssociatedNode(cameraNodeGroupClone);
            }
            cameraNodeGroupClone.ContextMenu = ContextMenu;
            return cameraNodeGroupClone;
        }

        /// <summary>
        /// Does nothing for a MAC already held, unlike the base version, so paste and drop can call
        /// it for cameras already present.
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

        /// <summary>
        /// Affects only this node, whether or not the camera is grouped; the association is dropped
        /// even when the camera was not in the map.
        /// </summary>
        public override void RemoveCamera(Camera camera)
        {
            if (cameras.ContainsKey(camera.MacAddr))
            {
                cameras.Remove(camera.MacAddr);
            }
            camera.RemoveAssociatedNode(this);
        }

        /// <summary>
        /// Hides TreeNode.Remove, so the detach step runs only when called through a
        /// CameraTreeNodeGroup reference; it unregisters this node and every subgroup from their
        /// cameras before the node leaves the tree.
        /// </summary>
        public new void Remove()
        {
            DetachFromCameras(this);
            base.Remove();
        }

        /// <summary>
        /// Recurses depth-first; the foreach cast expects every child to be a group node.
        /// </summary>
        private void DetachFromCameras(CameraTreeNodeGroup groupNode)
        {
            foreach (KeyValuePair<string, Camera> camEntry in groupNode.cameras)
            {
                camEntry.Value.RemoveAssociatedNode(groupNode);
            }

            foreach (CameraTreeNodeGroup childNode in groupNode.Nodes)
            {
                
                DetachFromCameras(childNode);
            }

        }

        /// <summary>
        /// Returns false when a group is pasted into itself or one of its subgroups, or when the
        /// user declines to replace a same-named group; every other path returns true.
        /// </summary>
        public bool PasteItem(object item)
        {
            // For a group, the loop below walks from this node up to the root, because pasting gn
            // under itself or under a descendant would put it inside its own subtree.
            if (item is CameraTreeNodeGroup)
            {
                CameraTreeNodeGroup gn = (CameraTreeNodeGroup)item;
                //Clone the node beecause this node may has been pasted before. 
                //and it contains wrong Camera Tree Node information about last "Selected" node

                // A group is not pasted into itself or into one of its own subgroups.
                for (TreeNode node = this; node != null; node = node.Parent)
                {
                    if (object.ReferenceEquals(node, gn))
                    {
                        return false;
                    }
                }

                DialogResult result = DialogResult.Yes;
                // Duplicate names are checked by key, ignoring case; on Yes the existing group is
                // removed through the group Remove, which also detaches its cameras, before the
                // new one is added.
                if (this.Nodes.ContainsKey(gn.Name))
                {
                    result = MessageBox.Show("This group already contains a group named " + gn.Name + ". Would you like to replace the existing group with this one?", "Confirm Group Replace", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        CameraTreeNodeGroup existNode = (CameraTreeNodeGroup)Nodes[gn.Name];
                        existNode.Remove();
                    }
                    else
                    {
                        return false;
                    }
                }

                if (result == DialogResult.Yes)
                {
                    // A group still attached to a tree is copied rather than moved, so the source
                    // stays in place; a detached group, such as the clipboard's clone, is added
                    // as-is, and pasting the same content a second time therefore adds a fresh
                    // copy.
                    if (gn.TreeView != null)
                    {   
                            CameraTreeNodeGroup clone = (CameraTreeNodeGroup)gn.Clone();
                             Nodes.Add(clone);
                    }
                    else
                    {
                        Nodes.Add(gn);
                    }
                    return true;
                }


            }
            else if (item is Camera)
            {
                // Cameras are added directly, without any group path; AddCamera marks them as
                // grouped.
                Camera cam = (Camera)item;
                if (!ContainsCamera(cam))
                {
                    AddCamera(cam);
                }
                return true;
            }
            else if (item is List<Camera>)
            {
                List<Camera> ctnList = (List<Camera>)item;
                foreach (Camera cam in ctnList)
                {
                    if (!ContainsCamera(cam))
                    {
                        AddCamera(cam);
                    }
                }
                return true;
            }
            else if (item is System.Collections.Generic.List<object>)
            {
                // Mixed lists recurse item by item; other item types are skipped and the
                // individual results are ignored, so this branch falls through to return true.
                List<object> ctnList = (List<object>)item;
                foreach (object obj in ctnList)
                {
                    if (obj is CameraTreeNodeGroup || obj is Camera)
                    {
                        this.PasteItem(obj);
                    }
                }
            }

            return true;



        }
        /// <summary>
        /// Checks a rename. The label must not be empty, must not contain \ / " | or a comma (the
        /// first two are the separators that PlaceCamera splits group paths on), and must be unique
        /// among siblings or among root nodes. A rejected label cancels the edit and reopens
        /// editing; an accepted one becomes the node Name, the selection is refreshed, the linked
        /// list item is relabelled and the configuration is saved.
        /// </summary>
        public void AfterLabelEdit(NodeLabelEditEventArgs e)
        {
            TreeNode thisNode = e.Node;
            string label = e.Label;
            // Label is null when the user cancels the edit, so the current text is checked
            // instead.
            if (e.Label == null)
            {
                label = thisNode.Text;
            }
            if (label.Length > 0)
            {
                
                //make sure the current label is not invalid
                e.Node.Name = null;
                if (label.IndexOfAny(new char[] { '\\', '/', '"', '|', ',' }) == -1)
                {
                    // Since the node's Name was cleared above, the key lookup cannot match this
                    // node itself, so keeping the old name is allowed; keys compare ignoring case.
                    if ((thisNode.Parent != null && thisNode.Parent.Nodes.ContainsKey(label)) ||
                        (thisNode.Parent == null && this.TreeView.Nodes.ContainsKey(label)))
                    {
                        e.CancelEdit = true;
                        MessageBox.Show("A sub group with the name you specified already exists. Please enter a different name.", "Greate New Group", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Node.BeginEdit();
                    }
                    else
                    {
                        e.Node.EndEdit(false);
                        e.Node.Name = label;
                        //reset the selection to the current node because the selection may be shifted
                        this.TreeView.SelectedNode = e.Node;

                        //reselect the current node to make sure the states of cameras in all list are right
                        CameraTreeNode ctg = (CameraTreeNode)e.Node;

                        ((CameraTreeView)this.TreeView).iqmanager.OnAfterTreeNodeSelect(ctg);
                        //set the associated CameraGrouplistViewItem label
                        if (AssociateListViewItem != null)
                        {
                            AssociateListViewItem.Text = label;
                        }
                        ((CameraTreeView)this.TreeView).iqmanager.SaveDefaultConfig();
                    }

                }
                else
                {
                    e.CancelEdit = true;
                    MessageBox.Show("Invalid group label.\nThe invalid characters are: \\ / \" | ,", "Greate New Group", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Node.BeginEdit();
                }
            }
            else
            {
                e.CancelEdit = true;
                MessageBox.Show("Invalid group label.\nThe label cannot be blank", "Greate New Group", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Node.BeginEdit();
            }
        }      
    }
    
    /// <summary>
    /// Stays out of the tree until it first receives a camera; nothing can be dragged from it.
    /// </summary>
    class CameraTreeNodeError : CameraTreeNode
    {
        private CameraTreeView parentTreeview;
        public CameraTreeNodeError(string text, int imageIndex, CameraTreeView parentTreeview)
            : base(text, imageIndex)
        {
            this.parentTreeview = parentTreeview;
            this.Name = "Error";
        }

        /// <summary>
        /// After adding, asks the owning view to show this node when it is not yet in a tree; later
        /// additions skip the call.
        /// </summary>
        public override void AddCamera(Camera camera)
        {
            base.AddCamera(camera);
            if (TreeView == null)
            {
                parentTreeview.ShowErrorNode();
            }
        }

        override public System.Windows.Forms.DragDropEffects AllowedDragEffect
        {
            get
            {
                return DragDropEffects.None;
            }
        }
    }
}
