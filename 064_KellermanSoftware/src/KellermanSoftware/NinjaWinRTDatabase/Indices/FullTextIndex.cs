using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// This is the recommended full text index strategy for word searching
    /// </summary>
    /// <typeparam name="T">POCO to index</typeparam>    
    public class FullTextIndex<T> : SingleIndex<T, string> where T : class, new()
    {
        /// <summary>
        /// Only spaces and commas split keywords, so tabs and newlines stay inside a keyword and
        /// are then matched literally.
        /// </summary>
        private static readonly char[] keywordSplitChars = { ' ', ',' };

        /// <summary>
        /// Searches for words based on a Regex pattern
        /// </summary>
        /// <param name="searchRegex">Regex to match against text property</param>        
        public List<SingleIndexRecord<T, string>> SearchByRegex(Regex searchRegex)
        {            
            // The caller's pattern is used as given, including its own options and anchors.
            return Query().Where(g => searchRegex.IsMatch(g.Index)).ToList();
        }

        /// <summary>
        /// Searches for phrases based on partial matches
        /// 
        /// Example: SearchPhrase("male mal al ", false)
        /// Example: SearchPhrase("MALE MaL AL ", true)
        /// </summary>
        /// <param name="phrase">A phrase to match literally</param>  
        /// <param name="ignoreCase">Should we search ignoring case?</param>
        public List<SingleIndexRecord<T, string>> SearchPhrase(string phrase, bool ignoreCase)
        {                     
            // The pattern is built once per call rather than once per record.
            Regex phraseRegex = compileRegex(phrase, ignoreCase);
         
            // The match is a substring match, so "mal" also finds "female".
            return  Query().Where(g => phraseRegex.IsMatch(g.Index)).ToList();            
        }

        /// <summary>
        /// Searches across all indexes to match required keywords
        /// </summary>
        /// <param name="keywords">Keywords broken up by spaces or commas. Must all match attributes to appear in results</param>        
        /// <param name="ignoreCase">Should we search ignoring case?</param>
        public List<SingleIndexRecord<T, string>> SearchAllKeywords(string keywords, bool ignoreCase)
        {
            //First create a list of regex based on the required keywords we were populated with
            var requiredKeywords = keywords.Split(keywordSplitChars, StringSplitOptions.RemoveEmptyEntries).Select(g => compileRegex(g, ignoreCase)).ToList();
            
            //Return the intersection of the linq queries for each required keyword
            var query = Query().Where(g => requiredKeywords.All(regex => regex.IsMatch(g.Index)));

            // If the keywords are empty or only separators, the list is empty and All is true for
            // every record, so every record is returned.
            return query.ToList();
        }

        /// <summary>
        /// Searches across all indexes to match any optional keywords
        /// </summary>
        /// <param name="keywords">Keywords broken up by spaces or commas. Only one attribute has to match to appear in results</param>        
        /// <param name="ignoreCase">Should we search ignoring case?</param>
        public List<SingleIndexRecord<T, string>> SearchAnyKeywords(string keywords, bool ignoreCase)
        {
            //First create a list of regex based on the optional keywords we were populated with
            var optionalKeywords = keywords.Split(keywordSplitChars, StringSplitOptions.RemoveEmptyEntries)
                .Select(g => compileRegex(g, ignoreCase)).ToList();

            //Return the union of the linq queries for each optional keyword            
            var results = Query().Where(g => optionalKeywords.Any(regex => regex.IsMatch(g.Index)));

            // If the keywords are empty or only separators, the list is empty and Any is false for
            // every record, so nothing is returned.
            return results.ToList();
        }

        private Regex compileRegex(string keyword, bool ignoreCase)
        {
            // Escaping makes the keyword match literally, so ".", "*" or "(" in user input are
            // searched as plain characters and can never make the pattern invalid. Multiline has
            // no effect on an escaped pattern, since it contains no ^ or $ anchors.
            if (ignoreCase) return new Regex(Regex.Escape(keyword), RegexOptions.Multiline | RegexOptions.IgnoreCase);
            else return new Regex(Regex.Escape(keyword), RegexOptions.Multiline);
        }
    }
}
