/*
 * Confirms a valid license in a borderless panel with no icon and no taskbar entry, whose word
 * "here" links to the login address from LicenceValidation. The constructor lays out the controls,
 * then GetValidMessage and SetLabelText fill the label and place the link. The link calls the
 * hosting Agent's LaunchURL and OK calls its HideWindow, so ParentForm must be an Agent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

namespace BriveTec
{
    class ValidLicenseForm : Form
    {
        #region Private variables

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Class methods

        /// <summary>
        /// Protected overridden Dispose method which allows the classes IComponent to
        /// properly dispose of its resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adding the Fill label before the Bottom panel makes the panel dock first, leaving the
        /// label 230 of the 273 client pixels.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlButtonGroup2 = new System.Windows.Forms.Panel();            
            this.btnOK = new System.Windows.Forms.Button();            
            this.sm2Message = new System.Windows.Forms.LinkLabel();
            this.pnlButtonGroup2.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtonGroup2
            // 
            this.pnlButtonGroup2.Controls.Add(this.btnOK);
            this.pnlButtonGroup2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtonGroup2.Location = new System.Drawing.Point(0, 230);
            this.pnlButtonGroup2.Name = "pnlButtonGroup2";
            this.pnlButtonGroup2.Size = new System.Drawing.Size(356, 43);
            this.pnlButtonGroup2.TabIndex = 6;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnOK.BackColor = System.Drawing.Color.DarkBlue;
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Location = new System.Drawing.Point(123, 9);
            this.btnOK.Margin = new System.Windows.Forms.Padding(4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(110, 30);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // sm2Message
            // 
            this.sm2Message.BackColor = System.Drawing.Color.Transparent;
            this.sm2Message.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sm2Message.Location = new System.Drawing.Point(0, 0);
            this.sm2Message.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.sm2Message.Name = "sm2Message";
            this.sm2Message.Padding = new System.Windows.Forms.Padding(24, 0, 24, 0);
            this.sm2Message.Size = new System.Drawing.Size(356, 230);
            this.sm2Message.TabIndex = 8;
            this.sm2Message.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.sm2Message.UseMnemonic = false;
            this.sm2Message.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.sm2Message_LinkClicked);
            // 
            // ValidLicenseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(356, 273);
            this.ControlBox = false;            
            this.Controls.Add(this.sm2Message);            
            this.Controls.Add(this.pnlButtonGroup2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ValidLicenseForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.pnlButtonGroup2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Variables

        private Panel pnlButtonGroup2;
        private Button btnOK;
        private LinkLabel sm2Message;

        #endregion

        #region Events

        public ValidLicenseForm()
        {
            InitializeComponent();

            using (LicenceValidation lc = new LicenceValidation())
            {
                SetLabelText(GetValidMessage(), "here", lc.SM2UserLogin);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            ((Agent)this.ParentForm).HideWindow();
        }

        /// <summary>
        /// Only the first occurrence of _linkText becomes a link. A null link text, no match or a
        /// match at index 0 leaves the text plain; here "here" first appears in the last sentence.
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

        #region Member functions

        private string GetValidMessage()
        {
            StringBuilder strNotice = new StringBuilder();
            strNotice.AppendLine();
            strNotice.AppendLine("Your license is valid");
            strNotice.AppendLine();
            strNotice.AppendLine("Trend Micro OfficeScan is operational and protecting your computer from IT security threats");
            strNotice.AppendLine();
            strNotice.AppendLine("Click here to manage your licenses and invite a friend to the service.");
            strNotice.AppendLine();

            return strNotice.ToString();
        }

        /// <summary>
        /// LinkData is the address captured in the constructor, and ToString turns it back into the
        /// string passed to LaunchURL.
        /// </summary>
        private void sm2Message_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ((Agent)this.ParentForm).LaunchURL(e.Link.LinkData.ToString());
        }

        #endregion
    }
}
