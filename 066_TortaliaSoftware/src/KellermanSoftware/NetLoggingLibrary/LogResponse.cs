using System.Collections.Generic;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// A class to store the response when logging a message
    /// </summary>
    public class LogResponse
    {
        /// <summary>
        /// The different responses from the targets
        /// </summary>
        public List<TargetResponse> TargetResponses { get; set; }

        /// <summary>
        /// True if the message was logged to at least one target
        /// </summary>
        public bool Logged { get; set; }

        public LogResponse()
        {
            // Starts with an empty list so callers can add target responses without a null check.
            TargetResponses = new List<TargetResponse>();
        }

    }
}
