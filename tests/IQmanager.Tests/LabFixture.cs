using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CameraSimulator;
using ObleNex.IQPhoenix;
using ObleNex.IQPhoenix.Properties;
using Xunit;

namespace IQmanager.Tests
{
    /// <summary>
    /// The stand-in cameras of stubs/cameras.seed, served by the camera simulator that test.sh
    /// starts in the lab namespace the tests run in; IQLAB_STATE names the state folder it and
    /// the IQDevice stand-in share.
    /// </summary>
    public sealed class LabFixture : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(LabFixture).Assembly.Location), "..", ".."));
        public static readonly string State = Environment.GetEnvironmentVariable("IQLAB_STATE");

        public LabFixture()
        {
            // The tests run many operations one after another in one process, each of which
            // blocks pool threads while it waits for its cameras.
            ThreadPool.SetMinThreads(32, 32);
            // A synchronous request made on a thread whose synchronization context posts to a
            // window does not complete under Mono; the program makes its requests on pool threads.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            // A camera here is back at once, so the waits sized for real cameras are lowered.
            Settings.Default.ReloadWaitSec = 0;
            Settings.Default.WaitSecAfterFoundCam = 0;
            Settings.Default.RediscoverTimeoutSec = 10;
            // The main form reads and writes Cameras.xml in the working folder.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
        }

        /// <summary>
        /// A fresh camera state; the simulator takes it up within its poll interval and gives
        /// the namespace the cameras' addresses again, which is waited for.
        /// </summary>
        public void Reseed()
        {
            CloseMessageBoxes();
            Lab.Seed(Path.Combine(Root, "stubs", "cameras.seed"), State);
            Thread.Sleep(500);
            DateTime end = DateTime.Now.AddSeconds(10);
            foreach (string file in Directory.GetFiles(State, "*.cam"))
            {
                CameraState camera = CameraState.Load(file);
                while (camera.Ip != "0.0.0.0" && !Answers(camera) && DateTime.Now < end)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static bool Answers(CameraState camera)
        {
            using (var client = new System.Net.Sockets.TcpClient())
            {
                try
                {
                    return client.ConnectAsync(camera.Ip, camera.Port).Wait(300);
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        public CameraState Camera(string mac)
        {
            return CameraState.Load(Path.Combine(State, mac + ".cam"));
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Runs the UI thread's messages until the condition holds, as the program's message loop
        /// would while worker threads hand results to the UI.
        /// </summary>
        public static bool Pump(Func<bool> until, int timeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!until())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>The main form as SingleInstanceApplication creates it, with its window.</summary>
        public static ObleNex.IQPhoenix.IQmanager MainForm()
        {
            File.Delete("Cameras.xml");
            ObleNex.IQPhoenix.IQmanager form = new ObleNex.IQPhoenix.IQmanager();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Closes the result boxes that an operation with failures shows, waiting for the one
        /// that is expected.
        /// </summary>
        public static void CloseMessageBoxes(bool expectOne = false)
        {
            Func<Form[]> boxes = () => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToArray();
            if (expectOne)
            {
                Pump(() => boxes().Length > 0, 10000);
            }
            foreach (Form box in boxes())
            {
                box.BeginInvoke((MethodInvoker)box.Close);
            }
            Pump(() => boxes().Length == 0, 10000);
        }

        /// <summary>
        /// Runs the call while a timer of the UI thread hands each modal window it opens to
        /// answer, which fills it in and closes it as a user would.
        /// </summary>
        public static void Answering(Action<Form> answer, Action call)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) => Array.ForEach(Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray(), answer);
                timer.Start();
                call();
            }
        }

        public static void Click(Form window, string button)
        {
            window.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        /// <summary>Answers a file dialog: under Mono its second combo box holds the file name.</summary>
        public static void ChooseFile(Form dialog, string path, string button)
        {
            dialog.Controls.OfType<ComboBox>().ElementAt(1).Text = path;
            Click(dialog, button);
        }

        /// <summary>A control or part of the program that it keeps in a private field.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }

        public static string StatusText(ObleNex.IQPhoenix.IQmanager form)
        {
            return form.StatusStrip.Items[0].Text;
        }

        public static Camera Discover(string hostAndPort, string password = "system")
        {
            return Off(() => CameraDiscovery.DiscoverCameraHttp(hostAndPort, password));
        }

        /// <summary>
        /// Runs a call that talks to the cameras on a pool thread, as the program does: a
        /// synchronous request made on a thread that owns windows does not complete under Mono.
        /// </summary>
        public static T Off<T>(Func<T> call)
        {
            return System.Threading.Tasks.Task.Run(call).Result;
        }
    }

    [CollectionDefinition("lab")]
    public class LabCollection : ICollectionFixture<LabFixture>
    {
    }
}
