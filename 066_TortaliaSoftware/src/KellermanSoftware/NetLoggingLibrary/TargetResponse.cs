namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// The outcome of one log call for one target.
    /// </summary>
    public class TargetResponse
    {
        /// <summary>
        /// The name of the target
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The id of the log record for targets that log to a database
        /// </summary>
        public long LoggingId { get; set; }

        /// <summary>
        /// True if the message was logged for this target
        /// </summary>
        public bool Logged { get; set; }
    }
}
