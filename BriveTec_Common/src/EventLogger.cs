using System;
using System.Diagnostics;

namespace BriveTec {
    /// <summary>
    /// EventLogger, logging system for application
    /// </summary>
    public static class EventLogger {
        #region Methods

        /// <summary>
        /// Writes an information entry to the event log
        /// </summary>
        /// <param name="source">event source of the entry</param>
        /// <param name="message">text of the entry</param>
        public static void WriteEntry(string source, string message) {
            WriteEntry(source, message, EventLogEntryType.Information);
        }

        public static void WriteEntry(string source, string message, EventLogEntryType entryType) {
            CreateEventSourceIfNotExists(source);
            try {
                EventLog.WriteEntry(source, message, entryType);
            }
            catch (Exception ex) {
                // Any failure from the write is rethrown wrapped, with the source named, so
                // callers see one exception type carrying the original as inner exception.
                throw new ApplicationException("Unable to write EventLog entry using the Event Source:" + source + ". Check that the account this process is running under has permissions to create an Event Source.", ex);
            }
        }

        /// <summary>
        /// Creates new event source, if not exists yet.
        /// </summary>
        /// <param name="source">value of source</param>
        private static void CreateEventSourceIfNotExists(string source) {
            try {
                // SourceExists searches every log, including Security, which needs administrative
                // rights; any failure here or in creation is swallowed, so the later write is what
                // reports the problem.
                if (!EventLog.SourceExists(source)) {
                    // Sources are registered under the Application log; a new registration may not
                    // be usable at once by the same process.
                    EventLog.CreateEventSource(source, "Application");
                }
            }
            catch {
                //Supressing source not exists errors
    }
        }

        /// <summary>
        /// Writes exception to the eventlog as an error entry.
        /// </summary>
        /// <param name="source">Source of the error</param>
        /// <param name="exception">Exception to be written</param>
        public static void WriteException(string source, Exception exception) {
            WriteEntry(source, exception.ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// Writes the exception and custom message to the eventlog as an error entry.
        /// </summary>
        public static void WriteException(string source, string message, Exception exception) {
            CreateEventSourceIfNotExists(source);
            // Unlike the other overloads, a failed write here is not wrapped and reaches the
            // caller as thrown. Layout is message, a blank line, then the full exception text.
            EventLog.WriteEntry(source, string.Format("{0}{1}{1}{2}", message, Environment.NewLine, exception.ToString()), EventLogEntryType.Error);
        }

        /// <summary>
        /// Creates all SM2 event sources, if they do not exist already.
        /// </summary>
        public static void CreateAllSources() {
            // Registering all sources up front lets later writes succeed under accounts that
            // cannot create sources.
            CreateEventSourceIfNotExists("InstallHelper");
            CreateEventSourceIfNotExists("SM2 Agent");
            CreateEventSourceIfNotExists("SM2 Gateway");
            CreateEventSourceIfNotExists("LicenseChanger");
        }

        /// <summary>
        /// Appends a message to a fixed text file, while the event source may not be registered
        /// </summary>
        public static void WriteEntryToFile(string message) {

            string logFileName = System.IO.Path.Combine("C:\\", "SM2Gateway.Log");

            System.IO.FileStream fs = new System.IO.FileStream(logFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);

            using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fs)) {

                // OpenOrCreate starts at offset zero, so seeking to the end is what makes each
                // call append instead of overwriting existing lines.
                streamWriter.BaseStream.Seek(0, System.IO.SeekOrigin.End);
                // Timestamp uses local time and the current culture's default format.
                streamWriter.WriteLine(DateTime.Now.ToString() + " - " + message);
                streamWriter.Flush();
            }


        }

        #endregion Methods
    }
}
