/*
 * Byte-backed two-state marker: IsNull is 0 and IsNotNull is 1.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    internal enum NullLabel : byte
    {
        IsNull,
        IsNotNull
    }
}
