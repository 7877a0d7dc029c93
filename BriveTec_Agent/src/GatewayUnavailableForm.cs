/*
 * Shown when the Gateway service can't be reached: a borderless panel with a fixed notice whose
 * word "here" links to the feedback address from LicenceValidation. The constructor builds the
 * controls, then GetScreenMessage supplies the text and SetLabelText places the link. The link
 * hands its address to the hosting Agent's LaunchURL, and OK calls the host's
 * TerminateApplication, so the form must sit inside an Agent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;


namespace BriveTec
{
    class GatewayUnavailableForm : Form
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

        /// <summary>
        /// The Fill label is added before the Bottom panel, so WinForms docks the panel first. The
        /// panel takes the lowest 43 pixels and the label the remaining 230 of the 273-pixel client
        /// area.
        /// </summary>
        private void InitializeComponent()
        {
            this.sm2Message = new System.Windows.Forms.LinkLabel();
            this.pnlButtonGroup2 = new System.Windows.Forms.Panel();            
            this.btnOK = new System.Windows.Forms.Button();
            this.pnlButtonGroup2.SuspendLayout();
            this.SuspendLayout();
            // 
            // sm2Message
            // 
            this.sm2Message.BackColor = System.Drawing.Color.Transparent;
            this.sm2Message.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sm2Message.Location = new System.Drawing.Point(0, 0);
            this.sm2Message.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.sm2Message.Name = "sm2Message";
            this.sm2Message.Padding = new System.Windows.Forms.Padding(24, 0, 24, 0);
            this.sm2Message.Size = new System.Drawing.Size(292, 230);
            this.sm2Message.TabIndex = 10;
            this.sm2Message.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.sm2Message.UseMnemonic = false;
            this.sm2Message.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.sm2Message_LinkClicked);
            // 
            // pnlButtonGroup2
            // 
            this.pnlButtonGroup2.Controls.Add(this.btnOK);
            this.pnlButtonGroup2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtonGroup2.Location = new System.Drawing.Point(0, 230);
            this.pnlButtonGroup2.Name = "pnlButtonGroup2";
            this.pnlButtonGroup2.Size = new System.Drawing.Size(292, 43);
            this.pnlButtonGroup2.TabIndex = 9;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnOK.BackColor = System.Drawing.Color.DarkBlue;
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Location = new System.Drawing.Point(91, 9);
            this.btnOK.Margin = new System.Windows.Forms.Padding(4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(110, 30);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // GatewayUnavailableForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.ControlBox = false;
            this.Controls.Add(this.sm2Message);
            this.Controls.Add(this.pnlButtonGroup2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "GatewayUnavailableForm";
            this.pnlButtonGroup2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Variables

        private LinkLabel sm2Message;
        private Panel pnlButtonGroup2;
        private Button btnOK;

        #endregion

        #region Events

        public GatewayUnavailableForm()
        {
            InitializeComponent();

            // SM2FeedbackSite is read before the using block disposes the LicenceValidation
            // instance.
            using (LicenceValidation lc = new LicenceValidation())
            {
                SetLabelText(GetScreenMessage(), "here", lc.SM2FeedbackSite);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            ((Agent)this.ParentForm).TerminateApplication();
        }
               
        /// <summary>
        /// "here" first appears in the sentence about the feedback site. Because the text opens
        /// with a line break, it is not at index 0, which this method would leave unlinked.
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

        private string GetScreenMessage()
        {
            StringBuilder strNotice = new StringBuilder();
            strNotice.AppendLine();
            strNotice.AppendLine("Unable to talk with the SM2 Gateway windows service.");
            strNotice.AppendLine();
            strNotice.AppendLine("Please restart you computer to try to resolve this issue.");
            strNotice.AppendLine();
            strNotice.AppendLine("If you see this message again, please inform us here at the feedback site.");
            strNotice.AppendLine();
            strNotice.AppendLine("Thank you");
            strNotice.AppendLine();

            return strNotice.ToString();
        }

        private void sm2Message_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ((Agent)this.ParentForm).LaunchURL(e.Link.LinkData.ToString());
        }
        #endregion
    }
}
