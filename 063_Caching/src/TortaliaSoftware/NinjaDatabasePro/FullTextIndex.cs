#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

#endregion

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This class provides full text search capabilities
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FullTextIndex<T> : SingleIndex<T, string> where T : class,new()
    {
        /// <summary>
        /// Called when searching for a constant value. For example "Fred" or "City, State"
        /// </summary>
        private Regex GetFullTextRegex(string text, bool ignoreCase)
        {
            // The text is escaped so characters such as "." or "(" match literally. For example
            // "City, State" matches only that exact text.
            string search = Regex.Escape(text);
            if (ignoreCase)
            {
                return new Regex(search, RegexOptions.Multiline | RegexOptions.IgnoreCase);    
            }
            
            return new Regex(search, RegexOptions.Multiline);
        }
        
        /// <summary>
        /// This method performs a regex search against the table values
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchByRegex(Regex searchRegex)
        {
            // The index values come from Query(), so the order is the stored one, which is sorted
            // only after SortIndex has run.
            return (from c in Query() where searchRegex.IsMatch(c.Index) select c).ToList();
        }

        /// <summary>
        /// This method performs a constant value search against the table values
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchPhrase(string phrase, bool ignoreCase)
        {
            Regex search = GetFullTextRegex(phrase, ignoreCase);

            return (from c in Query() where search.IsMatch(c.Index) select c).ToList();
        }
        
        /// <summary>
        /// This method performs a match against the table values
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchAllKeywords(string keywords, bool ignoreCase)
        {
            // Spaces and commas separate keywords and empty pieces are dropped, so "red, blue"
            // gives two patterns. Each keyword is matched as a substring, so "red" also matches
            // "bored".
            var searches = (from c in keywords.Split(new[] {' ', ','}, StringSplitOptions.RemoveEmptyEntries) select GetFullTextRegex(c, ignoreCase)).ToList();
            
            // All() is true for an empty sequence, so a keyword string with no words returns every
            // record.
            var matches = (from c in Query() select new {c, matches = searches.All(s => s.IsMatch(c.Index))}).Where(@t => @t.matches).ToList();
            return matches.Select(@t => @t.c).ToList();
        }

        /// <summary>
        /// This method performs an Any match against the table values
        /// </summary>
        public List<SingleIndexRecord<T, string>> SearchAnyKeywords(string keywords, bool ignoreCase)
        {
            var searches = (from c in keywords.Split(new[] {' ', ','}, StringSplitOptions.RemoveEmptyEntries) select GetFullTextRegex(c, ignoreCase)).ToList();
            
            // Any() is false for an empty sequence, so a keyword string with no words returns no
            // records.
            var matches = (from c in Query() select new {c, matches = searches.Any(s => s.IsMatch(c.Index))}).Where(@t => @t.matches).ToList();
            return matches.Select(@t => @t.c).ToList();
        }
        

    }
}
