/*
 * Swaps only the first ordinal, case-sensitive match of a search string for a replacement,
 * returning the text unchanged when there is no match.
 */
using System;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    internal static partial class AbbreviationExpander
    {
        /// <summary>
        /// Replaces the first occurrence of search in text
        /// </summary>
        private static string ReplaceFirst(string text, string search, string replace)
        {
            // An empty search is found at index 0, so the replacement is put in front of the text.
            int index = text.IndexOf(search, StringComparison.Ordinal);
            if (index < 0) return text;

            // For example, "abcabc" with "bc" replaced by "X" gives index 1, then "a" + "X" +
            // "abc" = "aXabc".
            return text.Substring(0, index) + replace + text.Substring(index + search.Length);
        }
    }
}
