/*
 * Exercises discovery, login and configuration transfer through the device library against the lab
 * cameras, which the shared fixture reseeds before each test. Each test discovers the cameras of
 * the local segment and picks one by name. The last test reads a camera's configuration into a
 * file and changes one line. It writes the file back through private methods reached by
 * reflection, then reads the lab state to see the change.
 */
using System.IO;
using System.Linq;
using IQDeviceDll;
using ObleNex.IQPhoenix;
using ObleNex.IQPhoenix.CamOps;
using Xunit;

namespace IQmanager.Tests
{
    [Collection("lab")]
    public class DeviceLibraryTests
    {
        private readonly LabFixture lab;

        public DeviceLibraryTests(LabFixture lab)
        {
            this.lab = lab;
            // xUnit builds a new instance for each test, so reseeding here gives every test the
            // same starting camera state.
            lab.Reseed();
        }

        [Fact]
        public void LocalDiscoveryReturnsTheCamerasOfTheLocalSegment()
        {
            var cameras = CameraDiscovery.DiscoverLocalCameras();
            Assert.Equal(new[] { "Lobby", "Parking", "Warehouse", "Yard" }, cameras.Select(c => c.Info.name));
            Assert.Equal(new[] { "10.77.0.11", "10.77.0.12", "10.77.0.13", "0.0.0.0" }, cameras.Select(c => c.IpAddressStr));
            Assert.Equal(new[] { 80, 80, 8080, 80 }, cameras.Select(c => c.Info.httpPort));
            Assert.Equal(new[] { true, true, false, true }, cameras.Select(c => c.IsGsauce));
            Assert.All(cameras, c => Assert.True(c.IsLocal));
        }

        [Fact]
        public void LoginNeedsThePasswordAndAWrongCommandIsRefused()
        {
            var parking = CameraDiscovery.DiscoverLocalCameras().Single(c => c.Info.name == "Parking");
            parking.AdminPassword = "system";
            // The same camera object fails to log in with the wrong password and succeeds once the
            // right one is set.
            Assert.False(parking.AttemptLogin());
            parking.AdminPassword = "secret";
            Assert.True(parking.AttemptLogin());
            Assert.Equal(ERROR_CODE.SUCCESS, IQDeviceApi.SendCommand(parking.Handle, "config wipe\r"));
            // Sending succeeds, but GetResponse returns false because the camera refuses the
            // command.
            Assert.False(IQDeviceApi.GetResponse(parking.Handle, 200, "Local_", 5));
            parking.Logout();
        }

        [Fact]
        public void GsauceConfigurationRoundTripCarriesAChangedValueBack()
        {
            var lobby = CameraDiscovery.DiscoverLocalCameras().Single(c => c.Info.name == "Lobby");
            lobby.AdminPassword = "system";
            string file = Path.GetTempFileName();
            // DoGetConfiguration is private and static, so it is invoked with a null target.
            // SetCameraConfig below is an instance method and needs the SetConfiguration object.
            var get = typeof(GetConfiguration).GetMethod("DoGetConfiguration", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.True((bool)get.Invoke(null, new object[] { lobby, file }));
            Assert.Contains("2.11=1", File.ReadAllText(file));

            File.WriteAllText(file, File.ReadAllText(file).Replace("2.11=1", "2.11=0"));
            var set = new SetConfiguration(new System.Collections.Generic.List<Camera> { lobby }, new RecordingView());
            var apply = typeof(SetConfiguration).GetMethod("SetCameraConfig", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True((bool)apply.Invoke(set, new object[] { lobby, File.ReadAllBytes(file) }));

            // The value is read from the lab's state file directly, so the check does not go
            // through the library that made the write.
            Assert.Equal("0", lab.Camera("00-50-1A-07-11-01").Get("2.11"));
        }
    }
}
