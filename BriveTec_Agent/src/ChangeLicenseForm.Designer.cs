namespace BriveTec {
    partial class ChangeLicenseForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.ChangeLicenseSplitPanel = new System.Windows.Forms.SplitContainer();
            this.txtLicenseKey1 = new System.Windows.Forms.TextBox();
            this.EnterLicenseLabel = new System.Windows.Forms.Label();
            this.CloseBtn = new System.Windows.Forms.Button();
            this.btnChangeLicense = new System.Windows.Forms.Button();
            this.ChangeLicenseSplitPanel.Panel1.SuspendLayout();
            this.ChangeLicenseSplitPanel.Panel2.SuspendLayout();
            this.ChangeLicenseSplitPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ChangeLicenseSplitPanel
            // 
            this.ChangeLicenseSplitPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ChangeLicenseSplitPanel.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.ChangeLicenseSplitPanel.IsSplitterFixed = true;
            this.ChangeLicenseSplitPanel.Location = new System.Drawing.Point(0, 0);
            this.ChangeLicenseSplitPanel.Name = "ChangeLicenseSplitPanel";
            this.ChangeLicenseSplitPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // ChangeLicenseSplitPanel.Panel1
            // 
            this.ChangeLicenseSplitPanel.Panel1.Controls.Add(this.txtLicenseKey1);
            this.ChangeLicenseSplitPanel.Panel1.Controls.Add(this.EnterLicenseLabel);
            // 
            // ChangeLicenseSplitPanel.Panel2
            // 
            this.ChangeLicenseSplitPanel.Panel2.Controls.Add(this.CloseBtn);
            this.ChangeLicenseSplitPanel.Panel2.Controls.Add(this.btnChangeLicense);
            this.ChangeLicenseSplitPanel.Size = new System.Drawing.Size(330, 137);
            this.ChangeLicenseSplitPanel.SplitterDistance = 76;
            this.ChangeLicenseSplitPanel.TabIndex = 0;
            // 
            // txtLicenseKey1
            // 
            this.txtLicenseKey1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.txtLicenseKey1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtLicenseKey1.Location = new System.Drawing.Point(56, 29);
            this.txtLicenseKey1.MaxLength = 30;
            this.txtLicenseKey1.Name = "txtLicenseKey1";
            this.txtLicenseKey1.Size = new System.Drawing.Size(214, 20);
            this.txtLicenseKey1.TabIndex = 0;
            this.txtLicenseKey1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.txtLicenseKey1_MouseClick);
            this.txtLicenseKey1.Enter += new System.EventHandler(this.txtLicenseKey1_Enter);
            // 
            // EnterLicenseLabel
            // 
            this.EnterLicenseLabel.AutoSize = true;
            this.EnterLicenseLabel.Location = new System.Drawing.Point(53, 13);
            this.EnterLicenseLabel.Name = "EnterLicenseLabel";
            this.EnterLicenseLabel.Size = new System.Drawing.Size(147, 13);
            this.EnterLicenseLabel.TabIndex = 0;
            this.EnterLicenseLabel.Text = "Please enter the new License";
            // 
            // CloseBtn
            // 
            this.CloseBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CloseBtn.BackColor = System.Drawing.Color.DarkBlue;
            this.CloseBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseBtn.ForeColor = System.Drawing.Color.White;
            this.CloseBtn.Location = new System.Drawing.Point(180, 15);
            this.CloseBtn.Margin = new System.Windows.Forms.Padding(4);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new System.Drawing.Size(90, 30);
            this.CloseBtn.TabIndex = 2;
            this.CloseBtn.Text = "&Close";
            this.CloseBtn.UseVisualStyleBackColor = false;
            this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
            // 
            // btnChangeLicense
            // 
            this.btnChangeLicense.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnChangeLicense.BackColor = System.Drawing.Color.DarkBlue;
            this.btnChangeLicense.ForeColor = System.Drawing.Color.White;
            this.btnChangeLicense.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChangeLicense.Location = new System.Drawing.Point(56, 15);
            this.btnChangeLicense.Margin = new System.Windows.Forms.Padding(4);
            this.btnChangeLicense.Name = "btnChangeLicense";
            this.btnChangeLicense.Size = new System.Drawing.Size(116, 30);
            this.btnChangeLicense.TabIndex = 1;
            this.btnChangeLicense.Text = "&Update License";
            this.btnChangeLicense.UseVisualStyleBackColor = false;
            this.btnChangeLicense.Click += new System.EventHandler(this.btnChangeLicense_Click);
            // 
            // ChangeLicenseForm
            // 
            this.AcceptButton = this.btnChangeLicense;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.CloseBtn;
            this.ClientSize = new System.Drawing.Size(330, 137);
            this.ControlBox = false;
            this.Controls.Add(this.ChangeLicenseSplitPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ChangeLicenseForm";
            this.ChangeLicenseSplitPanel.Panel1.ResumeLayout(false);
            this.ChangeLicenseSplitPanel.Panel1.PerformLayout();
            this.ChangeLicenseSplitPanel.Panel2.ResumeLayout(false);
            this.ChangeLicenseSplitPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer ChangeLicenseSplitPanel;
        private System.Windows.Forms.Button CloseBtn;
        private System.Windows.Forms.Button btnChangeLicense;
        private System.Windows.Forms.Label EnterLicenseLabel;
        private System.Windows.Forms.TextBox txtLicenseKey1;

    }
}
