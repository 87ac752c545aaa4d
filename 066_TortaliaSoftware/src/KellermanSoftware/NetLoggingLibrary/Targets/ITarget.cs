namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Defines the interface for a log target
    /// </summary>
    public interface ITarget
    {
        /// <summary>
        /// The name of the target
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The minimum level the target should log
        /// </summary>
        LoggingLevel MinimumLevel { get; set; }

        /// <summary>
        /// Only allow log entries from this assembly name to be logged
        /// Empty string will allow any filters
        /// </summary>
        string AssemblyNameFilter { get; set; }

        /// <summary>
        /// Only allow log entries from this namespace to be logged
        /// Empty string will allow any filters
        /// </summary>
        string NamespaceFilter { get; set; }

        /// <summary>
        /// Only allow log entries from this class name to be logged
        /// Empty string will allow any filters
        /// </summary>
        string ClassNameFilter { get; set; }

        /// <summary>
        /// Only allow log entries from this method name to be logged
        /// Empty string will allow any filters
        /// </summary>
        string MethodNameFilter { get; set; }

        /// <summary>
        /// Only allow log entries from this thread name to be logged
        /// Empty string will allow any filters
        /// </summary>
        string ThreadNameFilter { get; set; }

        /// <summary>
        /// Only allow log entries from this user name to be logged
        /// Empty string will allow any filters
        /// </summary>
        string UserNameFilter { get; set; }

        /// <summary>
        /// Only allow log entries from this machine name to be logged
        /// Empty string will allow any filters
        /// </summary>
        string MachineNameFilter { get; set; }

        /// <summary>
        /// Determines is any filters have been set
        /// </summary>
        bool AnyFilters { get; }

        /// <summary>
        /// Determines how a log entry should be serialized
        /// </summary>
        string MessageFormat { get; set; }

        /// <summary>
        /// How to format the date
        /// </summary>
        string DateFormat { get; set; }

        /// <summary>
        /// Indicates the total number of times this target was logged to 
        /// </summary>
        long LogCount { get; }

        /// <summary>
        /// Sends a log entry to the logging location
        /// </summary>
        /// <param name="entry">Log entry to send to the logging location</param>
        /// <returns>Flag indicating success</returns>
        bool LogMessage(LogEntry entry);

        /// <summary>
        /// Clears the log 
        /// </summary>
        void ClearLog();
    }
}
