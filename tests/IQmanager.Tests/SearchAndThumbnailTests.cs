/*
 * Covers the global range search dialog, the main form's Find filter and the thumbnail view,
 * against lab cameras reseeded before each test. Search results arrive through a callback after
 * the search finishes, so tests pump messages until the callback has stored its list. Thumbnail
 * images also load while messages are pumped. The thumbnail tests check one tile per camera and
 * the selection after a click, a search or a delete. They also check that stopping or deleting
 * disposes the tiles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObleNex.IQPhoenix;
using ObleNex.IQPhoenix.Controls;
using ObleNex.IQPhoenix.Dialogs;
using Xunit;

namespace IQmanager.Tests
{
    [Collection("lab")]
    public class SearchAndThumbnailTests
    {
        public SearchAndThumbnailTests(LabFixture lab)
        {
            lab.Reseed();
        }

        [Fact]
        public void GlobalSearchHandsTheCamerasOfTheRangeToTheCallback()
        {
            using (var form = LabFixture.MainForm())
            {
                List<Camera> found = null;
                // The callback only stores the list, which stays null until the search has
                // finished.
                var dialog = new DialogSearchGlobal(cameras => found = cameras, form);
                // StartSearch returns an error text for bad input and null once the search has
                // started.
                Assert.Equal("The start address is not a valid IP address.", dialog.StartSearch("10.78.0.300", "10.78.0.30", "80", "system"));
                Assert.Equal("The end address is before the start address.", dialog.StartSearch("10.78.0.30", "10.78.0.20", "80", "system"));

                // Four addresses are scanned on port 80, and only those with cameras, Dock and
                // Gate, come back.
                Assert.Null(dialog.StartSearch("10.78.0.20", "10.78.0.23", "80", "system"));

                Assert.True(LabFixture.Pump(() => found != null));
                Assert.Equal(new[] { "Dock", "Gate" }, found.Select(c => c.Info.name).OrderBy(n => n));
            }
        }

        [Fact]
        public void GlobalSearchFindsAKnownCameraOnItsOwnPort()
        {
            using (var form = LabFixture.MainForm())
            {
                var warehouse = LabFixture.Discover("10.77.0.13:8080");
                warehouse.IsLocal = false;
                // The camera is marked global and placed in the tree before searching.
                form.treeviewCameras.PlaceCameras(new List<Camera> { warehouse }, false, false);
                List<Camera> found = null;
                var dialog = new DialogSearchGlobal(cameras => found = cameras, form);

                // Searched on port 80, the known camera still comes back with its own port, 8080.
                Assert.Null(dialog.StartSearch("10.77.0.13", "10.77.0.13", "80", "system"));

                Assert.True(LabFixture.Pump(() => found != null));
                Assert.Equal(8080, found.Single().Info.httpPort);
            }
        }

        [Fact]
        public void FindLeavesOnlyTheMatchingCamerasInTheList()
        {
            using (var form = LabFixture.MainForm())
            {
                // Lobby and Parking, one after the other, do not match.
                form.treeviewCameras.PlaceCameras(new List<Camera> { LabFixture.Discover("10.77.0.11:80"),
                    LabFixture.Discover("10.77.0.12:80", "secret"), LabFixture.Discover("10.78.0.21:80") }, false, false);
                // Of the three placed cameras, only Gate matches IQ81.
                LabFixture.Field<ToolStripTextBox>(form, "toolStripFindText").Text = "IQ81";

                LabFixture.Field<ToolStripMenuItem>(form, "findToolStripMenuItem").PerformClick();

                Assert.Equal(new[] { "Gate" }, form.listViewCamDetails.Items.Cast<ListViewItem>().Select(row => row.Text));

                // In the thumbnail view, the cameras that the search hides leave the selection.
                LabFixture.Field<ToolStripMenuItem>(form, "thumbnailToolStripMenuItem").PerformClick();
                var view = LabFixture.Field<CameraThumbnailView>(form, "cameraThumbnailView");
                // All tiles are selected before Find, so the check shows that the hidden cameras
                // drop out of the selection.
                view.SelectAll();
                LabFixture.Field<ToolStripMenuItem>(form, "findToolStripMenuItem").PerformClick();
                Assert.Equal(new[] { "Gate" }, view.GetSelectedCameras().Select(cam => cam.Info.name));
            }
        }

        [Fact]
        public void ThumbnailsShowOneTilePerCameraAndFollowTheSelection()
        {
            using (var form = LabFixture.MainForm())
            {
                var view = new CameraThumbnailView();
                form.Controls.Add(view);
                // A separate view is built and initialised with the form instead of using the
                // form's own thumbnail view.
                view.Init(form);
                var node = new CameraTreeNode("All", 0);
                node.AddCamera(LabFixture.Discover("10.78.0.21:80"));
                node.AddCamera(LabFixture.Discover("10.78.0.22:80"));

                view.ShowCameras(node);

                var tiles = view.Controls.Cast<Thumbnail>().ToList();
                // There is one tile per camera, not in the order the cameras were added, and each
                // tile is named by its camera's colon-separated MAC.
                Assert.Equal(new[] { "Dock", "Gate" }, tiles.Select(t => t.AssociatedCamera.Info.name));
                Assert.Equal("00:50:1A:08:11:05", tiles[0].Name);
                view.OnThumnailClicked(tiles[1]);
                Assert.Equal("Gate", view.GetSelectedCameras().Single().Info.name);
                var picture = (System.Windows.Forms.PictureBox)tiles[0].Controls[0];
                // The image arrives while messages are pumped; the first tile's picture must be
                // 320 pixels wide.
                Assert.True(LabFixture.Pump(() => picture.Image != null));
                Assert.Equal(320, picture.Image.Width);
                view.StopShowCamImages();
                // StopShowCamImages disposes every tile.
                Assert.All(tiles, tile => Assert.True(tile.IsDisposed));
            }
        }

        [Fact]
        public void ThumbnailDeleteTakesTheCamerasOutOfViewAndSelection()
        {
            using (var form = LabFixture.MainForm())
            {
                var view = LabFixture.Field<CameraThumbnailView>(form, "cameraThumbnailView");
                var tree = form.treeviewCameras;
                tree.PlaceCameras(new List<Camera> { LabFixture.Discover("10.78.0.21:80"), LabFixture.Discover("10.78.0.22:80") }, false, false);
                view.ShowCameras(tree.treenodeAll);
                var tiles = view.Controls.Cast<Thumbnail>().ToList();
                view.SelectAll();

                // With no folder selected nothing is deleted.
                tree.SelectedNode = null;
                LabFixture.Answering(box => LabFixture.Click(box, "Yes"), () => view.OnDeleteClick(null, System.EventArgs.Empty));
                // Both tiles remain after the first delete.
                Assert.Equal(2, view.Controls.Count);

                tree.SelectedNode = tree.treenodeAll;
                // With All Cameras selected, the delete empties the view, the selection and the
                // folder, and disposes the tiles.
                LabFixture.Answering(box => LabFixture.Click(box, "Yes"), () => view.OnDeleteClick(null, System.EventArgs.Empty));
                Assert.Empty(view.Controls);
                Assert.All(tiles, tile => Assert.True(tile.IsDisposed));
                Assert.Empty(view.GetSelectedCameras());
                Assert.Equal(0, tree.treenodeAll.CameraCount);
            }
        }
    }
}
