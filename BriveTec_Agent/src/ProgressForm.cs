/*
 * A small borderless wait panel: a top-docked label over a centered image loaded from the form's
 * resources, with the wait cursor set.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace BriveTec
{
    class ProgressForm : Form
    {
        #region Private variables

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label GeneralMessageLabel;
        private System.Windows.Forms.PictureBox ProgressImage;

        #endregion

        #region Properties        

        /// <summary>
        /// Write-only. The new text replaces the label's, which keeps a minimum height of 23 pixels
        /// above the 72-pixel image area.
        /// </summary>
        public string DisplayMessage
        {
            set { this.GeneralMessageLabel.Text = value; }
        }

        #endregion

        #region Events

        public ProgressForm()
        {
            InitializeComponent();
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.GeneralMessageLabel = new System.Windows.Forms.Label();
            this.ProgressImage = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.ProgressImage)).BeginInit();
            this.SuspendLayout();
            // 
            // GeneralMessageLabel
            // 
            this.GeneralMessageLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.GeneralMessageLabel.Location = new System.Drawing.Point(0, 0);
            this.GeneralMessageLabel.MinimumSize = new System.Drawing.Size(0, 23);
            this.GeneralMessageLabel.Name = "GeneralMessageLabel";
            this.GeneralMessageLabel.Size = new System.Drawing.Size(164, 23);
            this.GeneralMessageLabel.TabIndex = 2;
            this.GeneralMessageLabel.Text = "GeneralMessageLabel";
            this.GeneralMessageLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ProgressImage
            // 
            this.ProgressImage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ProgressImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProgressImage.Image = ((System.Drawing.Image)(resources.GetObject("ProgressImage.Image")));
            this.ProgressImage.Location = new System.Drawing.Point(0, 23);
            this.ProgressImage.Name = "ProgressImage";
            this.ProgressImage.Size = new System.Drawing.Size(164, 72);
            this.ProgressImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.ProgressImage.TabIndex = 3;
            this.ProgressImage.TabStop = false;
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(164, 95);
            this.Controls.Add(this.ProgressImage);
            this.Controls.Add(this.GeneralMessageLabel);
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ProgressForm";
            ((System.ComponentModel.ISupportInitialize)(this.ProgressImage)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
