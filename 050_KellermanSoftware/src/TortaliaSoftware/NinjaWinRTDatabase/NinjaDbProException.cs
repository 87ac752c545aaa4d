using System;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Raised for database errors, with the message built from a format pattern and its arguments.
    /// </summary>
    public sealed class NinjaDbProException : Exception
    {
        /// <summary>
        /// Returns the exception message
        /// </summary>
        public override string Message { get; } = "";

        /// <summary>
        /// Creates an exception with the specified message and arguments
        /// </summary>
        public NinjaDbProException(string message, params object[] formatArguments)
        {
            // String.Format throws a FormatException when a placeholder index has no matching
            // argument, so callers must escape literal braces.
            Message = String.Format(message, formatArguments);
        }
    }
}
