/*
 * A fixed About box showing the product name and version, closed by OK, Enter or Escape.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ObleNex.IQPhoenix.Dialogs
{
    /// <summary>
    /// The Help > About box: the program's name and version.
    /// </summary>
    public class DialogAbout : Form
    {
        private Label lblProduct;
        private Label lblVersion;
        private Button btnOK;

        public DialogAbout()
        {
            InitializeComponent();
            this.lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        private void InitializeComponent()
        {
            this.lblProduct = new Label();
            this.lblVersion = new Label();
            this.btnOK = new Button();
            this.SuspendLayout();
            // 
            // lblProduct
            // 
            this.lblProduct.Font = new Font(FontFamily.GenericSansSerif, 12F, FontStyle.Bold);
            this.lblProduct.Location = new Point(12, 15);
            this.lblProduct.Size = new Size(260, 25);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Text = "IQmanager";
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new Point(12, 45);
            this.lblVersion.Size = new Size(260, 20);
            this.lblVersion.Name = "lblVersion";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(197, 75);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            // 
            // DialogAbout
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(284, 110);
            this.Controls.Add(this.lblProduct);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Name = "DialogAbout";
            this.Text = "About IQmanager";
            this.ResumeLayout(false);
        }
    }
}
