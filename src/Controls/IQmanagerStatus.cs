/*
 * Provides a status strip with a text label and a marquee progress bar that background threads can
 * also update. Each update method checks InvokeRequired and, off the UI thread, re-invokes itself
 * through a cached delegate so the work runs on the UI thread. The progress value sets the marquee
 * speed, whether the bar is visible, and the parent's cursor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObleNex.IQPhoenix.Controls
{
    public class IQmanagerStatus : StatusStrip
    {
        public IQmanagerStatus()
        {
            this.InitializeComponent();
            // The delegates are built once here and reused for every cross-thread call; each one
            // points back to its own method, so the marshalled call takes the else branch.
            showStatusTextDelegate = new ShowStatusTextDelegate(ShowStatusText);
            setProgressBarMaximumDelegate = new SetProgressBarMaximumDelegate(SetProgressBarMaximum);
            showProgressDelegate = new ShowProgressDelegate(ShowProgress);
        }

        internal void ShowStatusText(string status)
        {
            if (this.InvokeRequired)
            {
                // Invoke is synchronous, so the calling thread waits until the label has been
                // updated.
                this.Invoke(showStatusTextDelegate, status);
            }
            else
            {
                statusText.Text = status;
            }
        }

        internal void SetProgressBarMaximum(int maximum)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(setProgressBarMaximumDelegate, maximum);
            }
            else
            {
                statusProgressBar.Maximum = maximum;
            }
        }

        internal void ShowProgress(int progress)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(showProgressDelegate, progress);
            }
            else
            {
                // Negative values are clamped to 0. For example, 100 gives speed 100, a visible
                // bar and the wait cursor, while 0 or -5 gives speed 0, a hidden bar and the
                // default cursor.
                statusProgressBar.MarqueeAnimationSpeed = progress >= 0 ? progress : 0;
                statusProgressBar.Visible = (progress > 0);
                if (progress > 0)
                {
                    // The cursor is set on the containing control, so this relies on the strip
                    // having a parent.
                    this.Parent.Cursor = Cursors.WaitCursor;
                }
                else
                {
                    this.Parent.Cursor = Cursors.Default;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The bar starts hidden in marquee style with speed 0, so nothing moves until ShowProgress
        /// is given a positive value.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusText = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.SuspendLayout();
            // 
            // statusText
            // 
            this.statusText.Name = "statusText";
            this.statusText.Size = new System.Drawing.Size(0, 17);
            // 
            // statusProgressBar
            // 
            this.statusProgressBar.MarqueeAnimationSpeed = 0;
            this.statusProgressBar.Name = "statusProgressBar";
            this.statusProgressBar.Size = new System.Drawing.Size(120, 16);
            this.statusProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.statusProgressBar.Visible = false;
            // 
            // IQmanagerStatus
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusText,
            this.statusProgressBar});
            this.ResumeLayout(false);

        }

        #region Private Fields

        private delegate void ShowStatusTextDelegate(string statusText);
        private delegate void SetProgressBarMaximumDelegate(int maximum);
        private delegate void ShowProgressDelegate(int progress);

        private ShowStatusTextDelegate showStatusTextDelegate;
        private SetProgressBarMaximumDelegate setProgressBarMaximumDelegate;
        private ShowProgressDelegate showProgressDelegate;

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripStatusLabel statusText;
        private System.Windows.Forms.ToolStripProgressBar statusProgressBar;

    }
}
