namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// All log entries have a log level.  The Logger LogLevel property 
    /// controls which messages are written to log files.  
    /// All log levels higher than or equal to the LogLevel 
    /// property will be written to the log file.
    /// </summary>
    public enum logLevel
    {
        /// <summary>
        /// All log entries created using Logger.Debug(...) will be written 
        /// to a special location used by .NET for tracing.
        /// </summary>
        DEBUG, 
        /// <summary>
        /// All log entries created using Logger.Warn(...) will be written 
        /// to a log file and OS specific files.
        /// </summary>
        WARN,
        /// <summary>
        /// All log entries created using Logger.Info(...) will be written 
        /// to a log file and OS specific files.
        /// </summary>
        INFO, 
        /// <summary>
        /// All log entries created using Logger.Error(...) will be written 
        /// to a log file and OS specific files.
        /// </summary>
        ERROR
    };
}
