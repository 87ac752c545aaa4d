using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.LocationMatching
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    ///     Returns the locations of matches from a regular expression search
    /// </summary>
    internal class RegularExpressionLocationLogic : ILocationMatchLogic
    {
        /// <summary>
        ///     Constructs this 
        /// </summary>
        public RegularExpressionLocationLogic()
        {
            SearchExpressionType = SearchExpressionType.RegularExpression;
        }

        /// <summary>
        ///     The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType { get; set; }

        /// <summary>
        ///     Returns the locations in the file where the criteria matched
        /// </summary>
        /// <param name="searchParms">The search criteria</param>
        /// <param name="fileText">The text of the file to search</param>
        /// <returns></returns>
        public List<MatchLocation> GetMatchLocations(SearchParms searchParms, string fileText)
        {
            // Regex hits are collected per line, then every occurrence of each distinct hit is
            // located in the whole text.
            List<string> matchedText = GetMatchedTexts(searchParms, fileText);
            List<MatchLocation> result = new List<MatchLocation>();

            foreach (string word in matchedText)
            {
                int index = 0;
                while (index >= 0)
                {
                    if (searchParms.CaseSensitive)
                    {
                        index = fileText.IndexOf(word, index, System.StringComparison.Ordinal);
                    }
                    else
                    {
                        index = fileText.IndexOf(word, index, System.StringComparison.OrdinalIgnoreCase);
                    }

                    if (index >= 0)
                    {
                        result.Add(new MatchLocation(index, word.Length, fileText.Substring(index, word.Length)));
                        // The search resumes past the matched text (at least one character, as a
                        // pattern can match empty text).
                        index += System.Math.Max(word.Length, 1);
                    }
                }
            }

            return result;
        }

        private List<string> GetMatchedTexts(SearchParms searchParms, string fileText)
        {
            List<string> result = new List<string>();
            // The single-line form is used and each line is matched on its own, so no hit spans a
            // line break.
            Regex regex = Factory.GetRegex(searchParms.SearchString, false);
            // Splitting on both '\r' and '\n' yields an empty entry between a "\r\n" pair; empty
            // lines add no hits for most patterns.
            string[] lines = fileText.Split(new char[] { '\r', '\n' });

            foreach (string line in lines)
            {
                foreach (Match match in regex.Matches(line))
                {
                    result.Add(match.Value);
                }
            }

            return result.Distinct().ToList();
        }
    }
}
