/*
 * Names three database states as bytes, fixed explicitly at 0, 1 and 2.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{
    internal enum DatabaseState : byte
    {
        Open=0,
        Transaction=1,
        Closed=2
       
    }
}
