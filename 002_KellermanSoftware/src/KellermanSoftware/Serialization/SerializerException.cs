using System;
using System.Collections.Generic;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// Exception thrown by the serializers
    /// </summary>
    public partial class SerializerException : Exception
    {
        /// <summary>
        /// Create a new instance of the SerializerException class
        /// </summary>
        public SerializerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Create a new instance of the SerializerException class
        /// </summary>
        public SerializerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct SerializerState
        {
            internal Queue<global::BitmapStorage.PendingValue> ReadQueue;
            internal Queue<global::BitmapStorage.TypedMemberInfo> WriteQueue;
            internal List<object> References;
            internal List<global::BitmapStorage.MemberEntry> Entries;
        }
    }
}
