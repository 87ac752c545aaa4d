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
    internal class MultilineRegularExpressionLocationLogic : ILocationMatchLogic
    {
        /// <summary>
        ///     Constructs this 
        /// </summary>
        public MultilineRegularExpressionLocationLogic()
        {
            SearchExpressionType = SearchExpressionType.MultilineRegularExpression;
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
            // The distinct texts matched by the regex are found first; each is then located again
            // by plain text search.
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
            // The multiline form runs over the whole text, so one match may span several lines.
            Regex regex = Factory.GetRegex(searchParms.SearchString, true);

            foreach (Match match in regex.Matches(fileText))
            {
                result.Add(match.Value);
            }

            // Distinct because each text is later located at every place it occurs.
            return result.Distinct().ToList();
        }
    }
}
