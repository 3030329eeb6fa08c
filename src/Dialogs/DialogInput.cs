/*
 * Builds one label and text box per caption from optional initial values and password flags, and
 * closes with OK only once the validator accepts the values that Values returns; Cancel closes
 * without validating.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObleNex.IQPhoenix.Dialogs
{
    /// <summary>
    /// A small dialog that asks for one or more text values, one labelled box each. OK is refused,
    /// with the reason shown, while the validator returns an error text.
    /// </summary>
    public class DialogInput : Form
    {
        /// <summary>
        /// Parallel arrays with one entry per caption, indexed by value position.
        /// </summary>
        private Label[] labels;
        private TextBox[] textBoxes;
        private Label lblError;
        private Button btnOK;
        private Button btnCancel;
        private readonly Func<string[], string> validator;

        /// <param name="captions">One caption per value.</param>
        /// <param name="values">Initial values, or null.</param>
        /// <param name="masked">Which values are passwords, or null.</param>
        /// <param name="validator">Returns the error text for the values, or null when they are valid.</param>
        public DialogInput(string title, string[] captions, string[] values, bool[] masked, Func<string[], string> validator)
        {
            this.validator = validator;
            InitializeComponent(captions.Length);
            this.Text = title;
            for (int i = 0; i < captions.Length; i++)
            {
                labels[i].Text = captions[i];
                // values and masked, when given, need at least as many entries as captions, or
                // indexing them throws.
                textBoxes[i].Text = values != null ? values[i] : string.Empty;
                textBoxes[i].UseSystemPasswordChar = masked != null && masked[i];
            }
        }

        /// <summary>
        /// The values as typed; all but passwords are trimmed.
        /// </summary>
        public string[] Values
        {
            get
            {
                string[] result = new string[textBoxes.Length];
                for (int i = 0; i < textBoxes.Length; i++)
                {
                    // Password text is kept as typed, spaces included, and the validator sees
                    // these same values.
                    result[i] = textBoxes[i].UseSystemPasswordChar ? textBoxes[i].Text : textBoxes[i].Text.Trim();
                }
                return result;
            }
        }

        /// <summary>
        /// Rows sit 30 pixels apart: with two captions the error label is at y 75, the buttons at y
        /// 100, and the client area is 135 high.
        /// </summary>
        private void InitializeComponent(int count)
        {
            this.labels = new Label[count];
            this.textBoxes = new TextBox[count];
            this.lblError = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            for (int i = 0; i < count; i++)
            {
                this.labels[i] = new Label();
                this.labels[i].Location = new Point(12, 15 + i * 30);
                this.labels[i].Size = new Size(130, 20);
                this.labels[i].Name = "label" + i;
                this.textBoxes[i] = new TextBox();
                this.textBoxes[i].Location = new Point(145, 12 + i * 30);
                this.textBoxes[i].Size = new Size(200, 20);
                this.textBoxes[i].Name = "textBox" + i;
                this.textBoxes[i].TabIndex = i;
                this.Controls.Add(this.labels[i]);
                this.Controls.Add(this.textBoxes[i]);
            }
            // 
            // lblError
            // 
            this.lblError.ForeColor = Color.Red;
            this.lblError.Location = new Point(12, 15 + count * 30);
            this.lblError.Size = new Size(333, 20);
            this.lblError.Name = "lblError";
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(189, 40 + count * 30);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = count;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(270, 40 + count * 30);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = count + 1;
            this.btnCancel.Text = "Cancel";
            // 
            // DialogInput
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(357, 75 + count * 30);
            this.Controls.Add(this.lblError);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "DialogInput";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// btnOK carries no DialogResult, so the form stays open until this sets OK, which needs
        /// either no validator or a null error from it.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            string error = validator != null ? validator(Values) : null;
            if (error != null)
            {
                lblError.Text = error;
                return;
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
