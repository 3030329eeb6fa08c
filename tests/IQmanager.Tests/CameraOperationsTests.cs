/*
 * Runs the program's camera operations against a lab of simulated cameras, then checks both what
 * the program reports and what each lab camera, looked up by MAC, holds afterwards. Cameras come
 * from LabFixture.Discover by address and port (optionally with a password) or from
 * CameraDiscovery.DiscoverLocalCameras by name. Operations that report through the main form are
 * reached through its camOperations field, and any dialog they open is answered by a callback
 * passed to LabFixture.Answering. Others are called as static CameraOperations methods, or through
 * AssignIPAddress with a RecordingView. Most tests wait through LabFixture.Pump until the status
 * text contains "completed", and only then compare the exact summary of succeeded, failed and
 * skipped cameras.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObleNex.IQPhoenix;
using ObleNex.IQPhoenix.CamOps;
using ObleNex.IQPhoenix.Controls;
using Xunit;

namespace IQmanager.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so no two tests change the shared
    /// lab at the same time.
    /// </summary>
    [Collection("lab")]
    public class CameraOperationsTests
    {
        /// <summary>
        /// One LabFixture is shared, but xUnit builds a new instance of this class for every test,
        /// so the Reseed call in the constructor returns the lab cameras to their seeded state
        /// before each test.
        /// </summary>
        private readonly LabFixture lab;

        public CameraOperationsTests(LabFixture lab)
        {
            this.lab = lab;
            lab.Reseed();
        }

        /// <summary>
        /// The form's field is found by the name in this string, so renaming camOperations in the
        /// form breaks these tests only when they run.
        /// </summary>
        private static CameraOperations Operations(ObleNex.IQPhoenix.IQmanager form)
        {
            return LabFixture.Field<CameraOperations>(form, "camOperations");
        }

        /// <summary>
        /// Reads the lab camera's "boot" value; tests compare it before and after an operation to
        /// tell whether that camera rebooted. A value that is not a whole number throws here.
        /// </summary>
        private static long Boot(LabFixture lab, string mac)
        {
            return long.Parse(lab.Camera(mac).Get("boot"));
        }

        [Fact]
        public void RebootResetsEveryCameraWithAddressAndPassword()
        {
            using (var form = LabFixture.MainForm())
            {
                var gate = LabFixture.Discover("10.78.0.21:80");
                var lobby = LabFixture.Discover("10.77.0.11:80");
                var unknown = LabFixture.Discover("10.78.0.22:80");
                // A camera without an admin password is expected to be skipped: it is counted as
                // skipped in the summary, and its boot value, before[2], stays the same.
                unknown.AdminPassword = null;
                // The MACs are in the order gate, lobby, unknown, matching before[0] to before[2]
                // in the assertions below.
                long[] before = { Boot(lab, "00-50-1A-08-12-04"), Boot(lab, "00-50-1A-07-11-01"), Boot(lab, "00-50-1A-08-11-05") };
                // Waits over a second before the reset, because the assertions need each rebooted
                // camera's boot value to be strictly larger than the one read here.
                System.Threading.Thread.Sleep(1100);

                // false asks for a reboot; the factory default test passes true, and the summary
                // text names the operation to match.
                Operations(form).ResetCameras(new List<Camera> { gate, lobby, unknown }, false);

                // Pump returns whether the condition came true while it waited, so a run that
                // never completes fails here rather than at the exact comparison.
                Assert.True(LabFixture.Pump(() => LabFixture.StatusText(form).Contains("completed")));
                Assert.Equal("Reboot completed. 2 succeeded, 0 failed, 1 skipped", LabFixture.StatusText(form));
                Assert.True(Boot(lab, "00-50-1A-08-12-04") > before[0]);
                Assert.True(Boot(lab, "00-50-1A-07-11-01") > before[1]);
                Assert.Equal(before[2], Boot(lab, "00-50-1A-08-11-05"));
            }
        }

        [Fact]
        public void FactoryDefaultReportsTheFailingCameraAndResetsTheOthers()
        {
            using (var form = LabFixture.MainForm())
            {
                var gate = LabFixture.Discover("10.78.0.21:80");
                var parking = LabFixture.Discover("10.77.0.12:80", "secret");
                var dock = LabFixture.Discover("10.78.0.22:80");
                // The wrong password makes this camera the one failure; unlike the null password
                // in the reboot test, it is counted as failed, not skipped.
                dock.AdminPassword = "wrong";
                // Renaming first makes the reset visible: after the factory default, value 2.4 of
                // each reset camera is "IQ812" or "IQ712" instead of "Renamed".
                CameraOperations.RenameCamera(gate, "Renamed", out _);
                CameraOperations.RenameCamera(parking, "Renamed", out _);

                Operations(form).ResetCameras(new List<Camera> { gate, parking, dock }, true);

                Assert.True(LabFixture.Pump(() => LabFixture.StatusText(form).Contains("completed")));
                Assert.Equal("Factory default completed. 2 succeeded, 1 failed, 0 skipped", LabFixture.StatusText(form));
                Assert.Equal("IQ812", lab.Camera("00-50-1A-08-12-04").Get("2.4"));
                Assert.Equal("IQ712", lab.Camera("00-50-1A-07-12-02").Get("2.4"));
                LabFixture.CloseMessageBoxes(true);
            }
        }

        [Fact]
        public void EditCameraRenamesItOnTheCamera()
        {
            var gate = LabFixture.Discover("10.78.0.21:80");
            // RenameCamera updates the local Camera object and also, as the fresh discovery shows,
            // the name stored on the camera itself.
            Assert.True(CameraOperations.RenameCamera(gate, "Front gate", out _));
            Assert.Equal("Front gate", gate.Info.name);
            Assert.Equal("Front gate", LabFixture.Discover("10.78.0.21:80").Info.name);
            gate.AdminPassword = "wrong";
            // With a rejected password, the call returns false, leaves the local name unchanged
            // and gives a message that begins with the HTTP status 401.
            Assert.False(CameraOperations.RenameCamera(gate, "Other", out string message));
            Assert.Equal("Front gate", gate.Info.name);
            Assert.StartsWith("401", message);
        }

        [Fact]
        public void RefreshUpdatesCamerasAndReportsTheMissingOnes()
        {
            var local = CameraDiscovery.DiscoverLocalCameras();
            var lobby = local.Single(c => c.Info.name == "Lobby");
            var gate = LabFixture.Discover("10.78.0.21:80");
            var dock = LabFixture.Discover("10.78.0.22:80");
            bool dockMissing = false;
            dock.AddNotifyMissingCallback(c => dockMissing = true);
            // Both renames go through freshly discovered objects, so lobby and gate hold stale
            // names until RefreshCameras reads them again.
            CameraOperations.RenameCamera(LabFixture.Discover("10.77.0.11:80"), "Hall", out _);
            CameraOperations.RenameCamera(LabFixture.Discover("10.78.0.21:80"), "Yard", out _);
            // Moving dock's address to one where no lab camera answers makes the refresh mark it
            // missing and call the registered callback.
            dock.Info.ipAddr = Utils.Util.IPStrToNetwordOrderUint("10.78.0.99");

            CameraOperations.RefreshCameras(new List<Camera> { lobby, gate, dock });

            Assert.Equal("Hall", lobby.Info.name);
            Assert.Equal("Yard", gate.Info.name);
            Assert.False(gate.IsMissing);
            Assert.True(dock.IsMissing);
            Assert.True(dockMissing);
        }

        [Fact]
        public void PingNamesTheCamerasThatAnswered()
        {
            var gate = LabFixture.Discover("10.78.0.21:80");
            var gone = LabFixture.Discover("10.78.0.22:80");
            gone.Info.ipAddr = Utils.Util.IPStrToNetwordOrderUint("10.78.0.99");
            // The report puts each camera's string form and dotted address under "Answered:" or
            // "Did not answer:", with no line break after the last entry.
            string report = CameraOperations.PingReport(new List<Camera> { gate, gone });
            Assert.Equal("Answered:" + Environment.NewLine + gate + " 10.78.0.21" + Environment.NewLine +
                "Did not answer:" + Environment.NewLine + gone + " 10.78.0.99", report);
        }

        [Fact]
        public void AssignDhcpByMacGivesACameraWithoutAddressOneFromThePool()
        {
            var view = new RecordingView();
            var yard = CameraDiscovery.DiscoverLocalCameras().Single(c => c.Info.name == "Yard");
            yard.AdminPassword = "system";
            // true selects DHCP by MAC, so the address, mask, gateway and port strings are left
            // empty.
            new AssignIPAddress(new List<Camera> { yard }, view, true, "", "", "", "").AssignIpAddress();
            Assert.True(LabFixture.Pump(() => view.Status.Contains("completed"), 90000));
            Assert.Equal("Assign IP completed. 1 succeeded, 0 failed, 0 skipped", view.Status);
            Assert.Equal("10.77.0.200", yard.IpAddressStr);
            Assert.Equal("enabled", lab.Camera("00-50-1A-07-11-06").Get("4.2"));
        }

        [Fact]
        public void AssignIpOverHttpMovesTheCamera()
        {
            var view = new RecordingView();
            var dock = LabFixture.Discover("10.78.0.22:80");
            new AssignIPAddress(new List<Camera> { dock }, view, false, "10.78.0.40", "255.255.255.0", "10.78.0.1", "").AssignIpAddress();
            Assert.True(LabFixture.Pump(() => view.Status.Contains("completed"), 90000));
            Assert.Equal("Assign IP completed. 1 succeeded, 0 failed, 0 skipped", view.Status);
            // Checks each place the address lives: the lab camera, the local Camera object and a
            // fresh discovery.
            Assert.Equal("10.78.0.40", lab.Camera("00-50-1A-08-11-05").Ip);
            Assert.Equal("10.78.0.40", dock.IpAddressStr);
            Assert.NotNull(LabFixture.Discover("10.78.0.40:80"));

            // The camera's own address is the first of the range, and only the port changes.
            view.Status = "";
            // Status was cleared just before this run, because the wait below looks for
            // "completed", which the first run's text already held.
            new AssignIPAddress(new List<Camera> { dock }, view, false, "10.78.0.40", "255.255.255.0", "10.78.0.1", "8081").AssignIpAddress();
            Assert.True(LabFixture.Pump(() => view.Status.Contains("completed"), 90000));
            Assert.Equal("Assign IP completed. 1 succeeded, 0 failed, 0 skipped", view.Status);
            Assert.Equal(8081, lab.Camera("00-50-1A-08-11-05").Port);
            Assert.Equal(8081, dock.Info.httpPort);
        }

        [Fact]
        public void SetConfigurationReportsAFileThatCannotBeRead()
        {
            using (var form = LabFixture.MainForm())
            {
                var dock = LabFixture.Discover("10.78.0.22:80");
                string file = Path.Combine(Path.GetTempPath(), "site.cfg");
                // The file would set value 2.11 to 0, so the camera still holding "1" at the end
                // shows that nothing was applied.
                File.WriteAllText(file, "2.11=0\n");
                // Another program holds the file open.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // The file dialog the operation opens is answered with the locked file, so
                    // reading it fails inside the operation.
                    LabFixture.Answering(dialog => LabFixture.ChooseFile(dialog, file, "Open"), () => Operations(form).SetConfiguration(new List<Camera> { dock }));

                    // The unreadable file is reported in a window titled "Set configuration",
                    // which is closed before the wait for completion.
                    Assert.True(LabFixture.Pump(() => Application.OpenForms.Cast<Form>().Any(box => box.Text == "Set configuration")));
                    LabFixture.CloseMessageBoxes();
                    // The wait stays inside the using block, so the file is still locked while the
                    // operation runs; the camera ends up counted as skipped, not failed.
                    Assert.True(LabFixture.Pump(() => LabFixture.StatusText(form).Contains("completed")));
                }
                Assert.Equal("Set configuration completed. 0 succeeded, 0 failed, 1 skipped", LabFixture.StatusText(form));
                Assert.Equal("1", lab.Camera("00-50-1A-08-11-05").Get("2.11"));
            }
        }

        [Fact]
        public void RetrieveLogStartsLoggingToMemory()
        {
            using (var form = LabFixture.MainForm())
            {
                var lobby = CameraDiscovery.DiscoverLocalCameras().Single(c => c.Info.name == "Lobby");
                lobby.AdminPassword = "system";
                string log = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
                LabFixture.Answering(dialog => LabFixture.ChooseFile(dialog, log, "Save"), () => Operations(form).RetrieveCameraLog(new List<Camera> { lobby }));

                // Waits on the lab camera's state rather than on the status text, and checks only
                // the logging settings, not the saved file.
                Assert.True(LabFixture.Pump(() => lab.Camera("00-50-1A-07-11-01").Get("logging") == "memory"));
                Assert.Equal("mem", lab.Camera("00-50-1A-07-11-01").Get("log.dest"));
                Assert.Equal("info", lab.Camera("00-50-1A-07-11-01").Get("log.level"));
            }
        }

        [Fact]
        public void ChangePasswordLeavesTheCameraOnlyTheNewOne()
        {
            using (var form = LabFixture.MainForm())
            {
                var gate = LabFixture.Discover("10.78.0.21:80");
                LabFixture.Answering(dialog =>
                {
                    // Both text boxes get the same new password before OK is clicked.
                    dialog.Controls["textBox0"].Text = dialog.Controls["textBox1"].Text = "n3w";
                    LabFixture.Click(dialog, "OK");
                }, () => Operations(form).ChangePassword(new List<Camera> { gate }));

                Assert.True(LabFixture.Pump(() => LabFixture.StatusText(form).Contains("completed")));
                Assert.Equal("Change password completed. 1 succeeded, 0 failed, 0 skipped", LabFixture.StatusText(form));
                Assert.Equal("n3w", gate.AdminPassword);
                // Discovery succeeds with the new password and gives null with the old one,
                // "system", so the camera accepts only the new one.
                Assert.NotNull(LabFixture.Discover("10.78.0.21:80", "n3w"));
                Assert.Null(LabFixture.Discover("10.78.0.21:80", "system"));
            }
        }

        [Fact]
        public void LoadApplicationUploadsTheChosenPackage()
        {
            using (var form = LabFixture.MainForm())
            {
                var gate = LabFixture.Discover("10.78.0.21:80");
                // The camera is expected to record the package by its file name without the
                // extension, "motion".
                string package = Path.Combine(Path.GetTempPath(), "motion.iqa");
                File.WriteAllText(package, "application");
                LabFixture.Answering(dialog => LabFixture.ChooseFile(dialog, package, "Open"), () => Operations(form).LoadApplication(new List<Camera> { gate }));

                Assert.True(LabFixture.Pump(() => LabFixture.StatusText(form).Contains("completed"), 60000));
                Assert.Equal("Load application completed. 1 succeeded, 0 failed, 0 skipped", LabFixture.StatusText(form));
                Assert.Equal("motion", lab.Camera("00-50-1A-08-12-04").Get("apps"));
            }
        }

        [Fact]
        public void SendCommandShowsTheReplyOfTheCamera()
        {
            using (var form = LabFixture.MainForm())
            {
                var lobby = CameraDiscovery.DiscoverLocalCameras().Single(c => c.Info.name == "Lobby");
                lobby.AdminPassword = "system";
                string replies = null;
                LabFixture.Answering(dialog =>
                {
                    // One known and one unknown command show both kinds of reply in the same
                    // transcript.
                    foreach (string command in new[] { "set log level debug", "format flash" })
                    {
                        dialog.Controls["txtCommand"].Text = command;
                        LabFixture.Click(dialog, "Send");
                    }
                    // The transcript is read inside the callback, before Close is clicked.
                    replies = dialog.Controls["txtResponse"].Text;
                    LabFixture.Click(dialog, "Close");
                }, () => Operations(form).SendCommand(new List<Camera> { lobby }));

                Assert.Contains("> set log level debug" + Environment.NewLine + "OK" + Environment.NewLine, replies);
                Assert.Contains("> format flash" + Environment.NewLine + "%Error: unknown command \"format flash\"", replies);
                // The first command's effect is checked on the camera itself, not only in the
                // transcript.
                Assert.Equal("debug", lab.Camera("00-50-1A-07-11-01").Get("log.level"));
            }
        }
    }
}
