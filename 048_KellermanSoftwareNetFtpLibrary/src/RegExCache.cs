using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// A cached regular expression, no need to recompile the regex
    /// each time the method is called.
    /// </summary>
    internal static class RegexCache
    {
        /// <summary>
        /// Entries are never removed, so every distinct expression stays compiled for the life of
        /// the process.
        /// </summary>
        private static Dictionary<string, Regex> _cache = new Dictionary<string, Regex>();

        public static Regex Find(string expression)
        {
            // The lock makes the check and add atomic; without it two threads could add the same
            // key and one would throw.
            lock (_cache)
            {
                if (!_cache.ContainsKey(expression))
                {
                    _cache.Add(expression, new Regex(expression, RegexOptions.Compiled));
                }

                return _cache[expression];
            }
        }
    }
}
