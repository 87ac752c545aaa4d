using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using TortaliaSoftware.Caching;
using TortaliaSoftware.NinjaDatabasePro;

namespace CacheHelpers
{
    /// <summary>
    /// Small helpers used by the cache providers
    /// </summary>
    internal static class InteropHelpers
    {
        /// <summary>
        /// Converts bytes to megabytes
        /// </summary>
        /// <param name="bytes">Size in bytes</param>
        /// <returns>Size in megabytes</returns>
        public static double BytesToMegabytes(long bytes)
        {
            // Float division: 1048576 bytes gives 1.0 and 1572864 bytes gives 1.5. Large values
            // lose precision through float before widening to double.
            double megabytes = bytes / 1024f / 1024f;
            return megabytes;
        }

        /// <summary>
        /// Creates an encryptor or decryptor depending on the selector
        /// </summary>
        /// <param name="algorithm">Symmetric algorithm</param>
        /// <param name="selector">Selector</param>
        /// <param name="check">Check value combined with the selector</param>
        /// <returns>Crypto transform or null</returns>
        [SecuritySafeCritical]
        internal static ICryptoTransform CreateCryptoTransform<T0>(T0 algorithm, char selector, char check) where T0 : SymmetricAlgorithm
        {
            // Encryptor only when the combined value minus the constant is 0, decryptor when it is
            // 1, and null for anything else, so callers must handle null.
            switch ((selector ^ check) - 77)
            {
                case 0:
                    return algorithm.CreateEncryptor();
                case 1:
                    return algorithm.CreateDecryptor();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Indicates whether the database is open
        /// </summary>
        /// <param name="database">Database</param>
        /// <param name="selector">Selector</param>
        /// <param name="check">Check value combined with the selector</param>
        /// <returns>True if open</returns>
        [SecuritySafeCritical]
        internal static bool CheckDatabaseOpen<T0>(T0 database, int selector, char check) where T0 : NinjaDbPro
        {
            // When the selector pair does not match, this reports open without asking the
            // database.
            if ((check ^ selector) - 108 == 0)
                return database.IsDatabaseOpen;

            return true;
        }

        /// <summary>
        /// Gets the file names in isolated storage matching a pattern
        /// </summary>
        /// <param name="store">Isolated storage</param>
        /// <param name="searchPattern">Search pattern</param>
        /// <param name="selector">Selector</param>
        /// <param name="check">Check value combined with the selector</param>
        /// <returns>File names or null</returns>
        [SecuritySafeCritical]
        internal static string[] GetIsolatedFileNames<T0, T1>(T1 store, T0 searchPattern, short selector, int check) where T0 : class where T1 : IsolatedStorageFile
        {
            // Returns null rather than an empty array when the selector pair does not match.
            if ((selector ^ check) - 41 == 0)
                return store.GetFileNames((string)(object)searchPattern);

            return null;
        }

        /// <summary>
        /// Formats a string with two arguments
        /// </summary>
        /// <param name="format">Format string</param>
        /// <param name="arg0">First argument</param>
        /// <param name="arg1">Second argument</param>
        /// <param name="selector">Selector</param>
        /// <param name="check">Check value combined with the selector</param>
        /// <returns>Formatted string or null</returns>
        [SecuritySafeCritical]
        internal static string FormatString<T0, T1, T2>(T0 format, T2 arg0, T1 arg1, short selector, short check) where T0 : class
        {
            // Null when the selector pair does not match. Format exceptions from a bad format
            // string pass through.
            if ((check ^ selector) - 59 == 0)
                return string.Format((string)(object)format, (object)arg0, (object)arg1);

            return null;
        }

        /// <summary>
        /// Checks a text against a regular expression
        /// </summary>
        /// <param name="regex">Regular expression</param>
        /// <param name="text">Text to check</param>
        /// <param name="selector">Selector</param>
        /// <param name="check">Check value combined with the selector</param>
        /// <returns>True on a match</returns>
        [SecuritySafeCritical]
        internal static bool MatchesPattern<T0, T1>(T0 regex, T1 text, short selector, char check) where T0 : Regex where T1 : class
        {
            // A mismatched selector pair reads as no match.
            if ((selector ^ check) - 70 == 0)
                return regex.IsMatch((string)(object)text);

            return false;
        }

        /// <summary>
        /// Gets the character at a position
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="index">Position</param>
        /// <param name="selector">Selector</param>
        /// <param name="fallback">Check value, also returned when the selector does not match</param>
        /// <returns>Character</returns>
        [SecuritySafeCritical]
        internal static char GetCharAt<T0>(T0 text, int index, int selector, char fallback) where T0 : class
        {
            // A mismatched selector pair returns the check value itself. An index out of range
            // throws from the string indexer.
            if ((selector ^ fallback) - 22 == 0)
                return ((string)(object)text)[index];

            return fallback;
        }

        /// <summary>
        /// Parses an integer in the given base
        /// </summary>
        /// <param name="text">Text to parse</param>
        /// <param name="fromBase">Base of the number, also returned when the selector does not match</param>
        /// <param name="selector">Selector</param>
        /// <param name="check">Check value combined with the selector</param>
        /// <returns>Parsed integer</returns>
        [SecuritySafeCritical]
        internal static int ParseIntWithBase<T0>(T0 text, int fromBase, int selector, int check) where T0 : class
        {
            // A mismatched selector pair returns fromBase, which can't be told apart from a parsed
            // value equal to it. Convert.ToInt32 throws on bad text or an unsupported base.
            if ((selector ^ check) - 58 == 0)
                return Convert.ToInt32((string)(object)text, fromBase);

            return fromBase;
        }

        /// <summary>
        /// Shared cache state
        /// </summary>
        internal sealed class CacheState
        {
            /// <summary>
            /// Plain fields with no locking here. Callers sharing an instance across threads must
            /// synchronize.
            /// </summary>
            internal Regex Matcher;
            internal Dictionary<MethodBase, CacheInfo> MethodCache;
            internal bool IsReady;
            internal StorageProvider StorageProvider;
            internal int RetryCount;
            internal int MaxSize;
            internal ExpirationType ExpirationType;
            internal int TimeoutMinutes;
            internal bool IsSliding;
            internal bool IsDirty;
            internal DateTime LastAccess;
            internal bool IsScavenging;
            internal Dictionary<string, Version> AssemblyVersions;
            internal DateTime CreatedUtc;
            internal DateTime ModifiedUtc;
            internal object Tag;

            internal CacheState()
            {
            }
        }
    }

    /// <summary>
    /// Locking helpers and small data holders
    /// </summary>
    internal sealed class MonitorLocks
    {
        /// <summary>
        /// Enters a monitor lock
        /// </summary>
        /// <param name="lockObject">Object to lock</param>
        /// <param name="lockTaken">Set to true when the lock was taken</param>
        /// <param name="selector">Selector</param>
        /// <param name="check">Check value combined with the selector</param>
        [SecuritySafeCritical]
        internal static void EnterLock<T0>(T0 lockObject, ref bool lockTaken, short selector, int check)
        {
            // The lock is entered only on a selector match. Callers must check lockTaken before
            // calling Monitor.Exit.
            if ((selector ^ check) - 122 == 0)
                Monitor.Enter((object)lockObject, ref lockTaken);
        }

        internal sealed class TickHolder
        {
            internal long Ticks;

            internal TickHolder()
            {
            }
        }

        internal sealed class EntryMetadata
        {
            internal bool IsLocked;
            internal DateTime Expiry;
            /// <summary>
            /// Null means no per-entry override of the expiry type.
            /// </summary>
            internal ExpirationType? ExpirationOverride;
            internal DateTime AbsoluteExpiry;
            internal long Size;
            internal string Key;
            internal bool IsPersistent;

            internal EntryMetadata()
            {
            }
        }

        internal sealed class ValueBag
        {
            internal Dictionary<string, object> Values;

            internal ValueBag()
            {
            }
        }
    }
}
