/*
 * Builds a modal form that collects new network settings for one or more cameras. The list
 * constructor shows the name, model, MAC, current IP, subnet and gateway of a single camera, or
 * only the count when several cameras are given. The radio buttons call CheckRadioButtonState to
 * enable or disable the address group. OK checks the new IP only in manual mode with one camera.
 * Callers read the entered values through the read-only properties after the dialog closes with
 * OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IPAddressControlLib;
using Utils;

namespace ObleNex.IQPhoenix.Dialogs
{
	public class AssignIPDialog : Form
	{
		#region private data members

        private System.ComponentModel.IContainer components;
		private Label lblMacAddr;
		private Label lblModel;
		private Label lblName;
        private Label label2;
        private Label label4;
        private Label label5;
        private GroupBox grpBoxIPAddr;
        private Button btnCancel;
        private Button btnOK;
        private ErrorProvider errProvider;
        private Label lblCurrentIP;
        private RadioButton radioBtnManual;
        private RadioButton radioBtnDhcp;
        private IPAddressControl ipCtrlNewIP;
        private IPAddressControl ipCtrlGateway;
        private IPAddressControl ipCtrlSubnet;
        private TextBox txtBoxPort;
        private Panel panelMultipleCam;
        private Panel panelSingleCam;
        private Label lblCamCount;

	    /// <summary>
	    /// Set only by the list constructor; btnOK_Click reads its Count, so the dialog expects
	    /// that constructor to have run.
	    /// </summary>
	    private List<Camera> cameras;

		#endregion

		#region Protected methods

        /// <summary>
        /// The ErrorProvider is created with the components container, so disposing the container
        /// releases it as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#endregion

		#region Designer generated code

        /// <summary>
        /// Captions, positions and sizes come from the form's resources through ApplyResources, so
        /// visible text is edited there rather than here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            Label label3;
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AssignIPDialog));
            lblMacAddr = new Label();
            lblModel = new Label();
            label2 = new Label();
            label4 = new Label();
            label5 = new Label();
            grpBoxIPAddr = new GroupBox();
            ipCtrlGateway = new IPAddressControl();
            ipCtrlSubnet = new IPAddressControl();
            ipCtrlNewIP = new IPAddressControl();
            txtBoxPort = new TextBox();
            btnCancel = new Button();
            btnOK = new Button();
            errProvider = new ErrorProvider(components);
            lblCurrentIP = new Label();
            radioBtnDhcp = new RadioButton();
            radioBtnManual = new RadioButton();
            lblName = new Label();
            panelMultipleCam = new Panel();
            lblCamCount = new Label();
            panelSingleCam = new Panel();
            label3 = new Label();
            Label label1 = new Label();
            Label label7 = new Label();
            Label label6 = new Label();
            Label label9 = new Label();
            Label label8 = new Label();
            grpBoxIPAddr.SuspendLayout();
            ((ISupportInitialize)errProvider).BeginInit();
            panelMultipleCam.SuspendLayout();
            panelSingleCam.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // label9
            // 
            resources.ApplyResources(label9, "label9");
            label9.Name = "label9";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // lblMacAddr
            // 
            resources.ApplyResources(lblMacAddr, "lblMacAddr");
            lblMacAddr.Name = "lblMacAddr";
            // 
            // lblModel
            // 
            resources.ApplyResources(lblModel, "lblModel");
            lblModel.Name = "lblModel";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // grpBoxIPAddr
            // 
            grpBoxIPAddr.Controls.Add(ipCtrlGateway);
            grpBoxIPAddr.Controls.Add(ipCtrlSubnet);
            grpBoxIPAddr.Controls.Add(ipCtrlNewIP);
            grpBoxIPAddr.Controls.Add(label4);
            grpBoxIPAddr.Controls.Add(label5);
            grpBoxIPAddr.Controls.Add(label2);
            resources.ApplyResources(grpBoxIPAddr, "grpBoxIPAddr");
            grpBoxIPAddr.Name = "grpBoxIPAddr";
            grpBoxIPAddr.TabStop = false;
            // 
            // ipCtrlGateway
            // 
            ipCtrlGateway.AutoHeight = true;
            ipCtrlGateway.BackColor = SystemColors.Window;
            ipCtrlGateway.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(ipCtrlGateway, "ipCtrlGateway");
            ipCtrlGateway.MinimumSize = new Size(87, 20);
            ipCtrlGateway.Name = "ipCtrlGateway";
            ipCtrlGateway.ReadOnly = false;
            // 
            // ipCtrlSubnet
            // 
            ipCtrlSubnet.AutoHeight = true;
            ipCtrlSubnet.BackColor = SystemColors.Window;
            ipCtrlSubnet.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(ipCtrlSubnet, "ipCtrlSubnet");
            ipCtrlSubnet.MinimumSize = new Size(87, 20);
            ipCtrlSubnet.Name = "ipCtrlSubnet";
            ipCtrlSubnet.ReadOnly = false;
            // 
            // ipCtrlNewIP
            // 
            ipCtrlNewIP.AutoHeight = true;
            ipCtrlNewIP.BackColor = SystemColors.Window;
            ipCtrlNewIP.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(ipCtrlNewIP, "ipCtrlNewIP");
            ipCtrlNewIP.MinimumSize = new Size(87, 20);
            ipCtrlNewIP.Name = "ipCtrlNewIP";
            ipCtrlNewIP.ReadOnly = false;
            // 
            // txtBoxPort
            // 
            resources.ApplyResources(txtBoxPort, "txtBoxPort");
            txtBoxPort.Name = "txtBoxPort";
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(btnOK, "btnOK");
            btnOK.Name = "btnOK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            // 
            // errProvider
            // 
            errProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errProvider.ContainerControl = this;
            // 
            // lblCurrentIP
            // 
            resources.ApplyResources(lblCurrentIP, "lblCurrentIP");
            lblCurrentIP.Name = "lblCurrentIP";
            // 
            // radioBtnDhcp
            // 
            resources.ApplyResources(radioBtnDhcp, "radioBtnDhcp");
            radioBtnDhcp.Name = "radioBtnDhcp";
            radioBtnDhcp.TabStop = true;
            radioBtnDhcp.UseVisualStyleBackColor = true;
            radioBtnDhcp.Click += new EventHandler(radioBtn_CheckedChanged);
            // 
            // radioBtnManual
            // 
            resources.ApplyResources(radioBtnManual, "radioBtnManual");
            radioBtnManual.Name = "radioBtnManual";
            radioBtnManual.TabStop = true;
            radioBtnManual.UseVisualStyleBackColor = true;
            radioBtnManual.CheckedChanged += new EventHandler(radioBtn_CheckedChanged);
            // 
            // lblName
            // 
            resources.ApplyResources(lblName, "lblName");
            lblName.Name = "lblName";
            // 
            // panelMultipleCam
            // 
            panelMultipleCam.Controls.Add(label9);
            panelMultipleCam.Controls.Add(lblCamCount);
            resources.ApplyResources(panelMultipleCam, "panelMultipleCam");
            panelMultipleCam.Name = "panelMultipleCam";
            // 
            // lblCamCount
            // 
            resources.ApplyResources(lblCamCount, "lblCamCount");
            lblCamCount.Name = "lblCamCount";
            // 
            // panelSingleCam
            // 
            panelSingleCam.Controls.Add(lblName);
            panelSingleCam.Controls.Add(label6);
            panelSingleCam.Controls.Add(lblCurrentIP);
            panelSingleCam.Controls.Add(label7);
            panelSingleCam.Controls.Add(lblMacAddr);
            panelSingleCam.Controls.Add(label3);
            panelSingleCam.Controls.Add(lblModel);
            panelSingleCam.Controls.Add(label1);
            resources.ApplyResources(panelSingleCam, "panelSingleCam");
            panelSingleCam.Name = "panelSingleCam";
            // 
            // AssignIPDialog
            // 
            this.AcceptButton = btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(panelMultipleCam);
            this.Controls.Add(panelSingleCam);
            this.Controls.Add(txtBoxPort);
            this.Controls.Add(label8);
            this.Controls.Add(radioBtnManual);
            this.Controls.Add(radioBtnDhcp);
            this.Controls.Add(btnCancel);
            this.Controls.Add(btnOK);
            this.Controls.Add(grpBoxIPAddr);
            this.Name = "AssignIPDialog";
            grpBoxIPAddr.ResumeLayout(false);
            grpBoxIPAddr.PerformLayout();
            ((ISupportInitialize)errProvider).EndInit();
            panelMultipleCam.ResumeLayout(false);
            panelMultipleCam.PerformLayout();
            panelSingleCam.ResumeLayout(false);
            panelSingleCam.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		#endregion

		#region Public methods 

		#region Constructors

        /// <summary>
        /// Only builds the controls; the camera list stays null until the list constructor assigns
        /// it.
        /// </summary>
        public AssignIPDialog()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Constructs the dialog for the given cameras.
		/// </summary>
		/// <param name="cameras">List of cameras for which we need to assign an IP address.</param>
		public AssignIPDialog(List<Camera> cameras) : this()
		{
		    this.cameras = cameras;
		    // Any count other than one, zero included, takes the multi-camera branch and only
		    // shows the number.
		    if (cameras.Count == 1)
		    {
                panelSingleCam.BringToFront();
		        lblName.Text    = cameras[0].Info.name;
		        lblModel.Text   = cameras[0].Info.product;
		        lblMacAddr.Text = cameras[0].MacAddr;
		        lblCurrentIP.Text = Util.GetIPStringFromNetworkOrder(cameras[0].Info.ipAddr);
		        // Both radios are set from the same test, so exactly one is checked: a bootFlags
		        // of 0 selects manual, and 1 selects DHCP.
		        radioBtnDhcp.Checked = cameras[0].Info.bootFlags > 0;
                radioBtnManual.Checked = cameras[0].Info.bootFlags <= 0;
                // The subnet and gateway are prefilled from the camera, while the new IP field
                // starts empty.
                ipCtrlSubnet.Text = Util.GetIPStringFromNetworkOrder(cameras[0].Info.subnet);
                ipCtrlGateway.Text = Util.GetIPStringFromNetworkOrder(cameras[0].Info.gateway);
		    }
		    else
		    {
                panelMultipleCam.BringToFront();
		        lblCamCount.Text = cameras.Count.ToString();
                radioBtnManual.Text = "Start with the following IP address";
		    }
            // Brings the IP group into line with the initial radio choice; if neither radio is
            // checked, nothing changes.
            CheckRadioButtonState();
		}

		#endregion
		
		#endregion

		#region Event handlers

	    private void btnOK_Click(object sender, EventArgs e) 
		{
		    // DHCP mode, or more than one camera, accepts the input with no checks at all.
		    if(radioBtnManual.Checked && cameras.Count == 1)
		    {
                // A case-insensitive text comparison, so an entry equal to the current address is
                // refused. Returning without setting DialogResult keeps the modal dialog open.
                if (String.Compare(ipCtrlNewIP.Text, cameras[0].IpAddressStr, true) == 0)
                {
                    MessageBox.Show("Please enter an IP that is different from the camera's existing IP.", "Duplicate IP", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    ipCtrlNewIP.Clear();
	                ipCtrlNewIP.SetFieldFocus(0);
                    return;
                }
                else if(CamOps.AssignIPAddress.IsIpTaken(ipCtrlNewIP.Text, cameras[0]))
                {
                    MessageBox.Show("The IP address you entered is already taken. Please enter a different one.", "Duplicate IP", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    ipCtrlNewIP.Clear();
                    ipCtrlNewIP.SetFieldFocus(0);
                    return;
                }
                // Assigning DialogResult closes the modal dialog and hands the result back to the
                // caller.
                this.DialogResult = DialogResult.OK;
		    }
		    else
                this.DialogResult = DialogResult.OK;
		}

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

	    private void radioBtn_CheckedChanged(object sender, EventArgs e) 
		{
			CheckRadioButtonState();
        }

        /// <summary>
        /// DHCP disables the address group and clears any error shown on the control held in
        /// errProvider.Tag; manual enables the group and moves the caret to the first octet.
        /// </summary>
        private void CheckRadioButtonState() 
		{
			if (this.radioBtnDhcp.Checked == true) 
			{
				grpBoxIPAddr.Enabled = false;
				btnOK.Enabled = true;
				
				if (errProvider != null && errProvider.Tag != null) 
				{
					errProvider.SetError((Control)errProvider.Tag, "");
				}
			}
			else if (radioBtnManual.Checked == true) 
			{
				grpBoxIPAddr.Enabled = true;
                ipCtrlNewIP.Focus();
				ipCtrlNewIP.SetFieldFocus(0);
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// The port to be used while communicating with the camera.
		/// </summary>
		public string PortStr
		{
			// Raw text with no validation; the caller must parse it.
			get 
			{
                return txtBoxPort.Text;
			}
		}
		
		/// <summary>
		/// The gateway address to be set on the camera, in the form 'xxx.xxx.xxx.xxx'.
		/// </summary>
		public string GatewayStr
		{
			get 
			{
                return ipCtrlGateway.Text;
			}
		}

        /// <summary>
        /// The address to be set on the camera, in the form 'xxx.xxx.xxx.xxx'.
        /// </summary>
        public string NewIPStr
        {
			get 
			{
				return ipCtrlNewIP.Text;
			}
		}

		/// <summary>
		/// The subnet mask to be set on the camera, in the form 'xxx.xxx.xxx.xxx'.
		/// </summary>
		public string SubnetStr
		{
			get 
			{
                return ipCtrlSubnet.Text;
			}
		}

		/// <summary>
		/// Determines whether the "DHCP is enabled" radio button has been checked by the user.
		/// True if the button checked, false if it is unchecked.
		/// </summary>
		public bool Dhcp  
		{
			// The DHCP radio's checked state; it is false in multi-camera mode when neither radio
			// was chosen.
			get 
			{
				return radioBtnDhcp.Checked;
			}
		}

		#endregion
	}
}
