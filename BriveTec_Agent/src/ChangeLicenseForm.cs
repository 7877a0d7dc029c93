/*
 * Lets the user replace the license key. On update, invalid characters are stripped, the key gets
 * a basic validation check, and it is passed to the parent Agent form or rejected with a warning.
 * Close asks the parent to hide the window. Both handlers cast ParentForm to Agent, so this form
 * must sit inside an Agent.
 */
using System;
using System.Windows.Forms;

namespace BriveTec {
    internal partial class ChangeLicenseForm : Form {
        public ChangeLicenseForm() {
            InitializeComponent();
        }

        private void btnChangeLicense_Click(object sender, EventArgs e) {
            using (LicenceValidation licenceValidation = new LicenceValidation()) {
                // The cleaned key is written back to the box, so the user sees exactly what was
                // checked and submitted.
                this.txtLicenseKey1.Text = licenceValidation.RemoveInvalidLicenseChars(this.txtLicenseKey1.Text);
                if (licenceValidation.PerformBasicKeyValidation(this.txtLicenseKey1.Text)) {
                    ((Agent)this.ParentForm).ChangeLicense(this.txtLicenseKey1.Text);
                } else {
                    MessageBox.Show("Entered key does not conform to basic license validation rules. Please try again.", "New License Key Validation", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        private void CloseBtn_Click(object sender, EventArgs e) {
            ((Agent)this.ParentForm).HideWindow();
        }

        internal string LicenseString {
            get {
                return this.txtLicenseKey1.Text;
            }
            set {
                this.txtLicenseKey1.Text = value;
            }
        }

        /// <summary>
        /// Selecting all on focus and on click lets a pasted or typed key replace the old one
        /// outright.
        /// </summary>
        private void txtLicenseKey1_Enter(object sender, EventArgs e) {
            this.txtLicenseKey1.SelectAll();
        }

        private void txtLicenseKey1_MouseClick(object sender, MouseEventArgs e) {
            this.txtLicenseKey1.SelectAll();
        }
    }
}
