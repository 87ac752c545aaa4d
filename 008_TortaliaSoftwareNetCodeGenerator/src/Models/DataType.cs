/*
 * Data types with explicit numbers that are not contiguous: 5, 13, 14 and 17 are unused, and Char
 * and the list and array members start at 101.
 */
namespace TortaliaSoftware.NetCodeGenerator.Logic.Models
{
    public enum DataType
    {
        Binary = 1,        
        Byte = 2,
        Boolean = 3,
        Currency = 4,
        DateTime = 6,
        Decimal = 7,
        Double = 8,
        Guid = 9,
        Int16 = 10,
        Int32 = 11,
        Int64 = 12,
        Single = 15,
        String = 16,
        UInt16 = 18,
        UInt32 = 19,
        UInt64 = 20,

        Char = 101,

        ListInt = 102,
        
        ArrayInt =103,

        ListString = 104,

        ArrayString =105


    }

}
