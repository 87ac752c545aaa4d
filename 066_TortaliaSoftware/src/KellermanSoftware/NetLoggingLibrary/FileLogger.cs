using System;
using System.IO;
using System.Security.Policy;
using TortaliaSoftware.Licensing;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Logs entries to a file
    /// </summary>
    internal sealed class FileLogger : BaseFileLogger
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        /// <param name="path">The file path and name to log to</param>
        public FileLogger(string path) : base(path)
        {
            Initialize();
        }

        /// <summary>
        /// File extension
        /// </summary>
        protected override string Extension
        {
            // The extension is decrypted from stored settings on every read; nothing here caches
            // it.
            get { return LicensingLibrary.DecryptString(1186035874, null, typeof(LogEntry), 6); }
        }

        /// <summary>
        /// File header text
        /// </summary>
        protected override string Header
        {
            // Empty header and footer keep the file to entry lines only.
            get { return String.Empty; }
        }

        /// <summary>
        /// File footer text
        /// </summary>
        protected override string Footer
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Log the current line for the derived class
        /// </summary>
        protected override void ProcessLine()
        {
            // Each entry overwrites CurrentLine, so nothing from the previous entry carries over.
            CurrentLine = Log.GetLogLine(CurrentEntry);
        }

    }
}
