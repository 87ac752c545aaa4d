using System;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Errors a storage reports by code
    /// </summary>
    public enum SerializationError
    {
        StorageSizeExceeded
    }

    /// <summary>
    /// Thrown by a storage that cannot save or read its data
    /// </summary>
    public class SerializationException : Exception
    {
        public SerializationException(string message) : base(message)
        {
        }

        /// <summary>
        /// The exception for an error code
        /// </summary>
        public static SerializationException FromCode(SerializationError error)
        {
            return new SerializationException(string.Format("Storage error: {0}", error));
        }
    }
}
