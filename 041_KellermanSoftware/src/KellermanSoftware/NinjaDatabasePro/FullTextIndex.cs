    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Provides a regular expression index for full text based searching of strings of any length
    /// </summary>
    /// <typeparam name="T">The type of the table</typeparam>
    public class FullTextIndex<T> : SingleIndex<T, string> where T : class, new()
    {
        /// <summary>
        /// Returns all records that match the provided regular expression. This method will cause a table scan!
        /// </summary>
        /// <param name="searchRegex">A valid regular expression</param>
        /// <returns>All records matching the regular expression</returns>
        public List<SingleIndexRecord<T, string>> SearchByRegex(Regex searchRegex)
        {
            // Every record is tested against the pattern. A null Index makes IsMatch throw
            // ArgumentNullException.
            return Query().Where(x => searchRegex.IsMatch(x.Index)).ToList();
        }

        /// <summary>
        /// Returns all records having the phrase. This method will cause a table scan!
        /// </summary>
        /// <param name="phrase">The phrase to search for</param>
        /// <param name="ignoreCase">Whether or not to ignore case</param>
        /// <returns>All records matching the phrase</returns>
        public List<SingleIndexRecord<T, string>> SearchPhrase(string phrase, bool ignoreCase)
        {
            // The phrase is escaped, so characters such as "." or "*" match literally. For
            // example, "a.b" matches only the exact text "a.b".
            Regex phraseRegex = BuildRegex(phrase, ignoreCase);

            return Query().Where(x => phraseRegex.IsMatch(x.Index)).ToList();
        }

        private Regex BuildRegex(string text, bool ignoreCase)
        {
            // Compiled trades a slower construction for faster matching, which pays off across a
            // scan of every record.
            if (ignoreCase)
                return (new Regex(Regex.Escape(text), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled));
            else
                return (new Regex(Regex.Escape(text), RegexOptions.Multiline | RegexOptions.Compiled));
        }

        /// <summary>
        /// Returns a result set where ALL of the keywords exist in the text field in no particular order
        /// </summary>
        /// <param name="keywords">The keywords to search for</param>
        /// <returns>The result set</returns>
        /// <param name="ignoreCase">Whether or not to ignore case</param>
        public List<SingleIndexRecord<T, string>> SearchAllKeywords(string keywords, bool ignoreCase)
        {
            // Spaces and commas both act as separators, and empty pieces are dropped. For example,
            // "red, blue" gives two patterns. Each keyword matches as a substring, so "cat" also
            // matches "concatenate".
            var keywordList = keywords.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => BuildRegex(x, ignoreCase)).ToList();

            // If the keywords hold only separators, the list is empty and All is true, so every
            // record is returned.
            return (Query().Select(x => new { Matches = keywordList.All(y => y.IsMatch(x.Index)), Entry = x })
                .Where(x => x.Matches == true)
                .Select(x => x.Entry)).ToList();
        }

        /// <summary>
        /// Returns a result set where ANY of the keywords exist in the text field
        /// </summary>
        /// <param name="keywords">The keywords to search for</param>
        /// <param name="ignoreCase">Whether or not to ignore case</param>
        /// <returns>The result set</returns>
        public List<SingleIndexRecord<T, string>> SearchAnyKeywords(string keywords, bool ignoreCase)
        {
            // If the keywords hold only separators, the list is empty and Any is false, so no
            // record is returned.
            var keywordList = keywords.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => BuildRegex(x, ignoreCase)).ToList();

            return	(Query().Select(x => new { Matches = keywordList.Any(y => y.IsMatch(x.Index)), Entry = x })
                .Where(x => x.Matches == true)
                .Select(x => x.Entry)).ToList();
        }
    }
}
