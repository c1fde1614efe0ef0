using System;
using System.IO;

namespace SafeGuard.Utilities.Logging
{
    /// <summary>
    /// Writes debug lines to the console when Enabled, and to a text file per process and day when
    /// TextFileLoggingEnabled. Every instance writes into the same folder, LogFolder, so the log
    /// files of a program can be found, copied and deleted in one place.
    /// </summary>
    public class DebugLogging
    {
        #region Private fields
        private static readonly object _file_sync = new object();
        #endregion

        #region Public properties
        /// <summary>
        /// Writes each line to the console.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Appends each line to the log file in LogFolder.
        /// </summary>
        public bool TextFileLoggingEnabled { get; set; }

        /// <summary>
        /// The folder that holds the log files: SafeGuard\Logs under the user's application data.
        /// </summary>
        public static string LogFolder
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SafeGuard"), "Logs");
            }
        }
        #endregion

        public DebugLogging()
        {
            this.Enabled = false;
            this.TextFileLoggingEnabled = false;
        }

        #region Public methods
        /// <summary>
        /// Writes a time-stamped line where logging is on; failures to write are ignored.
        /// </summary>
        public void WriteToLog(string message)
        {
            if (!this.Enabled && !this.TextFileLoggingEnabled)
                return;

            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;

            if (this.Enabled)
                Console.WriteLine(line);

            if (this.TextFileLoggingEnabled)
            {
                try
                {
                    lock (_file_sync)
                    {
                        Directory.CreateDirectory(LogFolder);
                        File.AppendAllText(Path.Combine(LogFolder, _GetLogFileName()), line + Environment.NewLine);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Private methods
        private static string _GetLogFileName()
        {
            return AppDomain.CurrentDomain.FriendlyName.Replace(".exe", string.Empty) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
        }
        #endregion
    }
}
