/*
 * Byte enum with two labels: IsNull is 0, and IsNotNull follows as 1.
 */
namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
 
    internal enum NullLabel : byte
    {
        IsNull=0,
        IsNotNull
    }
}
