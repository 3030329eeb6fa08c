/*
 * Each tile shows one camera's name and its latest HTTP snapshot, taken on pool threads by a
 * System.Threading.Timer. FetchImage downloads the image, decodes it from a memory copy and posts
 * it to the UI thread, where ShowImage swaps it in and disposes the old image. StartShowCamImage
 * registers for the view's interval changes and the camera's interrupt notices, and
 * StopShowCamImage, which Dispose also calls, removes them and drops the timer. An interrupt
 * pauses the timer until the operation ends, and an Interlocked flag allows only one fetch at a
 * time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ObleNex.IQPhoenix.Properties;
using ObleNex.IQPhoenix.Utils;

namespace ObleNex.IQPhoenix.Controls
{
    /// <summary>
    /// One tile of the thumbnail view: the camera's name and its current image, fetched over HTTP
    /// off the UI thread at the view's interval. A camera that gives no image shows a blank tile.
    /// </summary>
    public class Thumbnail : Panel
    {
        /// <summary>
        /// Where a camera serves its current picture.
        /// </summary>
        internal const string ImagePath = "/snapshot.jpg";

        /// <summary>
        /// Passed to each snapshot request, so a camera that does not answer holds its fetch for up
        /// to five seconds.
        /// </summary>
        private const int FetchTimeoutMs = 5000;

        private PictureBox pictureBox;
        private Label lblName;
        private readonly Camera camera;
        private readonly CameraThumbnailView view;
        private readonly ShowImageDelegate showImageDelegate;
        private System.Threading.Timer imageTimer;
        /// <summary>
        /// Fetch period in milliseconds, taken from a setting in seconds (3 s gives 3000) and
        /// updated by OnIntervalChanged.
        /// </summary>
        private int intervalMs;
        /// <summary>
        /// 1 while a fetch runs and 0 otherwise; it is changed only with Interlocked.
        /// </summary>
        private int fetching;

        public Thumbnail(Camera camera, CameraThumbnailView view)
        {
            this.camera = camera;
            this.view = view;
            this.showImageDelegate = new ShowImageDelegate(ShowImage);
            this.intervalMs = Settings.Default.ThumbnailIntervalSec * 1000;
            InitializeComponent();
            // The control is named after the camera's MAC address.
            this.Name = camera.MacAddr;
            this.lblName.Text = camera.Info.name;
        }

        public Camera AssociatedCamera
        {
            get { return camera; }
        }

        private void InitializeComponent()
        {
            this.pictureBox = new PictureBox();
            this.lblName = new Label();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.BackColor = Color.White;
            this.pictureBox.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox.Location = new Point(4, 4);
            this.pictureBox.Size = new Size(160, 120);
            this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.MouseClick += new MouseEventHandler(this.OnTileMouseClick);
            this.pictureBox.MouseHover += new EventHandler(this.OnTileMouseHover);
            // 
            // lblName
            // 
            this.lblName.Location = new Point(4, 126);
            this.lblName.Size = new Size(160, 18);
            this.lblName.TextAlign = ContentAlignment.MiddleCenter;
            this.lblName.AutoEllipsis = true;
            this.lblName.Name = "lblName";
            this.lblName.MouseClick += new MouseEventHandler(this.OnTileMouseClick);
            this.lblName.MouseHover += new EventHandler(this.OnTileMouseHover);
            // 
            // Thumbnail
            // 
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.lblName);
            this.Margin = new Padding(6);
            this.Size = new Size(168, 148);
            this.BackColor = SystemColors.Window;
            this.MouseClick += new MouseEventHandler(this.OnTileMouseClick);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Starts fetching the image after delayMs, then again at the thumbnail interval.
        /// </summary>
        public void StartShowCamImage(int delayMs)
        {
            view.AddIntervalChangedCallback(OnIntervalChanged);
            camera.AddInterruptOpStartCallbacl(OnInterruptOpStart);
            camera.AddInterruptOpDoneCallbacl(OnInterruptOpDone);
            // The first fetch comes delayMs after this call and the rest come every intervalMs,
            // each on a pool thread.
            imageTimer = new System.Threading.Timer(FetchImage, null, delayMs, intervalMs);
        }

        public void StopShowCamImage()
        {
            // Unregistering stops the view and the camera from calling back into a tile that has
            // left the view; disposing the timer stops later fetches.
            view.RemoveIntervalChangedCallback(OnIntervalChanged);
            camera.RemoveInterruptOpStartCallbacl(OnInterruptOpStart);
            camera.RemoveInterruptOpDoneCallbacl(OnInterruptOpDone);
            if (imageTimer != null)
            {
                imageTimer.Dispose();
                imageTimer = null;
            }
        }

        /// <summary>
        /// Shows the camera's current name and fetches its image now.
        /// </summary>
        public void RefreshThumbnail()
        {
            lblName.Text = camera.Info.name;
            // This fetch runs beside the timer; if a fetch is already running, it returns without
            // doing anything.
            ThreadPool.QueueUserWorkItem(FetchImage);
        }

        public void ToggleSelect(bool select)
        {
            this.BackColor = select ? SystemColors.Highlight : SystemColors.Window;
            this.lblName.ForeColor = select ? SystemColors.HighlightText : SystemColors.ControlText;
        }

        private void OnIntervalChanged(int newIntervalSec)
        {
            intervalMs = newIntervalSec * 1000;
            if (imageTimer != null)
            {
                // The next fetch comes one full new interval from now; a change to 10 s gives
                // Change(10000, 10000).
                imageTimer.Change(intervalMs, intervalMs);
            }
        }

        /// <summary>
        /// No image is fetched while an operation such as a firmware upgrade runs on the camera.
        /// </summary>
        private void OnInterruptOpStart()
        {
            if (imageTimer != null)
            {
                // Infinite stops the timer without disposing it; RefreshThumbnail can still fetch
                // in the meantime.
                imageTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void OnInterruptOpDone()
        {
            if (imageTimer != null)
            {
                // Fetching resumes one full interval after the operation ends, not at once.
                imageTimer.Change(intervalMs, intervalMs);
            }
        }

        /// <summary>
        /// Runs on a pool thread; one fetch at a time.
        /// </summary>
        private void FetchImage(object state)
        {
            // Exchange sets the flag and returns its old value in one step, so a second thread
            // that sees 1 leaves; a camera without an address is never fetched.
            if (camera.Info.ipAddr == 0 || Interlocked.Exchange(ref fetching, 1) == 1)
            {
                return;
            }
            Image image = null;
            try
            {
                // When no management password is stored, the request sends "system" instead.
                HttpWebRequest request = HttpClient.CreateRequest("http://" + camera.IpAddressStr + ":" + camera.Info.httpPort + ImagePath,
                    string.IsNullOrEmpty(camera.AdminPassword) ? "system" : camera.AdminPassword, FetchTimeoutMs);
                using (WebResponse response = request.GetResponse())
                using (Stream body = response.GetResponseStream())
                {
                    // The body is copied because the image is decoded from the stream and needs it
                    // open for its whole life, while the response stream is closed at the end of
                    // this block; the copy is rewound to 0 before decoding.
                    MemoryStream copy = new MemoryStream();
                    body.CopyTo(copy);
                    copy.Position = 0;
                    image = Image.FromStream(copy);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged at info level and leaves image null, and that null is
                // still posted, so the tile goes blank.
                Program.logger.Info(camera + ", thumbnail image: " + ex.Message);
            }
            finally
            {
                // The flag is cleared before the image is posted, so the next fetch does not wait
                // for the UI thread.
                Interlocked.Exchange(ref fetching, 0);
            }

            try
            {
                // BeginInvoke needs a window handle; the tile can still be disposed between this
                // check and the call, which the catch below covers.
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(showImageDelegate, image);
                }
            }
            catch (InvalidOperationException)
            {
                // The tile left the view while the image was on its way.
            }
        }

        private void ShowImage(Image img)
        {
            // The replaced image is disposed once it is no longer displayed; this runs on the UI
            // thread, which is the only thread that touches pictureBox.
            Image old = pictureBox.Image;
            pictureBox.Image = img;
            if (old != null)
            {
                old.Dispose();
            }
        }

        private void OnTileMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right click on a tile outside the selection selects it first, so the menu acts
                // on it; one inside the selection keeps the multi-selection.
                if (!view.GetSelectedCameras().Contains(camera))
                {
                    view.OnThumnailClicked(this);
                }
                if (view.ContextMenuStrip != null)
                {
                    // The menu is shown at the cursor in the view's coordinates, so it opens on
                    // the view and not on the tile.
                    view.ContextMenuStrip.Show(view, view.PointToClient(Cursor.Position));
                }
            }
            else
            {
                view.OnThumnailClicked(this);
            }
        }

        private void OnTileMouseHover(object sender, EventArgs e)
        {
            view.OnThumbnailMouseHover(this, camera);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops the timer and removes the callbacks before the control is released.
                StopShowCamImage();
            }
            base.Dispose(disposing);
        }
    }
}
