using System;
using KellermanSoftware.Caching;

namespace KellermanSoftware.Caching
{
    internal static class Util
    {
        /// <summary>
        /// Convert bytes to megabytes
        /// </summary>
        /// <param name="bytes">bytes</param>
        /// <returns>megabytes</returns>
        public static double ConvertBytesToMegabytes(long bytes)
        {
            // Float division, so the double result carries only float precision. For example,
            // 1572864 bytes gives 1.5.
            return (bytes / 1024f / 1024f);
        }
    }
}
