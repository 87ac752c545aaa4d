using System;
using KellermanSoftware.NetLoggingLibrary.Targets;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// This class will fire when an exception happens in the library.
    /// When this happens we try to log to all the different targets or at least write the exception to them.  
    /// We do not trust the user chose targets because they may have caused the exception initially.
    /// </summary>
    internal static class LogInternalFailureLogic
    {
        /// <summary>
        /// Each fallback target is built fresh and forced synchronous, so no background thread or
        /// user configuration is involved while reporting a failure inside the library.
        /// </summary>
        public static void LogException(Exception ex)
        {
            var entry = new LogEntry();
            entry.Message = "Internal Exception";
            entry.AdditionalData = ObjectLogging.GetExceptionLines(ex, string.Empty);
            entry.Level = LoggingLevel.ERROR;

            // Every target sits in its own try so that one failing destination never stops the
            // others from receiving the entry.
            try
            {
                new EventLogTarget { Mode = LoggingMode.Synchronous }.LogMessage(entry);
            }
            catch { }

            try
            {
                new ConsoleTarget { Mode = LoggingMode.Synchronous }.LogMessage(entry);
            }
            catch { }

            try
            {
                new DebugTarget { Mode = LoggingMode.Synchronous }.LogMessage(entry);
            }
            catch { }

            try
            {
                new FileTarget { Mode = LoggingMode.Synchronous }.LogMessage(entry);
            }
            catch { }
        }
    }
}
