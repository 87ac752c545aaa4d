/*
 * Provides the string and position helpers that the detection code uses to scan and slice raw
 * user-agent text. FastIndexOf and FastContains do ordinal substring searches, and the URL-keyword
 * check and list matching are built on them. FindBrowserEnd and SetBrowserVersion turn a keyword
 * hit into a browser name and version. SetBrowserVersion relies on the private version-start and
 * version-end scanners. The split-character arrays are shared with DetectionLogic's tokenizer, and
 * GetInt64HashCode and InsertSpaces back DeviceInformation's id and display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace TortaliaSoftware.UserAgentParser
{
    internal static class Common
    {
        /// <summary>
        /// Splits on space and punctuation, so the lower-cased user agent becomes single words such
        /// as "mozilla", "5.0" and "linux".
        /// </summary>
        public static char[] SplitCharacters = new char[] { ' ', '/', '(', ')', '[', ']', ';', '+' };
        /// <summary>
        /// Leaves spaces out of the split set, so phrases inside brackets or between semicolons
        /// stay whole, for example "android 9".
        /// </summary>
        public static char[] BracesAndSemiColonDelimiters = new char[] { '(', ')', '[', ']', ';' };
        /// <summary>
        /// Uses every separator of SplitCharacters except the space, so multi-word browser names
        /// survive the split.
        /// </summary>
        public static char[] SplitNoSpace = new char[] { '(', ')', '[', ']', ';', '/', '+' };
        public static Regex SplitRegex = new Regex(@"[\s/\(\)\[\]]", RegexOptions.Compiled);


        /// <summary>
        /// Hash with low collisions
        /// </summary>        
        public static Int64 GetInt64HashCode(string text)
        {
            // Null and empty input return fixed values without hashing.
            if (text == null)
            {
                return -1;
            }

            if (text == string.Empty)
            {
                return 0;
            }

            // Hashes the UTF-16 little-endian bytes, so the result changes with any difference in
            // case or character.
            var str = Encoding.Unicode.GetBytes(text);

            using (var alg = SHA256.Create())
            {
                var bytes = alg.ComputeHash(str);
                // SHA-256 yields 32 bytes, which are read as four Int64 values at offsets 0, 8, 16
                // and 24 and XOR-folded into one, so every digest byte affects the result.
                return
                    (from i in new[] { 0, 8, 16, 24 }
                     select BitConverter.ToInt64(bytes, i))                     
                     .Aggregate((x, y) => x ^ y);
            }
        }

        /// <summary>
        /// Is the pattern found in the source
        /// </summary>
        public static bool FastContains(string source, string pattern)
        {
            return FastIndexOf(source, pattern) >= 0;
        }

        /// <summary>
        /// Find the pattern in the source
        /// </summary>
        public static int FastIndexOf(string source, string pattern)
        {
            // A null pattern throws, but a null source is not checked here.
            if (pattern == null)
            {
                throw new ArgumentNullException();
            }
            if (pattern.Length == 0)
            {
                // An empty pattern matches at position 0, as string.IndexOf does.
                return 0;
            }
            if (pattern.Length == 1)
            {
                return source.IndexOf(pattern[0]);
            }

            bool found;
            // limit counts the start positions where the whole pattern still fits; for source
            // "xcacd" (5) and pattern "cd" (2) it is 4, so only indices 0 to 3 are tried.
            int limit = source.Length - pattern.Length + 1;
            if (limit < 1)
            {
                return -1;
            }

            // Store the first 2 characters of "pattern"
            char pattern0 = pattern[0];
            char pattern1 = pattern[1];

            // Find the first occurrence of the first character
            int first = source.IndexOf(pattern0, 0, limit);
            while (first != -1)
            {
                // Check for the second character
                if (source[first + 1] != pattern1)
                {
                    // Searches again from just after the rejected candidate, covering indices
                    // first+1 to limit-1. In "xcacd", the 'c' at 1 fails on 'a', and the next
                    // search finds 'c' at 3, which matches "cd" and returns 3.
                    first = source.IndexOf(pattern0, first + 1, limit - first - 1);
                    continue;
                }

                // Check the rest of the pattern
                found = true;
                // The comparison is ordinal and case-sensitive, character by character.
                for (int j = 2; j < pattern.Length; j++)
                {
                    if (source[first + j] != pattern[j])
                    {
                        found = false;
                        break;
                    }
                }

                // If the whole word was found, return its index, otherwise try again
                if (found)
                {
                    return first;
                }

                first = source.IndexOf(pattern0, first + 1, limit - first - 1);
            }

            return -1;
        }

        /// <summary>
        /// This is an approximation of equalsignorecase.
        /// We are only checking lowerUserAgent so only the lower case characters matter.
        /// </summary>
        public static bool ContainsUrlKeywords(string value)
        {
            // The match is case-sensitive, so callers pass the lower-cased user agent.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            if (FastContains(value, "http") ||
                FastContains(value, "www"))
            {
                return true;
            }

            return false;
        }

        public static string MatchByList(DeviceInformation info, List<string> mixed, List<string> lower)
        {
            // The first list entry found in the original-case user agent wins, so list order sets
            // priority.
            foreach (var s in mixed)
            {
                if (FastIndexOf(info.UserAgent, s) >= 0)
                {
                    return s;
                }
            }

            // lower is read in parallel with mixed: a hit on lower[i] in the lower-case text
            // returns the display string mixed[i], so lower must not be longer than mixed.
            for (int i = 0; i < lower.Count(); i++)
            {
                var s = lower[i];

                if (FastIndexOf(info.UserAgentLower, s) >= 0)
                {
                    return mixed[i];
                }
            }                  

            return null;
        }

        /// <summary>
        /// Accepts only ASCII digits and periods, so "4.4.4" and "..." pass, "4.4a" fails, and
        /// empty or null input is false.
        /// </summary>
        public static bool IsNumbersAndPeriods(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            foreach (var c in value)
            {
                switch (c)
                {
                    case '.': break;
                    case '0': break;
                    case '1': break;
                    case '2': break;
                    case '3': break;
                    case '4': break;
                    case '5': break;
                    case '6': break;
                    case '7': break;
                    case '8': break;
                    case '9': break;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes unwanted characters from beginning and ends of the value
        /// </summary>
        public static string TrimChars(string value)
        {
            // Strips the listed characters from both ends only; " 48.0.;" becomes "48.0", and a
            // trailing period is removed as well.
            return value.Trim(new char[] { ' ', ';', ')', '(', '[', ']', '-', '/', '.' });
        }

        /// <summary>
        /// Split a CamelCase value into words with spaces in between
        /// </summary>
        public static string InsertSpaces(string input)
        {   
            // lastIsUpper starts true, so a capital right after the first character does not get a
            // space before it.
            bool isUpper = false;
            bool isWhiteSpace = true;
            bool lastIsUpper = true;
            bool isNextLower = false;

            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            
            var output = new StringBuilder(input.Length + (input.Length / 2));

            // Underscores and hyphens become spaces, and one pass collapses double spaces before
            // the trim.
            input = input.Replace("_", " ");
            input = input.Replace("-", " ");
            input = input.Replace("  ", " ");

            input = input.Trim();
            
            var chars = input.ToCharArray();

            //first letter will always be first - so assume upper
            output.Append(chars[0]);            

            for (int i = 1; i < chars.Length; i++)
            {
                // Digits count as upper case, so "Html5Parser" gets a space before the 5 and
                // becomes "Html 5 Parser".
                isUpper = (chars[i] >= 'A' && chars[i] <= 'Z') || (chars[i] >= '0' && chars[i] <= '9');
                isNextLower = (i < chars.Length - 1) && (chars[i + 1] >= 'a' && chars[i + 1] <= 'z');
                isWhiteSpace = (chars[i] == ' ');                                
                var isLower = (chars[i] >= 'a' && chars[i] <= 'z');

                if (!isWhiteSpace)
                {                  
                    // A capital after a lower-case letter starts a word: for "SmartTv", the 'T'
                    // follows 't', so the result is "Smart Tv".
                    if (isUpper && !lastIsUpper)
                        {
                        output.Append(' ');
                        lastIsUpper = true;

                    }
                    else if (isUpper && isNextLower && lastIsUpper != false)//two or more upper cases
                    {
                        output.Append(' ');
                        lastIsUpper = true;
                    }
                    else if (isLower)
                    {
                        lastIsUpper = false;
                    }

                }
               
                // Whitespace is copied without changing lastIsUpper, so "ab Cd" first builds "ab
                // Cd" with two spaces.
                output.Append(chars[i]);
                
            }
            
            // Collapses the double spaces produced when a space was inserted next to an existing
            // one.
            output.Replace("  ", " ");
            return output.ToString();
        }

        public static string GetLastWord(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Empty entries are dropped, so trailing or repeated spaces are ignored: "Foo Bar "
            // gives "Bar".
            string[] parts = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            return parts[parts.Count() - 1];
        }

        /// <summary>
        /// Find the start by the semi colon before or open paren
        /// </summary>        
        public static int FindStartAfterSemi(string userAgent, int start)
        {
            //Walk back until semi colon or open paren
            for (int i = start; i >= 0; i--)
            {
                // Walks back from start, inclusive, to the nearest ';' or '(' and returns the
                // first index after it and an optional single space. For "Foo; Bar" with start 7,
                // ';' is at 3 and index 4 is a space, so the result is 5.
                if (userAgent[i] == ';' || userAgent[i] == '(')
                {
                    //semi colon with a space
                    if (i + 2 <= start && userAgent[i + 1] == ' ')
                    {
                        return i + 2;
                    }

                    if (i + 1 <= start)
                    {
                        return i + 1;
                    }

                    // The delimiter sits at start itself, so its own index is returned.
                    return i;
                }
            }


            //start of the user agent
            return 0;
        }

        /// <summary>
        /// find the end by open paren, semi colon, or space
        /// </summary>
        public static int FindEnd(string userAgent, int start, bool lookForSpace)
        {
            // Returns -1 when start is the last index or beyond, because nothing can follow it.
            if (start >= userAgent.Length - 1)
            {
                return -1;
            }

            var endPositions = new Dictionary<char, int>
            {
                {'(', -1},
                {';', -1},
                {')', -1}
            };

            //This is the start of a UA
            if (start == 0)
            {
                // At the very start of a user agent, the token ends at the first '(' (or -1),
                // whatever lookForSpace says.
                return userAgent.IndexOf('(');
            }

            if (lookForSpace)
            {
                endPositions.Add(' ', -1);
            }

            // The keys are copied to a list so that their values can be overwritten while
            // iterating.
            foreach (char c in endPositions.Keys.ToList())
            {
                endPositions[c] = userAgent.IndexOf(c, start);
            }

            int first = -1;
            // Keeps the smallest non-negative position: a -1 value is replaced by whichever later
            // key was found. For "Mozilla/5.0 (Windows NT 10.0; Win64)" with start 13, this gives
            // ';' at 28, or the space at 20 when spaces count.
            foreach (char key in endPositions.Keys)
            {
                if (first == -1)
                {
                    first = endPositions[key];
                    continue;
                }

                if (endPositions[key] > -1 && endPositions[key] < first)
                {
                    first = endPositions[key];
                }
            }

            return first;
        }

        /// <summary>
        /// Set the info.BrowserVersion property
        /// </summary>        
        public static void SetBrowserVersion(DeviceInformation info, string userAgent, int versionSeparator)
        {
            // Gives up when the separator is the last character, since no version text can follow.
            if (versionSeparator >= userAgent.Length - 1)
            {
                return;
            }

            int versionStart = FindVersionStart(userAgent, versionSeparator);
            if (versionStart < 0)
            {
                return;
            }

            // If "Build" appears after the version start, spaces are not treated as the end, so
            // text such as "4.0 Build 123" stays together until ';', ')', '(' or '|'.
            bool lookForSpaces = userAgent.IndexOf("Build", versionStart, StringComparison.CurrentCulture) < 0;
            int versionEnd = FindVersionEnd(userAgent, versionStart, lookForSpaces);

            // With no terminator, the rest of the string is taken as the version.
            if (versionEnd == -1)
            {
                info.BrowserVersion = TrimChars(userAgent.Substring(versionStart));
                return;
            }

            if (versionEnd - versionSeparator > 0)
            {
                info.BrowserVersion = TrimChars(userAgent.Substring(versionStart, versionEnd - versionStart));
            }
        }

        private static int FindVersionStart(string userAgent, int versionSeparator)
        {
            // A slash separator means the version starts right after it.
            if (userAgent[versionSeparator] == '/')
            {
                return versionSeparator + 1;
            }

            // Otherwise scans forward for the first digit; a ';' reached first means there is no
            // version in this segment.
            for (int i = versionSeparator; i < userAgent.Length; i++)
            {
                char c = userAgent[i];

                if (Char.IsNumber(c))
                {
                    return i;
                }

                if (c == ';')
                {
                    return -1;
                }
            }

            // With neither a digit nor a ';' before the end, the character after the separator is
            // used.
            return versionSeparator + 1;
        }

        private static int FindVersionEnd(string userAgent, int start, bool lookForSpaces)
        {
            // Returns the first terminator at or after start, or -1 so that the caller takes the
            // rest of the string. For "Foo/1.2.3 (X)" with start 4, the space at 9 ends the
            // version "1.2.3".
            for (int i = start; i < userAgent.Length; i++)
            {
                char c = userAgent[i];

                if (lookForSpaces && c == ' ')
                {
                    return i;
                }

                if (c == '|')
                {
                    return i;
                }

                if (c == ';')
                {
                    return i;
                }

                if (c == ')')
                {
                    return i;
                }

                if (c == '(')
                {
                    return i;
                }
            }

            return -1;
        }

        public static int FindBrowserEnd(string userAgent, int start)
        {
            //Walk forward until / or ; or ( or ) or [ or ] or number/space/(space for v

            char last = '?';

            // last begins as '?', so the rules that depend on a preceding space or period cannot
            // fire on the first character.
            for (int i = start; i < userAgent.Length; i++)
            {
                char c = userAgent[i];

                // A " v" followed by a digit, as in "Foo v2", ends the name at the 'v', so the 'v'
                // is not part of the name.
                if (last == ' ' && c == 'v' && i + 1 < userAgent.Length && Char.IsNumber(userAgent[i + 1]))
                {
                    return i;
                }

                // A digit after a space ends the name, so "Foo 12" yields the end index of the
                // '1'.
                if (last == ' ' && Char.IsNumber(c))
                {
                    return i;
                }

                if (c == '/')
                {
                    return i;
                }

                if (c == ';')
                {
                    return i;
                }

                if (c == ')')
                {
                    return i;
                }

                if (c == '(')
                {
                    return i;
                }

                if (c == '[')
                {
                    return i;
                }

                if (c == ']')
                {
                    return i;
                }

                // A space after a period ends the name as well.
                if (c == ' ' && last == '.')
                {
                    return i;
                }

                last = c;
            }

            return -1;
        }
    }
}
