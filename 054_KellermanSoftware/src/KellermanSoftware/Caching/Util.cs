/*
 * Collects internal helpers for the caching code: a byte-to-megabyte conversion, plus thin
 * wrappers that each carry SecuritySafeCritical and forward one framework call (isolated storage,
 * DateTime comparisons, finalizer suppression, monitor exit, regex escaping, file names, encoding,
 * string building), returning its result unchanged.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Security;

namespace KellermanSoftware.Caching
{
    internal static class Util
    {
        /// <summary>
        /// Convert number of bytes to Megabytes
        /// </summary>
        public static double ConvertBytesToMegabytes(long bytes)
        {
            // The long is divided as a float, so the math runs in single precision and is only
            // widened to double on return; 3,145,728 bytes gives 3072 then 3.0, while very large
            // counts keep only about seven significant digits.
            return (bytes / 1024f) / 1024f;
        }

        [SecuritySafeCritical()]
        internal static System.IO.IsolatedStorage.IsolatedStorageFile UserStoreForApplication_Safecritical_Get()
        {
            return System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
        }

        [SecuritySafeCritical()]
        internal static bool DateTime_Safecritical_NotEqual(System.DateTime dt1, System.DateTime dt2)
        {
            // Like the other DateTime wrappers, this compares ticks only and ignores Kind, so a
            // UTC value and a local value with equal ticks count as equal.
            return dt1 != dt2;
        }

        [SecuritySafeCritical()]
        internal static bool DateTime_Safecritical_LessThanOrEqual(System.DateTime dt1, System.DateTime dt2)
        {
            return dt1 <= dt2;
        }

        [SecuritySafeCritical()]
        internal static bool DateTime_Safecritical_Equal(System.DateTime dt1, System.DateTime dt2)
        {
            return dt1 == dt2;
        }

        [SecuritySafeCritical()]
        internal static bool DateTime_Safecritical_LessThan(System.DateTime dt1, System.DateTime dt2)
        {
            return dt1 < dt2;
        }

        [SecuritySafeCritical()]
        internal static void GC_Safecritical_SuppressFinalize<T0>(T0 objPlaceHolder0)
        {
            System.GC.SuppressFinalize(objPlaceHolder0);
        }

        [SecuritySafeCritical()]
        internal static void Monitor_Safecritical_Exit<T0>(T0 lockObject)
        {
            // Must follow a matching enter by the same thread on the same object, or the framework
            // throws SynchronizationLockException.
            System.Threading.Monitor.Exit(lockObject);
        }

        [SecuritySafeCritical()]
        internal static string Regex_Safecritical_Escape<T0>(T0 pattern)
            where T0 : class
        {
            // The cast through object lets any reference type in; a non-string throws
            // InvalidCastException, and null reaches Regex.Escape, which throws.
            return System.Text.RegularExpressions.Regex.Escape((string)(object)pattern);
        }

        [SecuritySafeCritical()]
        internal static string Path_Safecritical_GetFileNameWithoutExtension<T0>(T0 strFileName)
            where T0 : class
        {
            return System.IO.Path.GetFileNameWithoutExtension((string)(object)strFileName);
        }

        [SecuritySafeCritical()]
        internal static byte[] Encoding_Safecritical_GetBytes<T0, T1>(T1 objEncoding, T0 strText)
            where T0 : class
            where T1 : System.Text.Encoding
        {
            return objEncoding.GetBytes((string)(object)strText);
        }

        [SecuritySafeCritical()]
        internal static System.Text.StringBuilder StringBuilder_Safecritical_Append<T0>(T0 sb, char c)
            where T0 : System.Text.StringBuilder
        {
            return sb.Append(c);
        }
    }
}
