using System;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Thrown when a Ninja DB fails the database operation
    /// </summary>
    public sealed partial class NinjaDbProException : Exception
    {
        private readonly string _message;

		/// <summary>
        /// The formatted error message
        /// </summary>
	    public override string Message
	    {
	        // Returns the preformatted text in place of the base message, which is never set by
	        // this constructor.
	        get { return _message; }
	    }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="formatArguments"></param>
        public NinjaDbProException(string message, params object[] formatArguments)
        {
            // The message is formatted once here; a message without arguments is used as given.
            _message = formatArguments == null || formatArguments.Length == 0
                ? message
                : string.Format(message, formatArguments);
        }

        internal sealed class TypeMapping
        {
            internal object Item;
            internal Type FirstType;
            internal Type SecondType;
            internal bool IsResolved;
        }
    }
}
