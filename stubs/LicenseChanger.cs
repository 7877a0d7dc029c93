// Stand-in for LicenseChanger.exe, another program of the product whose code is not in this
// repository; the gateway only starts it with switches. It writes its whole command line to the
// event log under the source "LicenseChanger". As a stand-in for a licence check it always refuses:
// for /V and /C it sends Agent_InvalidLicense to the gateway, which sends it on to the agents.
// Every other switch is only written down.
using System;

namespace BriveTec
{
    /// <summary>
    /// LicenseChanger stand-in.
    /// </summary>
    internal static class LicenseChanger
    {
        #region Implementation

        /// <summary>
        /// The entry point.
        /// </summary>
        /// <param name="args">the switches the gateway passed</param>
        private static void Main(string[] args)
        {
            EventLogger.WriteEntry("LicenseChanger", Environment.CommandLine);

            if (args.Length > 0 && (args[0] == "/V" || args[0] == "/C"))
            {
                using (var client = new PipeClient())
                {
                    if (client.Connect())
                    {
                        client.SendMessage(new PipeMessage { WhichOption = PipeMessage.MessageOption.Agent_InvalidLicense });
                    }
                }
            }
        }

        #endregion
    }
}
