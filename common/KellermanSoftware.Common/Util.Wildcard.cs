using System.Text;
using System.Text.RegularExpressions;

namespace KellermanSoftware.Common
{
    /// <summary>
    ///     Wildcard matching of cache keys (the private copy in 061's StorageProvider, shared here)
    /// </summary>
    public static partial class Util
    {
        /// <summary>
        /// Convert a wildcard to a regular expression
        /// </summary>
        /// <param name="wildcard">Wildcard expression such as burger*</param>
        /// <returns>Regular expression such as burger.*</returns>
        public static Regex WildcardToRegex(string wildcard)
        {
            StringBuilder sb = new StringBuilder(wildcard.Length + 8);
            // Anchoring at both ends makes the wildcard match the whole key. Without it, "burger"
            // would match any key that merely contains the word.
            sb.Append(@"\A"); // match from beginning

            for (int i = 0; i < wildcard.Length; i++)
            {
                char c = wildcard[i];
                switch (c)
                {
                    case '*':
                        sb.Append(@".*");  // * matches anything
                        break;
                    case '?':
                        sb.Append(@"."); // ? Matches one instance of anything
                        break;
                    case '\\':
                        // A trailing backslash with nothing after it is dropped.
                        if (i < wildcard.Length - 1)
                        {
                            sb.Append(Regex.Escape(wildcard[++i].ToString())); //Backslash escapes the next character
                        }
                        break;
                    default:
                        // Every other character is escaped, so regex metacharacters such as '.' or
                        // '+' in the wildcard match literally.
                        sb.Append(Regex.Escape(c.ToString()));
                        break;
                }
            }

            sb.Append(@"\z"); //Must match till the end of the string
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase);
        }
    }
}
