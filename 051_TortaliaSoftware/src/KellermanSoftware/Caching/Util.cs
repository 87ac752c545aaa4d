/*
 * Turns a byte count into megabytes by dividing twice by 1024.
 */
using KellermanSoftware.Serialization;
using KellermanSoftware.NinjaDatabasePro;

namespace KellermanSoftware.Caching
{
    internal static class Util
    {
        public static double ConvertBytesToMegabytes(long bytes)
        {
            // Float division keeps fractions: 1572864 gives 1.5.
            return (bytes / 1024f) / 1024f;
        }
    }
}
