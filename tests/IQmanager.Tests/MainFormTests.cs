/*
 * Drives the main form's tree, list, thumbnail and menu controls as a user would. The tests place
 * discovered cameras, select folders, copy and paste into a new group, rename and delete it,
 * import a broken file, sort columns and drag a row. Each test that needs the form makes a fresh
 * one through LabFixture.MainForm and disposes it at the end. Modal boxes are answered by
 * LabFixture.Answering. Protected or private WinForms members are reached by reflection where no
 * public entry exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObleNex.IQPhoenix;
using ObleNex.IQPhoenix.Controls;
using Xunit;

namespace IQmanager.Tests
{
    [Collection("lab")]
    public class MainFormTests
    {
        /// <summary>
        /// The fixture is used only to reseed; this class keeps no reference to it.
        /// </summary>
        public MainFormTests(LabFixture lab)
        {
            lab.Reseed();
        }

        [Fact]
        public void MainFormShowsTheRootFolders()
        {
            using (var form = LabFixture.MainForm())
            {
                var roots = form.treeviewCameras.Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
                // The root folders must appear in exactly this order.
                Assert.Equal(new[] { "All Cameras", "Local", "Global", "New", "Missing", "Families", "Groups" }, roots);
                Assert.Equal("Name", form.listViewCamDetails.Columns[0].Text);
            }
        }

        [Fact]
        public void GroupTakesItsLabelAndThePastedCamerasThenIsDeleted()
        {
            using (var form = LabFixture.MainForm())
            {
                var tree = form.treeviewCameras;
                var list = form.listViewCamDetails;
                tree.PlaceCameras(new List<Camera> { LabFixture.Discover("10.78.0.21:80"), LabFixture.Discover("10.78.0.22:80") }, false, false);
                tree.SelectedNode = tree.treenodeAll;
                // OnAfterTreeNodeSelect is called directly so the list is filled with the cameras
                // of the selected folder.
                form.OnAfterTreeNodeSelect(tree.treenodeAll);
                foreach (ListViewItem row in list.Items)
                {
                    row.Selected = true;
                }
                // Copy takes the selected rows, which the paste into the new group uses further
                // down.
                list.OnCopyClick(null, EventArgs.Empty);
                var menu = (GroupContextMenu)tree.treenodeGroups.ContextMenuStrip;
                // The right click on Groups is raised before New Group is clicked.
                RightClick(tree, tree.treenodeGroups);
                menu.Items["toolStripMenuNewGroup"].PerformClick();
                // New Group adds the group as the first child of Groups and leaves its label in
                // edit, which gives the tree a single TextBox.
                var group = (CameraTreeNodeGroup)tree.treenodeGroups.Nodes[0];

                string refusal = null;
                // An empty label is refused: a modal box appears, its text is recorded and it is
                // closed, and the group stays in edit so a valid name can still be typed.
                tree.Controls.OfType<TextBox>().Single().Text = "";
                LabFixture.Answering(box => { refusal = box.Text; LabFixture.Click(box, "OK"); }, () => group.EndEdit(false));
                Assert.NotNull(refusal);
                Assert.True(group.IsEditing);
                tree.Controls.OfType<TextBox>().Single().Text = "Site";
                group.EndEdit(false);
                // The typed label becomes the group's Name, not only its Text.
                Assert.Equal("Site", group.Name);

                RightClick(tree, group);
                menu.Items["toolStripMenuPaste"].PerformClick();
                // After paste, the list shows the group's contents, the two copied cameras; names
                // are sorted before comparing.
                Assert.Equal(new[] { "Dock", "Gate" }, list.Items.Cast<ListViewItem>().Select(row => row.Text).OrderBy(name => name));

                RightClick(tree, group);
                // Delete asks for confirmation, and answering Yes removes the group from Groups.
                LabFixture.Answering(box => LabFixture.Click(box, "Yes"), () => menu.Items["toolStripMenuDelete"].PerformClick());
                Assert.Empty(tree.treenodeGroups.Nodes);
            }
        }

        private static void RightClick(TreeView tree, TreeNode node)
        {
            // OnNodeMouseClick is protected on TreeView, so reflection raises the node click with
            // the right button, one click, at point 0,0.
            typeof(TreeView).GetMethod("OnNodeMouseClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 0, 0) });
        }

        [Fact]
        public void ColumnSortComparesAddressesAndUptimesByValue()
        {
            var rows = new List<CameraListViewItem>();
            foreach (var cells in new[] { new[] { "10.0.0.10", "2 days and 00:00:01" }, new[] { "10.0.0.9", "23:59:59" } })
            {
                var row = new CameraListViewItem("cam") { AssociatedCamera = new ObleNex.IQPhoenix.Camera() };
                // After the text cam at subitem 0, the address becomes subitem 3 and the uptime
                // subitem 5.
                row.SubItems.AddRange(new[] { "", "", cells[0], "", cells[1] });
                rows.Add(row);
            }
            Assert.True(new ListViewItemComparer((int)CameraColumns.IP, true).Compare(rows[1], rows[0]) < 0);
            Assert.True(new ListViewItemComparer((int)CameraColumns.UP_TIME, true).Compare(rows[1], rows[0]) < 0);
            // A row compared with itself gives 0.
            Assert.Equal(0, new ListViewItemComparer((int)CameraColumns.UP_TIME, true).Compare(rows[0], rows[0]));
        }

        [Fact]
        public void ImportOfACorruptedFileKeepsTheCamerasShown()
        {
            using (var form = LabFixture.MainForm())
            {
                form.treeviewCameras.PlaceCameras(new List<Camera> { LabFixture.Discover("10.78.0.21:80") }, false, false);
                string file = Path.GetTempFileName();
                // The XML is cut off inside an element, so loading must fail.
                File.WriteAllText(file, "<IQmanager><Cameras><camera name=\"x\" macAddr=\"zz\"");
                string error = null;
                // The Import question is answered No and the open dialog is given the file. Any
                // other modal window is taken as the error box, and its title is kept.
                LabFixture.Answering(window =>
                {
                    if (window.Text == "Import")
                    {
                        LabFixture.Click(window, "No");
                    }
                    else if (window.Text == "Import Config File")
                    {
                        LabFixture.ChooseFile(window, file, "Open");
                    }
                    else
                    {
                        error = window.Text;
                        LabFixture.Click(window, "OK");
                    }
                }, () => LabFixture.Field<ToolStripMenuItem>(form, "importToolStripMenuItem").PerformClick());

                Assert.Equal("Load Configuration Error", error);
                // The camera placed before the import is still the only one under All Cameras.
                Assert.Equal("Gate", form.treeviewCameras.treenodeAll.Cameras.Single().Value.Info.name);
            }
        }

        [Fact]
        public void DeletingAFamilyRowLeavesItAndTheCameras()
        {
            using (var form = LabFixture.MainForm())
            {
                var tree = form.treeviewCameras;
                tree.PlaceCameras(new List<Camera> { LabFixture.Discover("10.78.0.21:80") }, false, false);
                tree.SelectedNode = tree.treenodeFamily;
                form.OnAfterTreeNodeSelect(tree.treenodeFamily);
                form.listViewCamDetails.Items[0].Selected = true;

                // Delete is confirmed with Yes while the Families folder is shown, yet the row and
                // the camera both stay.
                LabFixture.Answering(box => LabFixture.Click(box, "Yes"), () => form.listViewCamDetails.OnDeleteClick(null, EventArgs.Empty));

                Assert.Single(form.listViewCamDetails.Items);
                Assert.Equal(1, tree.treenodeAll.CameraCount);
            }
        }

        [Fact]
        public void CameraStillMissingIsPlacedAgainWithTheOthers()
        {
            using (var form = LabFixture.MainForm())
            {
                var tree = form.treeviewCameras;
                var gate = LabFixture.Discover("10.78.0.21:80");
                gate.IsMissing = true;
                tree.PlaceCameras(new List<Camera> { gate }, false, false);
                // Placing a camera again while it is still marked missing keeps one entry for it
                // under All Cameras and under Missing. The new camera adds one more to All
                // Cameras.
                tree.PlaceCameras(new List<Camera> { gate, LabFixture.Discover("10.78.0.22:80") }, false, false);
                Assert.Equal(2, tree.treenodeAll.CameraCount);
                Assert.Equal(1, tree.treenodeMissing.CameraCount);
            }
        }

        [Fact]
        public void GroupColumnKeepsTheGroupPathThroughARefresh()
        {
            using (var form = LabFixture.MainForm())
            {
                var tree = form.treeviewCameras;
                var gate = LabFixture.Discover("10.78.0.21:80");
                // A path of separators alone names no group and is passed over.
                gate.GroupPaths.Add(@"\");
                gate.GroupPaths.Add(@"Groups\Site");
                tree.PlaceCameras(new List<Camera> { gate }, false, false);
                tree.SelectedNode = tree.treenodeAll;
                form.OnAfterTreeNodeSelect(tree.treenodeAll);

                // Refreshing the row rewrites the group column from the camera's paths, and the
                // one real path must survive.
                form.listViewCamDetails.RefreshCameraProperties(gate);

                Assert.Equal(@"Groups\Site", form.listViewCamDetails.Items[gate.MacAddr].SubItems[8].Text);   // the group column
            }
        }

        [Fact]
        public void GroupRowDroppedOnItselfStaysInTheTree()
        {
            using (var form = LabFixture.MainForm())
            {
                var tree = form.treeviewCameras;
                var list = form.listViewCamDetails;
                // Each group gets a Name, and the list row for Site is then looked up by the key
                // Site.
                var site = new CameraTreeNodeGroup("Site", 1) { Name = "Site" };
                tree.treenodeGroups.Nodes.Add(site);
                tree.treenodeGroups.Nodes.Add(new CameraTreeNodeGroup("Roof", 1) { Name = "Roof" });
                tree.SelectedNode = tree.treenodeGroups;
                form.OnAfterTreeNodeSelect(tree.treenodeGroups);
                // DoEvents lets the list lay out its rows so that the row's Bounds are known.
                Application.DoEvents();
                var row = list.Items["Site"].Bounds;
                // The drop point is the middle of Site's own row, in screen coordinates as
                // DragEventArgs expects.
                var at = list.PointToScreen(new System.Drawing.Point(row.X + 5, row.Y + row.Height / 2));
                var drop = new DragEventArgs(new DataObject(new List<object> { site }), 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.Move);

                LabFixture.Field<DragDropHandler>(form, "dragDropHandler").CameraListView_DragDrop(list, drop);

                // Dropping a group on its own row must leave it under Groups with no children.
                Assert.Same(tree.treenodeGroups, site.Parent);
                Assert.Empty(site.Nodes);
            }
        }

        [Fact]
        public void RadioItemsKeepOneChecked()
        {
            var menu = new ToolStripMenuItem();
            var five = new ToolStripRadioButtonMenuItem { CheckOnClick = true, Checked = true };
            var ten = new ToolStripRadioButtonMenuItem { CheckOnClick = true };
            // Both items sit in one drop-down, so clicking ten unchecks five. Clicking the checked
            // item again leaves it checked, despite CheckOnClick.
            menu.DropDownItems.AddRange(new ToolStripItem[] { five, ten });
            ten.PerformClick();
            Assert.True(ten.Checked);
            Assert.False(five.Checked);
            ten.PerformClick();
            Assert.True(ten.Checked);
        }
    }
}
