namespace RalreTra.Setup
{
    partial class frmLicenseManagerSetup
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLicenseManagerSetup));
            this.rblLocal = new System.Windows.Forms.RadioButton();
            this.rblRemote = new System.Windows.Forms.RadioButton();
            this.txtRemoteHost = new System.Windows.Forms.TextBox();
            this.lblRemoteHost = new System.Windows.Forms.Label();
            this.txtRemotePort = new System.Windows.Forms.TextBox();
            this.lblRemotePort = new System.Windows.Forms.Label();
            this.lblLocalPort = new System.Windows.Forms.Label();
            this.txtLocalPort = new System.Windows.Forms.TextBox();
            this.btnTest = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblValidator = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // rblLocal
            // 
            this.rblLocal.AutoSize = true;
            this.rblLocal.Checked = true;
            this.rblLocal.Location = new System.Drawing.Point(13, 32);
            this.rblLocal.Name = "rblLocal";
            this.rblLocal.Size = new System.Drawing.Size(259, 17);
            this.rblLocal.TabIndex = 0;
            this.rblLocal.TabStop = true;
            this.rblLocal.Text = "License Manager is installed on the local machine";
            this.rblLocal.UseVisualStyleBackColor = true;
            this.rblLocal.CheckedChanged += new System.EventHandler(this.rblLocal_CheckedChanged);
            // 
            // rblRemote
            // 
            this.rblRemote.AutoSize = true;
            this.rblRemote.Location = new System.Drawing.Point(13, 90);
            this.rblRemote.Name = "rblRemote";
            this.rblRemote.Size = new System.Drawing.Size(255, 17);
            this.rblRemote.TabIndex = 1;
            this.rblRemote.Text = "License Manager is installed on another machine";
            this.rblRemote.UseVisualStyleBackColor = true;
            this.rblRemote.CheckedChanged += new System.EventHandler(this.rblRemote_CheckedChanged);
            // 
            // txtRemoteHost
            // 
            this.txtRemoteHost.Location = new System.Drawing.Point(121, 113);
            this.txtRemoteHost.Name = "txtRemoteHost";
            this.txtRemoteHost.Size = new System.Drawing.Size(147, 20);
            this.txtRemoteHost.TabIndex = 2;
            // 
            // lblRemoteHost
            // 
            this.lblRemoteHost.AutoSize = true;
            this.lblRemoteHost.Location = new System.Drawing.Point(58, 116);
            this.lblRemoteHost.Name = "lblRemoteHost";
            this.lblRemoteHost.Size = new System.Drawing.Size(32, 13);
            this.lblRemoteHost.TabIndex = 4;
            this.lblRemoteHost.Text = "Host:";
            // 
            // txtRemotePort
            // 
            this.txtRemotePort.Location = new System.Drawing.Point(121, 144);
            this.txtRemotePort.Name = "txtRemotePort";
            this.txtRemotePort.Size = new System.Drawing.Size(147, 20);
            this.txtRemotePort.TabIndex = 3;
            // 
            // lblRemotePort
            // 
            this.lblRemotePort.AutoSize = true;
            this.lblRemotePort.Location = new System.Drawing.Point(58, 144);
            this.lblRemotePort.Name = "lblRemotePort";
            this.lblRemotePort.Size = new System.Drawing.Size(29, 13);
            this.lblRemotePort.TabIndex = 5;
            this.lblRemotePort.Text = "Port:";
            // 
            // lblLocalPort
            // 
            this.lblLocalPort.AutoSize = true;
            this.lblLocalPort.Location = new System.Drawing.Point(58, 64);
            this.lblLocalPort.Name = "lblLocalPort";
            this.lblLocalPort.Size = new System.Drawing.Size(29, 13);
            this.lblLocalPort.TabIndex = 7;
            this.lblLocalPort.Text = "Port:";
            // 
            // txtLocalPort
            // 
            this.txtLocalPort.Location = new System.Drawing.Point(121, 64);
            this.txtLocalPort.Name = "txtLocalPort";
            this.txtLocalPort.Size = new System.Drawing.Size(147, 20);
            this.txtLocalPort.TabIndex = 6;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(15, 218);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(75, 23);
            this.btnTest.TabIndex = 8;
            this.btnTest.Text = "Test";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(197, 218);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 9;
            this.btnClose.Text = "Apply";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblValidator
            // 
            this.lblValidator.AutoSize = true;
            this.lblValidator.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblValidator.ForeColor = System.Drawing.Color.Red;
            this.lblValidator.Location = new System.Drawing.Point(15, 178);
            this.lblValidator.Name = "lblValidator";
            this.lblValidator.Size = new System.Drawing.Size(0, 13);
            this.lblValidator.TabIndex = 10;
            // 
            // frmLicenseManagerSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(294, 251);
            this.Controls.Add(this.lblValidator);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.lblLocalPort);
            this.Controls.Add(this.txtLocalPort);
            this.Controls.Add(this.lblRemotePort);
            this.Controls.Add(this.lblRemoteHost);
            this.Controls.Add(this.txtRemotePort);
            this.Controls.Add(this.txtRemoteHost);
            this.Controls.Add(this.rblRemote);
            this.Controls.Add(this.rblLocal);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLicenseManagerSetup";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RalreTra - License Manager Setup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton rblLocal;
        private System.Windows.Forms.RadioButton rblRemote;
        private System.Windows.Forms.TextBox txtRemoteHost;
        private System.Windows.Forms.Label lblRemoteHost;
        private System.Windows.Forms.TextBox txtRemotePort;
        private System.Windows.Forms.Label lblRemotePort;
        private System.Windows.Forms.Label lblLocalPort;
        private System.Windows.Forms.TextBox txtLocalPort;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Label lblValidator;
    }
}
