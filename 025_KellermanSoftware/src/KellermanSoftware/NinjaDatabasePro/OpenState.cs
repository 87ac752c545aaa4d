/*
 * Byte-backed two-state flag. The default value is Open.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    internal enum OpenState : byte
    {
        Open,
        Closed
    }
}
