using System;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Defines an Exception for the UserAgentParser. It is used to wrap other exceptions so the user knows
    /// it was related to this library.
    /// </summary>
    public class UserAgentParserException : Exception
    {
        /// <summary>
        /// Constructor for an Exception for the UserAgentParser
        /// </summary>
        /// <param name="message">A descriptive message about the exception</param>
        /// <param name="innerException">The inner exception that is being wrapped</param>
        public UserAgentParserException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor for an Exception for the UserAgentParser
        /// </summary>
        /// <param name="format">A format string use in String.Format</param>
        /// <param name="innerException">The inner exception that is being wrapped</param>
        /// <param name="args">Arguments for the format string.</param>
        public UserAgentParserException(string format, Exception innerException, params object[] args)
            :
                base(string.Format(format, args), innerException)
        {
        }
    }
}
