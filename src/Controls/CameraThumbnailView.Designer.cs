namespace ObleNex.IQPhoenix.Controls
{
    partial class CameraThumbnailView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CameraThumbnailView));
            this.toolTipCamProperties = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // toolTipCamProperties
            // 
            this.toolTipCamProperties.AutoPopDelay = 5000;
            this.toolTipCamProperties.InitialDelay = 100;
            this.toolTipCamProperties.ReshowDelay = 100;
            this.toolTipCamProperties.ShowAlways = true;
            // 
            // CameraThumbnailView
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Window;
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CameraThumbnailView_MouseClick);
            this.Enter += new System.EventHandler(this.CameraThumbnailView_Enter);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ToolTip toolTipCamProperties;

    }
}
