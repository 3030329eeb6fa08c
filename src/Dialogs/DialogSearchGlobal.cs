/*
 * Validates a start address, an end address and a port typed by the user, then starts a global
 * camera scan through CameraDiscovery and records the range on the owner. The scan reports back on
 * a pool thread. OnSearchDone moves to the owner's thread, hands the cameras to the callback and
 * closes the form. The searching flag is set when a scan starts and cleared when its result is
 * handled, and it tells the closing handler whether a running scan must be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Utils;

namespace ObleNex.IQPhoenix.Dialogs
{
    /// <summary>
    /// Asks an address range, the HTTP port and the management password, then scans the range for
    /// cameras. The cameras found are handed to the callback on the UI thread and the dialog
    /// closes; Cancel stops a running scan.
    /// </summary>
    public class DialogSearchGlobal : Form
    {
        private Label lblStart;
        private TextBox txtStart;
        private Label lblEnd;
        private TextBox txtEnd;
        private Label lblPort;
        private TextBox txtPort;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblStatus;
        private Button btnSearch;
        private Button btnCancel;

        private readonly ProcessCamerasDelegate callback;
        private readonly IQmanager owner;
        private bool searching;

        public DialogSearchGlobal(ProcessCamerasDelegate callback, IQmanager owner)
        {
            this.callback = callback;
            this.owner = owner;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblStart = new Label();
            this.txtStart = new TextBox();
            this.lblEnd = new Label();
            this.txtEnd = new TextBox();
            this.lblPort = new Label();
            this.txtPort = new TextBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.lblStatus = new Label();
            this.btnSearch = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblStart
            // 
            this.lblStart.Location = new Point(12, 15);
            this.lblStart.Size = new Size(130, 20);
            this.lblStart.Name = "lblStart";
            this.lblStart.Text = "Start IP address:";
            // 
            // txtStart
            // 
            this.txtStart.Location = new Point(145, 12);
            this.txtStart.Size = new Size(150, 20);
            this.txtStart.Name = "txtStart";
            this.txtStart.TabIndex = 0;
            // 
            // lblEnd
            // 
            this.lblEnd.Location = new Point(12, 45);
            this.lblEnd.Size = new Size(130, 20);
            this.lblEnd.Name = "lblEnd";
            this.lblEnd.Text = "End IP address:";
            // 
            // txtEnd
            // 
            this.txtEnd.Location = new Point(145, 42);
            this.txtEnd.Size = new Size(150, 20);
            this.txtEnd.Name = "txtEnd";
            this.txtEnd.TabIndex = 1;
            // 
            // lblPort
            // 
            this.lblPort.Location = new Point(12, 75);
            this.lblPort.Size = new Size(130, 20);
            this.lblPort.Name = "lblPort";
            this.lblPort.Text = "HTTP port:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new Point(145, 72);
            this.txtPort.Size = new Size(60, 20);
            this.txtPort.Name = "txtPort";
            this.txtPort.TabIndex = 2;
            this.txtPort.Text = "80";
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new Point(12, 105);
            this.lblPassword.Size = new Size(130, 20);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(145, 102);
            this.txtPassword.Size = new Size(150, 20);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.TabIndex = 3;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new Point(12, 132);
            this.lblStatus.Size = new Size(283, 20);
            this.lblStatus.Name = "lblStatus";
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new Point(139, 158);
            this.btnSearch.Size = new Size(75, 23);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.TabIndex = 4;
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(220, 158);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // DialogSearchGlobal
            // 
            this.AcceptButton = this.btnSearch;
            this.ClientSize = new Size(307, 193);
            this.Controls.Add(this.lblStart);
            this.Controls.Add(this.txtStart);
            this.Controls.Add(this.lblEnd);
            this.Controls.Add(this.txtEnd);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "DialogSearchGlobal";
            this.Text = "Search Global";
            this.FormClosing += new FormClosingEventHandler(this.DialogSearchGlobal_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            // The password is passed untrimmed, so spaces in it are kept.
            string error = StartSearch(txtStart.Text.Trim(), txtEnd.Text.Trim(), txtPort.Text.Trim(), txtPassword.Text);
            lblStatus.ForeColor = error != null ? Color.Red : SystemColors.ControlText;
            lblStatus.Text = error ?? "Searching...";
        }

        /// <summary>
        /// Checks the input and starts the scan; returns why the input was refused, or null.
        /// </summary>
        internal string StartSearch(string startIp, string endIp, string portText, string password)
        {
            int port;
            if (!Regex.IsMatch(startIp, CameraDiscovery.IpRegExPattern))
            {
                return "The start address is not a valid IP address.";
            }
            if (!Regex.IsMatch(endIp, CameraDiscovery.IpRegExPattern))
            {
                return "The end address is not a valid IP address.";
            }
            if (Util.IPStrToHostOrderUInt(endIp) < Util.IPStrToHostOrderUInt(startIp))
            {
                return "The end address is before the start address.";
            }
            // Anything that is not a whole number from 1 to 65535 is refused, for example "0",
            // "70000" or "http".
            if (!int.TryParse(portText, out port) || port <= 0 || port > 65535)
            {
                return "The port must be a number from 1 to 65535.";
            }

            searching = true;
            // The button stays disabled, so it cannot start a second scan, and the form closes
            // when this scan ends.
            btnSearch.Enabled = false;
            owner.SetGlobalSearchRange(startIp, endIp);
            CameraDiscovery.DiscoverGlobalCameras(startIp, endIp, port, password, owner.KnowCamerasInRange, OnSearchDone);
            return null;
        }

        /// <summary>
        /// Called by the discovery on a pool thread.
        /// </summary>
        private void OnSearchDone(List<Camera> cameras)
        {
            owner.BeginInvoke((MethodInvoker)delegate
            {
                // Cleared before Close so that the closing handler does not cancel a scan that has
                // already finished.
                searching = false;
                callback(cameras);
                // Skips Close when the form has already been disposed.
                if (!IsDisposed)
                {
                    Close();
                }
            });
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void DialogSearchGlobal_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (searching)
            {
                CameraDiscovery.CancelGlobalSearch();
            }
        }
    }
}
