using System;

namespace TortaliaSoftware.Indexing
{
    /// <summary>
    ///     Metadata stored with a record
    /// </summary>
    internal interface IRecordMetadata
    {
        /// <summary>
        /// The record's serialized bytes.
        /// </summary>
        byte[] Payload { get; set; }

        Type RecordType { get; set; }

        long RecordId { get; set; }
    }
}
