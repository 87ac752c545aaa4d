/*
 * Nineteen byte-backed labels. Each value is its zero-based declaration position, so inserting or
 * reordering members renumbers every later member.
 */
using System;

namespace KellermanSoftware.NinjaDatabasePro
{

    /// <summary>
    /// Type labels
    /// </summary>
    internal enum TypeLabel : byte
    {
        Bool,
        Byte,
        Char,
        Decimal,
        Double,
        Float,
        Int,
        Long,
        SByte,
        Short,
        String,
        UInt,
        ULong,
        UShort,
        DateTime,
        TimeSpan,
        Guid,
        Enum,
        Uri

    }
}
