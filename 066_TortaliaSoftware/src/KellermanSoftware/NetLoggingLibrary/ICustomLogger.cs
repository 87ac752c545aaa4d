using System;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Implement this interface to log to your own custom location
    /// </summary>
    public interface ICustomLogger 
    {
        /// <summary>
        /// This method will log to your custom location
        /// </summary>
        /// <param name="entry">The LogEntry containing information to log</param>
        /// <param name="maxEntries">The configuration's maximum number of entries</param>
        /// <returns>true if the logging was a success and false if there were issues</returns>
        bool LogCustom(LogEntry entry, int maxEntries);

        /// <summary>
        /// Called by the logger when the connection should be closed
        /// </summary>
        /// <returns>Success or failure</returns>
        bool CloseConnection();

        /// <summary>
        /// Called by the logger when the log should be cleared
        /// </summary>
        /// <returns>Success or failure</returns>
        bool ClearLog();

        /// <summary>
        /// Any internal exception that occurred in the custom log target
        /// </summary>
        Exception LogException { get; set; }
    }
}
