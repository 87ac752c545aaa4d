/*
 * Exception raised when a type name cannot be resolved, carrying a formatted message and, when
 * available, the exception behind the failure.
 */
using System;

namespace KellermanSoftware.SerializationWinRT
{
    public class SerializerException : Exception
    {
        public SerializerException(string message) : base(message) { }

        public SerializerException(string message, Exception innerException) : base(message, innerException) { }
    }
}
