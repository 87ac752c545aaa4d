/*
 * Byte enum that keys the unused-space lookups, with values 0 to 3 in declaration order.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{ 
    internal enum SpaceType : byte
    {
        Normal,
        FreeOnCommit,
        FreeOnRollback,
        IndexPadding       
    }
}
