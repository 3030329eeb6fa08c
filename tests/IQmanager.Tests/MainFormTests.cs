using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObleNex.IQPhoenix.Controls;
using Xunit;

namespace IQmanager.Tests
{
    [Collection("lab")]
    public class MainFormTests
    {
        [Fact]
        public void MainFormShowsTheRootFolders()
        {
            using (var form = LabFixture.MainForm())
            {
                var roots = form.treeviewCameras.Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
                Assert.Equal(new[] { "All Cameras", "Local", "Global", "New", "Missing", "Families", "Groups" }, roots);
                Assert.Equal("Name", form.listViewCamDetails.Columns[0].Text);
            }
        }

        [Fact]
        public void ColumnSortComparesAddressesAndUptimesByValue()
        {
            var rows = new List<CameraListViewItem>();
            foreach (var cells in new[] { new[] { "10.0.0.10", "2 days and 00:00:01" }, new[] { "10.0.0.9", "23:59:59" } })
            {
                var row = new CameraListViewItem("cam") { AssociatedCamera = new ObleNex.IQPhoenix.Camera() };
                row.SubItems.AddRange(new[] { "", "", cells[0], "", cells[1] });
                rows.Add(row);
            }
            Assert.True(new ListViewItemComparer((int)CameraColumns.IP, true).Compare(rows[1], rows[0]) < 0);
            Assert.True(new ListViewItemComparer((int)CameraColumns.UP_TIME, true).Compare(rows[1], rows[0]) < 0);
        }

        [Fact]
        public void RadioItemsKeepOneChecked()
        {
            var menu = new ToolStripMenuItem();
            var five = new ToolStripRadioButtonMenuItem { CheckOnClick = true, Checked = true };
            var ten = new ToolStripRadioButtonMenuItem { CheckOnClick = true };
            menu.DropDownItems.AddRange(new ToolStripItem[] { five, ten });
            ten.PerformClick();
            Assert.True(ten.Checked);
            Assert.False(five.Checked);
            ten.PerformClick();
            Assert.True(ten.Checked);
        }
    }
}
