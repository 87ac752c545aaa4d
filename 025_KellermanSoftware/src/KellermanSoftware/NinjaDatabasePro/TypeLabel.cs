/*
 * Byte-backed value-kind tags numbered from Bool at 0 to Uri at 18, so reordering the members
 * changes those numbers.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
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
