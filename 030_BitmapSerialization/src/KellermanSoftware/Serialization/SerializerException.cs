using System;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// Exception for serializers
    /// </summary>
    public class SerializerException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SerializerException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SerializerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
