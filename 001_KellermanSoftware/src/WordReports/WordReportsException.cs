using System;
using System.Runtime.Serialization;

namespace KellermanSoftware.WordReports
{
    /// <summary>
    /// An exception to user and internal errors
    /// </summary>
    [Serializable]
    public class WordReportsException : Exception
    {
        /// <summary>
        /// Create a new exception
        /// </summary>
        public WordReportsException()
        {

        }

        /// <summary>
        /// Create a new exception
        /// </summary>
        public WordReportsException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Create a new exception
        /// </summary>
        public WordReportsException(string message, params object[] args)
            : base(String.Format(message, args))
        {

        }

        /// <summary>
        /// Create a new exception
        /// </summary>
        public WordReportsException(string message, Exception innerException) 
            : base(message, innerException)
        {

        }

        /// <summary>
        /// Create a new exception
        /// </summary>
        protected WordReportsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }

    }
}
