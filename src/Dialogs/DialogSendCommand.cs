/*
 * Echoes each command into the response box and sends it, with a trailing carriage return, through
 * IQDeviceApi on the camera's handle. It then reads the reply into a fixed-size buffer and appends
 * it with normalised line breaks.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using IQDeviceDll;

namespace ObleNex.IQPhoenix.Dialogs
{
    /// <summary>
    /// Sends command lines to a logged-in camera through the device library and shows what the
    /// camera answers.
    /// </summary>
    public class DialogSendCommand : Form
    {
        private const int ResponseBufferSize = 8192;

        private Label lblCommand;
        private TextBox txtCommand;
        private Button btnSend;
        private TextBox txtResponse;
        private Button btnClose;
        private readonly Camera camera;

        public DialogSendCommand(Camera camera)
        {
            this.camera = camera;
            InitializeComponent();
            this.Text = "Send Command - " + camera;
        }

        private void InitializeComponent()
        {
            this.lblCommand = new Label();
            this.txtCommand = new TextBox();
            this.btnSend = new Button();
            this.txtResponse = new TextBox();
            this.btnClose = new Button();
            this.SuspendLayout();
            // 
            // lblCommand
            // 
            this.lblCommand.Location = new Point(12, 15);
            this.lblCommand.Size = new Size(70, 20);
            this.lblCommand.Name = "lblCommand";
            this.lblCommand.Text = "Command:";
            // 
            // txtCommand
            // 
            this.txtCommand.Location = new Point(85, 12);
            this.txtCommand.Size = new Size(340, 20);
            this.txtCommand.Name = "txtCommand";
            this.txtCommand.TabIndex = 0;
            // 
            // btnSend
            // 
            this.btnSend.Location = new Point(431, 10);
            this.btnSend.Size = new Size(75, 23);
            this.btnSend.Name = "btnSend";
            this.btnSend.TabIndex = 1;
            this.btnSend.Text = "Send";
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            // 
            // txtResponse
            // 
            this.txtResponse.Location = new Point(12, 42);
            this.txtResponse.Multiline = true;
            this.txtResponse.ReadOnly = true;
            this.txtResponse.ScrollBars = ScrollBars.Vertical;
            this.txtResponse.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.txtResponse.Size = new Size(494, 250);
            this.txtResponse.Name = "txtResponse";
            this.txtResponse.TabIndex = 2;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(431, 300);
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Name = "btnClose";
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            // 
            // DialogSendCommand
            // 
            this.AcceptButton = this.btnSend;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(518, 335);
            this.Controls.Add(this.lblCommand);
            this.Controls.Add(this.txtCommand);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.txtResponse);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "DialogSendCommand";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            string command = txtCommand.Text.Trim();
            if (command.Length == 0)
            {
                return;
            }
            txtResponse.AppendText("> " + command + Environment.NewLine);
            if (IQDeviceApi.SendCommand(camera.Handle, command + "\r") != ERROR_CODE.SUCCESS)
            {
                txtResponse.AppendText("Sending the command failed." + Environment.NewLine);
                return;
            }
            StringBuilder response = new StringBuilder(ResponseBufferSize);
            // Passed by reference, starting at the buffer's capacity of ResponseBufferSize
            // characters.
            uint length = ResponseBufferSize;
            IQDeviceApi.GetResponse(camera.Handle, "Local_", response, ref length, 10);
            // CRLF is first folded to LF so that both line endings become a single
            // Environment.NewLine; for example, "a\r\nb\nc" shows as a, b and c on three lines.
            txtResponse.AppendText(response.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine) + Environment.NewLine);
            // Selected so that the next command typed replaces this one.
            txtCommand.SelectAll();
        }
    }
}
