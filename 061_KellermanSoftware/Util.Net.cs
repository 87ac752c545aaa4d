using System;
using System.IO;

namespace KellermanSoftware.Caching
{
    /// <summary>
    ///     The helpers the .NET providers (032) call that its Util lacks
    /// </summary>
    internal static partial class Util
    {
        /// <summary>
        ///     The default directory of the Ninja cache database, under the store it uses
        /// </summary>
        internal static string GetDefaultDirectory()
        {
            return Path.Combine("KellermanSoftware", "NinjaCache");
        }

        /// <summary>
        ///     The default name of the Ninja cache database
        /// </summary>
        internal static string GetDefaultFilename()
        {
            return "CacheDatabase";
        }

        /// <summary>
        ///     The bytes a string's characters take in memory (two a character)
        /// </summary>
        internal static long GetStringSize(this string value)
        {
            return value.Length * sizeof(char);
        }
    }
}
