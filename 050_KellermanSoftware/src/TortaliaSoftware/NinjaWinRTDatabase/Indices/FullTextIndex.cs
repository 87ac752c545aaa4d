#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

#endregion

namespace TortaliaSoftware.NinjaWinRTDatabase.Indices
{
    public class FullTextIndex<T> : SingleIndex<T, string> where T : class, new()
    {
        /// <summary>
        /// Search the index by regex
        /// </summary>
        /// <param name="searchRegex"></param>
        /// <returns></returns>
        public List<SingleIndexRecord<T, string>> SearchByRegex(Regex searchRegex)
        {
            // The caller's regex is used as given, with its own options and case rules.
            var query = Query().Where(x => MemoryStorage.MatchesPattern(searchRegex, x.Index));
            return query.ToList();
        }

        /// <summary>
        /// Search for a phrase in the index
        /// </summary>
        /// <param name="phrase"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public List<SingleIndexRecord<T, string>> SearchPhrase(string phrase, bool ignoreCase)
        {
            Regex regex = CreateRegex(phrase, ignoreCase);

            var query = Query().Where(x => MemoryStorage.MatchesPattern(regex, x.Index));
            return query.ToList();
        }

        /// <summary>
        /// Search the index for records that have ALL keywords
        /// </summary>
        /// <param name="keywords"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public List<SingleIndexRecord<T, string>> SearchAllKeywords(string keywords, bool ignoreCase)
        {
            // Spaces and commas both separate keywords, and empty entries are dropped, so "a,, b"
            // yields two keywords.
            string[] words = Field.SplitText(keywords, new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            // One regex is built per keyword before the query runs, rather than once per record.
            List<Regex> regexes = words.Select(x => CreateRegex(x, ignoreCase)).ToList();

            // With no keywords left after splitting, All over an empty list is true, so every
            // record in the index is returned.
            var query = Query().Where(x => regexes.All(r => MemoryStorage.MatchesPattern(r, x.Index)));
            return query.ToList();
        }

        /// <summary>
        /// Search the index for records that have ANY keyword
        /// </summary>
        /// <param name="keywords"></param>
        /// <param name="ignoreCase"></param>
        /// <returns></returns>
        public List<SingleIndexRecord<T, string>> SearchAnyKeywords(string keywords, bool ignoreCase)
        {
            string[] words = Field.SplitText(keywords, new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<Regex> regexes = words.Select(x => CreateRegex(x, ignoreCase)).ToList();

            // Any over an empty list is false, so a blank or all-separator keywords string returns
            // no records, the opposite of SearchAllKeywords.
            var query = Query().Where(x => regexes.Any(r => MemoryStorage.MatchesPattern(r, x.Index)));
            return query.ToList();
        }

        /// <summary>
        /// The phrase is escaped before being used as a pattern, so it is matched as literal text;
        /// Multiline only changes how ^ and $ behave.
        /// </summary>
        private Regex CreateRegex(string phrase, bool ignoreCase)
        {
            if (ignoreCase)
                return new Regex(MemberDescriptor.EscapePattern(phrase), RegexOptions.IgnoreCase | RegexOptions.Multiline);
            else
                return new Regex(MemberDescriptor.EscapePattern(phrase), RegexOptions.Multiline);
        }
    }
}
