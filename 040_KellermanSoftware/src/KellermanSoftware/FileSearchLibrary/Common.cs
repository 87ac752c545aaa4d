/*
 * Shared string helpers for the search library: splitting text into words on a fixed delimiter
 * set, dropping boolean operator words, formatting elapsed time, hashing, cutting out tagged
 * spans, wildcard comparison and edit distance. The only state is the delimiter array, which
 * GetWords reads on every call.
 */
namespace KellermanSoftware.FileSearchLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    internal static class Common
    {
        /// <summary>
        /// Hyphen is not listed, so "well-known" stays one word; the array is public and mutable,
        /// and a change to it alters how every caller splits words.
        /// </summary>
        public static char[] Delimiters = {'\t', '\r', '\n', '\0', ' ', '`', '=', '[', ']', '\\', ';', '\'', ',', '.', '/', '~', '!', '@', '#', '$', '%', '^', '&', '(', ')', '{', '}', ':', '"', '<', '>', '?', '+', '_', '*', '|'};

        public static string MillisecondsToTimeLapse(long milliseconds)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(milliseconds);

            string value;

            // Each unit has one branch for exactly one whole unit and one for more, and the
            // largest unit present leads the string. For 90,061,001 ms TotalDays is about 1.04, so
            // this branch gives "1 day, 1 hrs, 1 mins, 1 secs, 1 ms", which the replacements below
            // turn into "1 day, 1 hr, 1 min, 1 sec, 1 ms".
            if ((long) ts.TotalDays == 1)
            {
                value = $"{ts.Days:n0} day, {ts.Hours:n0} hrs, {ts.Minutes:n0} mins, {ts.Seconds:n0} secs, {ts.Milliseconds:n0} ms";
            }
            else if (ts.TotalDays >= 1)
            {
                value = $"{ts.Days:n0} days, {ts.Hours:n0} hrs, {ts.Minutes:n0} mins, {ts.Seconds:n0} secs, {ts.Milliseconds:n0} ms";
            }
            else if ((long) ts.TotalHours == 1)
            {
                value = $"{ts.Hours:n0} hr, {ts.Minutes:n0} mins, {ts.Seconds:n0} secs, {ts.Milliseconds:n0} ms";
            }
            else if (ts.TotalHours >= 1)
            {
                value = $"{ts.Hours:n0} hrs, {ts.Minutes:n0} mins, {ts.Seconds:n0} secs, {ts.Milliseconds:n0} ms";
            }
            else if ((long) ts.TotalMinutes == 1)
            {
                value = $"{ts.Minutes:n0} min, {ts.Seconds:n0} secs, {ts.Milliseconds:n0} ms";
            }
            else if (ts.TotalMinutes >= 1)
            {
                value = $"{ts.Minutes:n0} mins, {ts.Seconds:n0} secs, {ts.Milliseconds:n0} ms";
            }
            else if ((long) ts.TotalSeconds == 1)
            {
                value = $"{ts.Seconds:n0} sec, {ts.Milliseconds:n0} ms";
            }
            else if (ts.TotalSeconds >= 1)
            {
                value = $"{ts.Seconds:n0} secs, {ts.Milliseconds:n0} ms";
            }
            else
            {
                value = $"{ts.Milliseconds:n0} ms";
            }

            // The leading space keeps counts such as 11 or 21 plural, since " 11 hrs" does not
            // contain " 1 hrs".
            value = value.Replace(" 1 hrs", " 1 hr");
            value = value.Replace(" 1 mins", " 1 min");
            value = value.Replace(" 1 secs", " 1 sec");

            return value;
        }

        public static List<string> RemoveBooleanExpression(List<string> words)
        {
            // Works on a copy, so the caller's list is unchanged; only these three casings are
            // removed, so "aNd" survives.
            var filteredWords = words.ToList();
            filteredWords.RemoveAll(o => o == "and");
            filteredWords.RemoveAll(o => o == "or");
            filteredWords.RemoveAll(o => o == "And");
            filteredWords.RemoveAll(o => o == "Or");
            filteredWords.RemoveAll(o => o == "AND");
            filteredWords.RemoveAll(o => o == "OR");

            return filteredWords;
        }

        public static List<string> GetWords(string value)
        {
            // Runs of delimiters leave no empty entries: "a..b" gives ["a", "b"], and a string of
            // only delimiters gives an empty list.
            return value.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = MD5.Create();
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // X2 writes two uppercase hex digits per byte, so the 16-byte MD5 digest becomes
                // 32 characters.
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        public static string ReplaceAllTags(string text, string beginTag, string endTag, string replaceText)
        {
            // Each pass searches again from the start of the rewritten text and replaces the first
            // begin tag through the end of the next end tag. With "<", ">" and an empty
            // replacement, "a<b>c<d>e" becomes "ac<d>e" and then "ace".
            for (int start = text.IndexOf(beginTag, StringComparison.Ordinal); start >= 0; start = text.IndexOf(beginTag, StringComparison.Ordinal))
            {
                if (start + 1 > text.Length - 1)
                {
                    return text;
                }

                int end = text.IndexOf(endTag, start + 1, StringComparison.Ordinal);
                // IndexOf gives -1 when no end tag follows, so this tag and any later ones are
                // left in place.
                if (end <= 0)
                {
                    return text;
                }

                string beginning;

                if (start == 0)
                {
                    beginning = string.Empty;
                }
                else
                {
                    beginning = text.Substring(0, start);
                }

                string leftover = text.Substring(end + endTag.Length); 

                text = beginning + replaceText + leftover;
            }

            return text;
        }

        /// <summary>Compares the string against a given pattern.</summary>
        /// <param name="text">The string.</param>
        /// <param name="wildcardPattern">The pattern to match, where "*" means any sequence of characters, and "?" means any single character.</param>
        /// <returns><c>true</c> if the string matches the given pattern; otherwise <c>false</c>.</returns>
        private static bool EqualsWildcard(this string text, string wildcardPattern)
        {
            // Empty pattern can only match empty string
            if (wildcardPattern.Length == 0) return (text.Length == 0);

            // Empty string can only match a pattern that is empty or only contains asterisks
            if (text.Length == 0 && wildcardPattern.Trim('*').Length == 0) return true;
            if (text.Length == 0) return false;

            // Regular wildcard, chop first character
            if (wildcardPattern[0] == '*' && wildcardPattern.Length > 1)
            {
                // Tries every suffix of the text against the rest of the pattern, so the star
                // absorbs any number of characters. For "abc" against "a*c", "bc" is tried against
                // "*c": "bc" fails on 'b', while "c" matches "c" and both then reach the
                // empty-pattern check.
                for (int i = 0; i < text.Length; i++)
                {
                    if (EqualsWildcard(text.Substring(i), wildcardPattern.Substring(1))) return true;
                }
            }
            else if (wildcardPattern[0] == '*')
            {
                return true;
            }
            else if (wildcardPattern[0] == text[0] || wildcardPattern[0] == '?')
            {
                return EqualsWildcard(text.Substring(1), wildcardPattern.Substring(1));
            }

            return false;
        }

        public static bool EqualsWildcard(this string text, string wildcardString, bool ignoreCase)
        {
            // Null inputs act as empty strings, so a null text matches only an empty or all-star
            // pattern.
            text = text ?? string.Empty;
            wildcardString = wildcardString ?? string.Empty;
            if (ignoreCase)
            {
                // Case is ignored by lowercasing both sides before the case-sensitive comparison.
                return EqualsWildcard(text.ToLower(), wildcardString.ToLower());
            }

            return EqualsWildcard(text, wildcardString);
        }

        /// <summary>
        ///     Computes the Levenshtein distance between two strings.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static int CalculateLevenshtein(string source1, string source2)
        {
            var N = source1.Length;
            var M = source2.Length;
            // D[i, j] holds the distance between the first i characters of source1 and the first j
            // characters of source2.
            var D = new int[N + 1, M + 1];

            // Step 1
            if (N == 0)
            {
                return M;
            }

            if (M == 0)
            {
                return N;
            }

            // Step 2
            for (var i = 0; i <= N; D[i, 0] = i++)
            {
            }

            for (var j = 0; j <= M; D[0, j] = j++)
            {
            }

            // Step 3
            for (var i = 1; i <= N; i++)
            {
                //Step 4
                for (var j = 1; j <= M; j++)
                {
                    // Step 5
                    var cost = source2[j - 1] == source1[i - 1] ? 0 : 1;

                    // Step 6
                    D[i, j] = Math.Min(Math.Min(D[i - 1, j] + 1, D[i, j - 1] + 1), D[i - 1, j - 1] + cost);
                }
            }

            // Step 7
            return D[N, M];
        }
    }
}
