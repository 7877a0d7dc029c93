using System;
using System.Text;

namespace BriveTec
{
    /// <summary>
    /// The licence key's basic rules and the sites the screens link to.
    /// </summary>
    internal class LicenceValidation : IDisposable
    {
        #region Defines

        /// <summary>
        /// The longest key, as the change licence text box allows.
        /// </summary>
        private const int MaxKeyLength = 30;

        #endregion

        #region Properties

        /// <summary>
        /// The site where the user manages the licenses.
        /// </summary>
        public string SM2UserLogin
        {
            get { return Settings.Default.SM2UserLogin; }
        }

        /// <summary>
        /// The site where the user can report a problem.
        /// </summary>
        public string SM2FeedbackSite
        {
            get { return Settings.Default.SM2FeedbackSite; }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Keeps only the letters, digits and hyphens of the text.
        /// </summary>
        /// <param name="text">the key as entered</param>
        /// <returns>the cleaned key</returns>
        public string RemoveInvalidLicenseChars(string text)
        {
            var key = new StringBuilder();
            foreach (char c in text)
            {
                if (char.IsLetterOrDigit(c) || c == '-')
                {
                    key.Append(c);
                }
            }
            return key.ToString();
        }

        /// <summary>
        /// Checks the key's form: groups of letters and digits joined by single hyphens, at most
        /// 30 characters in all.
        /// </summary>
        /// <param name="key">the cleaned key</param>
        /// <returns>true when the key has that form</returns>
        public bool PerformBasicKeyValidation(string key)
        {
            if (string.IsNullOrEmpty(key) || key.Length > MaxKeyLength || key != RemoveInvalidLicenseChars(key))
            {
                return false;
            }

            return Array.IndexOf(key.Split('-'), string.Empty) < 0;
        }

        /// <summary>
        /// Nothing is held that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
