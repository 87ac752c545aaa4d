namespace Caching
{
    /// <summary>
    /// Type markers written in front of each serialized value
    /// </summary>
    internal enum SerializedTypeCode
    {
        /// <summary>
        /// These numbers are written as the second byte of each value and read back by cast, so
        /// existing values must not be renumbered.
        /// </summary>
        Boolean = 0,
        Byte = 1,
        Char = 2,
        Decimal = 3,
        Double = 4,
        Single = 5,
        Int32 = 6,
        Int64 = 7,
        SByte = 8,
        Int16 = 9,
        String = 10,
        UInt32 = 11,
        UInt64 = 12,
        UInt16 = 13,
        DateTime = 14,
        TimeSpan = 15,
        Guid = 16,
        Enum = 17,
        Uri = 18
    }
}
