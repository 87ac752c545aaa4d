using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.FileSearchLibrary.Extensions
{
    /// <summary>
    /// Word-set tests the files-only matchers call on the words of a file name.
    /// </summary>
    internal static class ListExtensions
    {
        /// <summary>
        /// True when any of the values is one of the items.
        /// </summary>
        public static bool ContainsAny<T>(this IEnumerable<T> items, IEnumerable<T> values)
        {
            return values.Any(items.Contains);
        }

        /// <summary>
        /// True when every one of the values is one of the items.
        /// </summary>
        public static bool ContainsAll<T>(this IEnumerable<T> items, IEnumerable<T> values)
        {
            return values.All(items.Contains);
        }
    }
}
