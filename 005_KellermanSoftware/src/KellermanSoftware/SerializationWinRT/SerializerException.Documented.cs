using System;

namespace KellermanSoftware.SerializationWinRT
{
    /// <summary>
    /// Thrown when a type cannot be resolved by name, as in TypeHelper.ResolveType, which wraps the
    /// last lookup failure as the inner exception.
    /// </summary>
    public partial class SerializerException : Exception
    {
        /// <summary>
        /// Constructor with an explanation of the issue
        /// </summary>
        /// <param name="message">explanation of the issue</param>
        public SerializerException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor with an explanation of the issue and underlying exception
        /// </summary>
        /// <param name="message">explanation of the issue</param>
        /// <param name="innerException">the inner exception</param>
        public SerializerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
