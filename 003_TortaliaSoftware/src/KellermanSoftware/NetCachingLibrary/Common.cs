/*
 * Two small helpers: one converts a byte count to megabytes, and one removes a single trailing
 * occurrence of a substring.
 */
using System;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Common variables and methods
    /// </summary>
    internal static class Common
    {
        /// <summary>
        /// Convert bytes to megabytes
        /// </summary>
        /// <param name="bytes">Bytes to convert</param>
        /// <returns>Bytes as megabytes</returns>
        public static Double ConvertBytesToMegabytes(long bytes)
        {
            // Dividing by 1024f twice uses float arithmetic, and the result is widened to double.
            // For example, 1,572,864 bytes gives 1.5.
            return (bytes / 1024f) / 1024f;
        }

        /// <summary>
        /// Gets a string without a string on the end
        /// </summary>
        /// <param name="sIn">String to clean up</param>
        /// <param name="sTakeOff">The text to remove from the end of the string</param>
        /// <returns></returns>
        public static String TakeOffEnd(String sIn, String sTakeOff)
        {
            String sOut = sIn;
            // Empty input is returned unchanged. Only one trailing occurrence is removed, so
            // "a.txt.txt" minus ".txt" gives "a.txt". An empty sTakeOff removes nothing.
            if (sIn.Length > 0)
            {
                if (sIn.EndsWith(sTakeOff))
                {
                    sOut = sIn.Substring(0, sIn.Length - sTakeOff.Length);
                }
            }
            return sOut;
        }
    }
}
