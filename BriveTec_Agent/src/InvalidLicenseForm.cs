/*
 * Tells the user the license is expired or invalid, in a borderless panel whose word "here" links
 * to the login address from LicenceValidation. The constructor lays out the controls, builds the
 * text with GetInvalidMessage and passes it to SetLabelText to place the link. Clicks go to the
 * hosting Agent: the link to LaunchURL, Close to HideWindow and Change License to
 * ShowChangeLicense, so ParentForm must be an Agent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;


namespace BriveTec
{
    class InvalidLicenseForm : Form
    {
        #region Private variables

        private System.ComponentModel.IContainer components = null;
        private Panel pnlButtonGroup1;
        private Button CloseBtn;
        private Button btnGetNewLicense;
        private Button btnChangeLicense;
        private LinkLabel sm2Message;

        #endregion

        #region Class functions

        public InvalidLicenseForm()
        {
            InitializeComponent();

            using (LicenceValidation lc = new LicenceValidation())
            {
                SetLabelText(GetInvalidMessage(), "here", lc.SM2UserLogin);
            }
        }

        private string GetInvalidMessage()
        {
            StringBuilder strNotice = new StringBuilder();
            strNotice.AppendLine();
            strNotice.AppendLine("Your license has expired or is invalid");
            strNotice.AppendLine();
            // Append with no line break keeps this sentence and the next on one line, so the label
            // wraps them as one paragraph.
            strNotice.Append("Your computer may not be protected from IT security threats. ");
            strNotice.AppendLine("Please click here to manage your licenses and invite a friend to the service.");
            strNotice.AppendLine();

            return strNotice.ToString();
        }

        /// <summary>
        /// Clears old links, sets the text and links only the first occurrence of _linkText. A null
        /// link text, no match or a match at index 0 leaves the label unlinked.
        /// </summary>
        private void SetLabelText(string _text, string _linkText, object _linkData)
        {
            this.sm2Message.Links.Clear();

            this.sm2Message.Text = _text;

            if (_linkText != null)
            {
                if (_text.IndexOf(_linkText) > 0)
                {
                    this.sm2Message.Links.Add(_text.IndexOf(_linkText), _linkText.Length, _linkData);
                }

            }
        }
        #endregion

        #region Events

        private void sm2Message_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ((Agent)this.ParentForm).LaunchURL(e.Link.LinkData.ToString());
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            ((Agent)this.ParentForm).HideWindow();
        }

        private void btnChangeLicense_Click(object sender, EventArgs e)
        {
            ((Agent)this.ParentForm).ShowChangeLicense();
        }

        #endregion

        #region Component Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Child order drives docking here: adding sm2Message before the bottom-docked panel lets
        /// the panel claim its 43 pixels first.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlButtonGroup1 = new System.Windows.Forms.Panel();            
            this.CloseBtn = new System.Windows.Forms.Button();
            this.btnGetNewLicense = new System.Windows.Forms.Button();
            this.btnChangeLicense = new System.Windows.Forms.Button();            
            this.sm2Message = new System.Windows.Forms.LinkLabel();
            this.pnlButtonGroup1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtonGroup1
            // 
            this.pnlButtonGroup1.Controls.Add(this.CloseBtn);
            this.pnlButtonGroup1.Controls.Add(this.btnGetNewLicense);
            this.pnlButtonGroup1.Controls.Add(this.btnChangeLicense);
            this.pnlButtonGroup1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtonGroup1.Location = new System.Drawing.Point(0, 230);
            this.pnlButtonGroup1.Name = "pnlButtonGroup1";
            this.pnlButtonGroup1.Size = new System.Drawing.Size(372, 43);
            this.pnlButtonGroup1.TabIndex = 5;
            // 
            // CloseBtn
            // 
            this.CloseBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CloseBtn.BackColor = System.Drawing.Color.DarkBlue;
            this.CloseBtn.ForeColor = System.Drawing.Color.White;
            this.CloseBtn.Location = new System.Drawing.Point(200, 4);
            this.CloseBtn.Margin = new System.Windows.Forms.Padding(4);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new System.Drawing.Size(90, 30);
            this.CloseBtn.TabIndex = 7;
            this.CloseBtn.Text = "&Close";
            this.CloseBtn.UseVisualStyleBackColor = false;
            this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
            // 
            // btnGetNewLicense
            // 
            this.btnGetNewLicense.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnGetNewLicense.BackColor = System.Drawing.Color.DarkBlue;
            this.btnGetNewLicense.ForeColor = System.Drawing.Color.White;
            this.btnGetNewLicense.Location = new System.Drawing.Point(136, 50);
            this.btnGetNewLicense.Margin = new System.Windows.Forms.Padding(4);
            this.btnGetNewLicense.Name = "btnGetNewLicense";
            this.btnGetNewLicense.Size = new System.Drawing.Size(124, 30);
            this.btnGetNewLicense.TabIndex = 6;
            this.btnGetNewLicense.Text = "&Get New License";
            this.btnGetNewLicense.UseVisualStyleBackColor = false;
            // 
            // btnChangeLicense
            // 
            this.btnChangeLicense.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnChangeLicense.BackColor = System.Drawing.Color.DarkBlue;
            this.btnChangeLicense.ForeColor = System.Drawing.Color.White;
            this.btnChangeLicense.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChangeLicense.Location = new System.Drawing.Point(76, 4);
            this.btnChangeLicense.Margin = new System.Windows.Forms.Padding(4);
            this.btnChangeLicense.Name = "btnChangeLicense";
            this.btnChangeLicense.Size = new System.Drawing.Size(116, 30);
            this.btnChangeLicense.TabIndex = 5;
            this.btnChangeLicense.Text = "&Change License";
            this.btnChangeLicense.UseVisualStyleBackColor = false;
            this.btnChangeLicense.Click += new System.EventHandler(this.btnChangeLicense_Click);
            // 
            // sm2Message
            // 
            this.sm2Message.BackColor = System.Drawing.Color.Transparent;
            this.sm2Message.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sm2Message.Location = new System.Drawing.Point(0, 0);
            this.sm2Message.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.sm2Message.Name = "sm2Message";
            this.sm2Message.Padding = new System.Windows.Forms.Padding(24, 0, 24, 0);
            this.sm2Message.Size = new System.Drawing.Size(372, 230);
            this.sm2Message.TabIndex = 6;
            this.sm2Message.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.sm2Message.UseMnemonic = false;
            this.sm2Message.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.sm2Message_LinkClicked);
            // 
            // InvalidLicenseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(372, 273);
            this.ControlBox = false;
            this.Controls.Add(this.sm2Message);            
            this.Controls.Add(this.pnlButtonGroup1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "InvalidLicenseForm";
            this.pnlButtonGroup1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
