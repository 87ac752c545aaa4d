using System;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// Custom exception thrown from the serializer
    /// </summary>
    public class SerializerException : Exception
    {
        /// <summary>
        /// Custom exception thrown from the serializer
        /// </summary>
        /// <param name="message"></param>
        public SerializerException(string message) : base(message)
        {
        }

        /// <summary>
        /// Custom exception thrown from the serializer
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public SerializerException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Nested sealed class pairing an integer code with an arbitrary value; its constructor is
        /// internal, so only this assembly can create one.
        /// </summary>
        internal sealed class ErrorContext
        {
            /// <summary>
            /// Set by callers after construction; the constructor assigns nothing.
            /// </summary>
            internal int Code;
            internal object Value;

            internal ErrorContext()
            {
            }
        }
    }
}
