/*
 * Byte enum labelling nineteen value types, numbered from Bool at 0 to Uri at 18 in declaration
 * order, so reordering changes every later number.
 */
namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{

 
    internal enum TypeLabel : byte
    {
        Bool=0,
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
