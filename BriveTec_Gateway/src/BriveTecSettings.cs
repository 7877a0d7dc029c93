using System.Collections.Generic;
using Microsoft.Win32;

namespace BriveTec
{
    /// <summary>
    /// The gateway's named values in the registry, under HKEY_LOCAL_MACHINE\SOFTWARE\BriveTec.
    /// </summary>
    internal class BriveTecSettings
    {
        #region Declarations

        private const string KeyName = @"SOFTWARE\" + Facilate.AppFolderName;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        #endregion

        #region Implementation

        /// <summary>
        /// Reads a value, or keeps a value to be written by Save.
        /// </summary>
        /// <param name="name">the value's name</param>
        /// <returns>the value set or stored, or null when there is none</returns>
        public string this[string name]
        {
            get
            {
                string value;
                if (values.TryGetValue(name, out value))
                {
                    return value;
                }

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyName))
                {
                    return (key == null) ? null : key.GetValue(name) as string;
                }
            }
            set
            {
                values[name] = value;
            }
        }

        /// <summary>
        /// Writes the values that were set to the registry.
        /// </summary>
        public void Save()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                foreach (KeyValuePair<string, string> pair in values)
                {
                    key.SetValue(pair.Key, pair.Value);
                }
            }
        }

        #endregion
    }
}
