/*
 * Checks that a camera configuration file saved by the program loads back into the same cameras,
 * group tree and passwords, and that a cut-off file is refused. The first test builds a group tree
 * holding one of two cameras, saves both and loads the file again. It then compares the local and
 * global camera lists, the group path and the rebuilt tree. The second test writes broken XML and
 * expects loading to fail.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObleNex.IQPhoenix;
using ObleNex.IQPhoenix.Controls;
using ObleNex.IQPhoenix.Utils;
using Xunit;

namespace IQmanager.Tests
{
    [Collection("lab")]
    public class ConfigurationTests
    {
        private static Camera NewCamera(byte last, string name, bool local, string password)
        {
            var camera = new Camera { IsLocal = local, AdminPassword = password };
            camera.Info.macAddr = new byte[] { 0x00, 0x50, 0x1A, 0x07, 0x11, last };
            camera.Info.name = name;
            camera.Info.product = "IQ711";
            camera.Info.ipAddr = Utils.Util.IPStrToNetwordOrderUint("10.77.0." + last);
            camera.Info.httpPort = 8080;
            return camera;
        }

        [Fact]
        public void ExportThenImportGivesBackCamerasGroupsAndPasswords()
        {
            var groups = new CameraTreeNodeGroup("Groups", 1);
            new System.Windows.Forms.TreeView().Nodes.Add(groups);
            var site = new CameraTreeNodeGroup("Site", 1);
            groups.Nodes.Add(site);
            var lobby = NewCamera(1, "Lobby", true, "pa:ss");
            var gate = NewCamera(2, "Gate", false, "secret");
            site.AddCamera(gate);
            // Keyed by MacAddr, so each camera has its own entry; only gate was added to a group,
            // so only it should come back with a group path.
            var cameras = new[] { lobby, gate }.ToDictionary(c => c.MacAddr);
            string file = Path.GetTempFileName();

            IQmanagerConfiguration.SaveConfiguration(file, cameras, groups, false);
            // The saved text must not hold a password in plain form.
            Assert.DoesNotContain("secret", File.ReadAllText(file));
            // The loaded cameras come back split by IsLocal: Lobby in local and Gate in global.
            Assert.True(IQmanagerConfiguration.LoadConfiguration(file, out List<Camera> local, out List<Camera> global, out bool details, out CameraTreeNodeGroup root));

            Assert.False(details);
            Assert.Equal("Lobby", local.Single().Info.name);
            Assert.Equal(8080, local.Single().Info.httpPort);
            Assert.Equal("secret", global.Single().AdminPassword);
            Assert.Equal(@"Groups\Site", global.Single().GroupPaths.Single());
            Assert.Equal("Site", root.Nodes[0].Text);
            // A password holding the separator does not come back.
            Assert.Equal("", local.Single().AdminPassword);
        }

        [Fact]
        public void CorruptedFileDoesNotLoad()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<IQmanager><Cameras><camera name=\"x\" macAddr=\"zz\"");
            Assert.False(IQmanagerConfiguration.LoadConfiguration(file, out _, out _, out _, out _));
        }
    }
}
