using System;
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Contains information associated with a database record
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DataResult<T>
    {
        /// <summary>
        /// The actual data object
        /// </summary>
        public T Data;

        /// <summary>
        /// Encoding format used (i.e text, xml, bson, binary)
        /// </summary>
        public EncodingFormat Format;

        /// <summary>
        /// The version or modification count of the record
        /// </summary>
        public decimal Version;
        
        /// <summary>
        /// The meta data for this object
        /// </summary>
        public Dictionary<string, string> MetaData = new Dictionary<string, string>();

        /// <summary>
        /// Date the record was persisted
        /// </summary>
        public DateTime ModifiedDate;

        /// <summary>
        /// The number of bytes saved to storage
        /// </summary>
        public Int64 PlainSize;

        /// <summary>
        /// The number of bytes written to storage after compression and encryption
        /// </summary>
        public Int64 StorageSize;


    }
}
