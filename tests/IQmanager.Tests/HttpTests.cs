/*
 * Drives the HTTP side of the program against lab cameras: discovery by host and port, OID reads
 * and writes one at a time and in bulk, firmware upload, and configuration download and upload.
 * The fixture reseeds the lab before each test, and discovery runs through LabFixture.Discover.
 * Bulk operations report through a RecordingView or the main form's status strip. Their status
 * text is polled with Pump until it says completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ObleNex.IQPhoenix;
using ObleNex.IQPhoenix.CamOps;
using ObleNex.IQPhoenix.Exceptions;
using ObleNex.IQPhoenix.Utils;
using Xunit;

namespace IQmanager.Tests
{
    [Collection("lab")]
    public class HttpTests
    {
        private readonly LabFixture lab;

        public HttpTests(LabFixture lab)
        {
            this.lab = lab;
            lab.Reseed();
        }

        [Fact]
        public void DiscoveryOverHttpFindsTheCameraAndItsProperties()
        {
            Camera camera = LabFixture.Discover("10.77.0.13:8080");
            Assert.Equal("00:50:1A:08:11:03", camera.MacAddr);
            Assert.Equal("Warehouse", camera.Info.name);
            Assert.Equal("IQ811", camera.Info.product);
            Assert.Equal(8080, camera.Info.httpPort);
            Assert.Equal(0x701u, camera.Info.platform);
            Assert.Equal("10.77.0.13", camera.IpAddressStr);
            Assert.True(camera.IsLocal);
            // A camera on 10.78.0.x is found over HTTP but is not marked local, unlike the
            // 10.77.0.x cameras.
            Assert.False(LabFixture.Discover("10.78.0.21:80").IsLocal);
        }

        [Fact]
        public void NoCameraWrongPasswordAndUnknownOid()
        {
            var watch = Stopwatch.StartNew();
            // An address with no camera must give null within three seconds rather than wait out a
            // long timeout.
            Assert.Null(LabFixture.Discover("10.77.0.50:80"));
            Assert.True(watch.ElapsedMilliseconds < 3000);
            // A wrong password also yields null rather than an exception, while an unknown OID
            // throws UnknownOIDException.
            Assert.Null(LabFixture.Discover("10.77.0.13:8080", "wrong"));
            Assert.Throws<UnknownOIDException>(() => HttpClient.GetOid("10.77.0.13:8080", "system", "2.99"));
        }

        [Fact]
        public void BulkSetOidWritesWhatGetOidReadsBack()
        {
            var view = new RecordingView();
            var cameras = new List<Camera> { LabFixture.Discover("10.78.0.21:80"), LabFixture.Discover("10.78.0.22:80") };
            new BulkSetOid(cameras, view).SetOid("2.11", "0");
            // SetOid returns before the work ends and the final status comes back through the UI
            // thread, so messages are pumped until the text reads completed.
            Assert.True(LabFixture.Pump(() => view.Status.Contains("completed")));
            Assert.Equal("Set OID completed. 2 succeeded, 0 failed, 0 skipped", view.Status);
            Assert.Equal("0", HttpClient.GetOid("10.78.0.22:80", "system", "2.11"));

            string message;
            // A value the camera refuses makes SetOID return false, with the HTTP status 400 in
            // message.
            Assert.False(HttpClient.SetOID("10.78.0.22:80", "system", "2.5", "TB", "9.9", out message));
            Assert.Contains("400", message);

            // More cameras than one wait takes at once: here 65 entries at Dock's address, which
            // get the connections that 65 cameras at their own addresses would have.
            System.Net.ServicePointManager.FindServicePoint(new Uri("http://10.78.0.22:80")).ConnectionLimit = 65;
            // Each camera gets its own MAC, with last byte 0 to 64, so the 65 entries stay
            // distinct although they share one address and port.
            var many = Enumerable.Range(0, 65).Select(i => new Camera { AdminPassword = "system" }).ToList();
            for (int i = 0; i < many.Count; i++)
            {
                many[i].Info.macAddr = new byte[] { 0x00, 0x50, 0x1A, 0x09, 0x00, (byte)i };
                many[i].Info.ipAddr = Utils.Util.IPStrToNetwordOrderUint("10.78.0.22");
                many[i].Info.httpPort = 80;
            }
            // Cleared so that the pump below waits for this run's completed text and not the first
            // run's.
            view.Status = "";
            new BulkSetOid(many, view).SetOid("2.11", "1");
            Assert.True(LabFixture.Pump(() => view.Status.Contains("completed")));
            Assert.Equal("Set OID completed. 65 succeeded, 0 failed, 0 skipped", view.Status);

            // No camera is left once the one without a password is dropped.
            using (var form = LabFixture.MainForm())
            {
                var unknown = LabFixture.Discover("10.78.0.21:80");
                unknown.AdminPassword = null;
                // Only the window with textBox0 and textBox1 is filled with OID and value; any
                // other modal window that opens is simply confirmed with OK.
                LabFixture.Answering(window =>
                {
                    if (window.Controls["textBox0"] != null)
                    {
                        window.Controls["textBox0"].Text = "2.11";
                        window.Controls["textBox1"].Text = "0";
                    }
                    LabFixture.Click(window, "OK");
                }, () => LabFixture.Field<CameraOperations>(form, "camOperations").SetOid(new List<Camera> { unknown }));
                Assert.True(LabFixture.Pump(() => LabFixture.StatusText(form).Contains("completed")));
                Assert.Equal("Set OID completed. 0 succeeded, 0 failed, 0 skipped", LabFixture.StatusText(form));
            }
        }

        [Fact]
        public void FirmwareUploadCompletesThenHasNothingToDo()
        {
            byte[] package = Encoding.ASCII.GetBytes("firmware image");
            var poster = new HttpPostFile();
            // The upload completes, and the lab then holds 4.1.0, the version in the file name,
            // under 2.5.
            Assert.Equal(HttpUploadStatus.Complete, poster.UploadFileHttpPost("/tmp/4.1.0.sys", "http://10.78.0.21:80/reload.cgi", "root", "system", package));
            Assert.Equal("4.1.0", lab.Camera("00-50-1A-08-12-04").Get("2.5"));
            // Posting the same package again gives NothingToDo instead of a second upload; a wrong
            // password gives Fail with a 401 message in ErrMsg.
            Assert.Equal(HttpUploadStatus.NothingToDo, poster.UploadFileHttpPost("/tmp/4.1.0.sys", "http://10.78.0.21:80/reload.cgi", "root", "system", package));
            Assert.Equal(HttpUploadStatus.Fail, poster.UploadFileHttpPost("/tmp/4.1.0.sys", "http://10.78.0.21:80/reload.cgi", "root", "wrong", package));
            Assert.StartsWith("401", poster.ErrMsg);
        }

        [Fact]
        public void ConfigurationOverHttpRoundTrips()
        {
            string file = Path.GetTempFileName();
            string message;
            // The download takes no password and writes the configuration to the file as key=value
            // lines.
            Assert.True(HttpClient.GetConfiguration("http://10.77.0.13/PSIA/System/configurationData", file, out message));
            string config = File.ReadAllText(file);
            Assert.Contains("2.4=Warehouse", config);

            // The upload drops the 3.6.10 line, flips 2.11 and adds 9.9, which the camera does not
            // apply. The call still returns true and names the key it skipped in message.
            Assert.True(HttpClient.SetConfiguration("http://10.78.0.22/PSIA/System/configurationData", "system",
                Encoding.ASCII.GetBytes(config.Replace("3.6.10=10.77.0.13\n", "").Replace("2.11=1", "2.11=0") + "9.9=1\n"), out message));
            Assert.Equal("Some settings were not applied: 9.9", message);
            Assert.Equal("0", lab.Camera("00-50-1A-08-11-05").Get("2.11"));
            // Values left untouched in the file, such as 2.4, are carried to the other camera
            // together with the change.
            Assert.Equal("Warehouse", lab.Camera("00-50-1A-08-11-05").Get("2.4"));
        }
    }
}
