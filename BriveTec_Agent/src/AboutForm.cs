/*
 * Shows a borderless about panel with the running assembly's version and a link to the login
 * address taken from LicenceValidation. The constructor builds the controls, composes the text
 * with GetAboutMessage and hands it to SetLabelText, which turns the first "here" into a link
 * carrying that address. Both handlers cast ParentForm to Agent, so the form must be hosted inside
 * an Agent. A link click goes to its LaunchURL, and OK returns the host to its previousForm.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Text;


namespace BriveTec
{
    public class AboutForm : Form
    {
        #region Private variables

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Class functions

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

        private void InitializeComponent()
        {
            this.pnlButtonGroup1 = new System.Windows.Forms.Panel();            
            this.CloseBtn = new System.Windows.Forms.Button();
            this.btnGetNewLicense = new System.Windows.Forms.Button();
            this.sm2Message = new System.Windows.Forms.LinkLabel();
            this.pnlButtonGroup1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlButtonGroup1
            // 
            this.pnlButtonGroup1.Controls.Add(this.CloseBtn);
            this.pnlButtonGroup1.Controls.Add(this.btnGetNewLicense);
            this.pnlButtonGroup1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtonGroup1.Location = new System.Drawing.Point(0, 230);
            this.pnlButtonGroup1.Name = "pnlButtonGroup1";
            this.pnlButtonGroup1.Size = new System.Drawing.Size(372, 43);
            this.pnlButtonGroup1.TabIndex = 6;
            // 
            // CloseBtn
            // 
            this.CloseBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.CloseBtn.BackColor = System.Drawing.Color.DarkBlue;
            this.CloseBtn.ForeColor = System.Drawing.Color.White;
            this.CloseBtn.Location = new System.Drawing.Point(146, 4);
            this.CloseBtn.Margin = new System.Windows.Forms.Padding(4);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new System.Drawing.Size(90, 30);
            this.CloseBtn.TabIndex = 7;
            this.CloseBtn.Text = "&OK";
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
            // sm2Message
            // 
            this.sm2Message.BackColor = System.Drawing.Color.Transparent;
            this.sm2Message.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sm2Message.Location = new System.Drawing.Point(0, 0);
            this.sm2Message.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.sm2Message.Name = "sm2Message";
            this.sm2Message.Padding = new System.Windows.Forms.Padding(24, 0, 24, 0);
            this.sm2Message.Size = new System.Drawing.Size(372, 230);
            this.sm2Message.TabIndex = 7;
            this.sm2Message.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.sm2Message.UseMnemonic = false;
            this.sm2Message.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.sm2Message_LinkClicked);
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(372, 273);
            this.ControlBox = false;
            this.Controls.Add(this.sm2Message);            
            this.Controls.Add(this.pnlButtonGroup1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "AboutForm";
            this.pnlButtonGroup1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Variables

        private Panel pnlButtonGroup1;
        private Button CloseBtn;
        private Button btnGetNewLicense;
        private LinkLabel sm2Message;

        #endregion

        #region Events

        public AboutForm()
        {
            InitializeComponent();

            // SM2UserLogin is read before the using block disposes the LicenceValidation instance.
            using (LicenceValidation lc = new LicenceValidation())
            {
                SetLabelText(GetAboutMessage(), "here", lc.SM2UserLogin);
            }
        }
                        
        /// <summary>
        /// Links are cleared first so a second call leaves no stale range. Only the first
        /// occurrence of _linkText is linked; no match, or a match at index 0, leaves plain text.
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

        private string GetAboutMessage()
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            string currentVersion = string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);

            StringBuilder strNotice = new StringBuilder();
            strNotice.AppendLine();
            strNotice.AppendLine(string.Format("The current version is {0}", currentVersion));
            strNotice.AppendLine();
            strNotice.AppendLine("Please click here to manage your licenses and invite a friend to the service.");
            strNotice.AppendLine();

            return strNotice.ToString();
        }        
        #endregion

        #region Events

        /// <summary>
        /// Hides the window before asking the host to show its previousForm again, with a null
        /// second argument.
        /// </summary>
        private void CloseBtn_Click(object sender, EventArgs e)
        {
            ((Agent)this.ParentForm).HideWindow();
            ((Agent)this.ParentForm).ShowNewForm(((Agent)this.ParentForm).previousForm, null);
        }

        private void sm2Message_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ((Agent)this.ParentForm).LaunchURL(e.Link.LinkData.ToString());
        }
        #endregion
    }
}
