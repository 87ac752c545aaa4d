/*
 * Byte enum of two states: Open is 0, and Closed follows as 1.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{
    internal enum OpenState : byte
    {
        Open=0,
        Closed
       
    }
}
