namespace KellermanSoftware.FileSearchLibrary.LocationMatching
{
    using System.Collections.Generic;
    using System.Linq;
    using KellermanSoftware.FileSearchLibrary.Interfaces;

    /// <summary>
    /// Returns the locations of whole word matches (exact match)
    /// </summary>
    internal class WholeWordLocationLogic : ILocationMatchLogic
    {
        /// <summary>
        /// Constructs this 
        /// </summary>
        public WholeWordLocationLogic()
        {
            SearchExpressionType = SearchExpressionType.WholeWord;
        }

        /// <summary>
        /// The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType { get; set; }

        /// <summary>
        /// Returns the locations in the file where the criteria matched
        /// </summary>
        /// <param name="searchParms">The search criteria</param>
        /// <param name="fileText">The text of the file to search</param>
        /// <returns></returns>
        public List<MatchLocation> GetMatchLocations(SearchParms searchParms, string fileText)
        {
            // An empty search string never makes IndexOf return -1, so callers must not pass one.
            List<MatchLocation> result = new List<MatchLocation>();

            int index = 0;
            while (index >= 0)
            {
                if (searchParms.CaseSensitive)
                {
                    index = fileText.IndexOf(searchParms.SearchString, index, System.StringComparison.Ordinal);
                }
                else
                {
                    index = fileText.IndexOf(searchParms.SearchString, index, System.StringComparison.OrdinalIgnoreCase);
                }

                if (index >= 0)
                {
                    //It has to be surrounded by delimiters to count
                    bool firstDelimiterMatches = (index == 0 || Common.Delimiters.Contains(fileText[index - 1]));
                    // Reaching the end of the text counts as a closing delimiter.
                    bool secondDelimiterMatches = (index + searchParms.SearchString.Length >= fileText.Length ||
                                                   Common.Delimiters.Contains(fileText[index + searchParms.SearchString.Length]));

                    // Both sides must border a delimiter or a text edge; "cat" in "concatenate" is
                    // skipped.
                    if (firstDelimiterMatches && secondDelimiterMatches)
                    {
                        // The search string is stored as the matched text, so the case reported is
                        // the case searched for.
                        result.Add(new MatchLocation(index, searchParms.SearchString.Length, searchParms.SearchString));
                    }

                    // The search resumes past the whole search string even when the hit was
                    // rejected for lacking delimiters.
                    index += searchParms.SearchString.Length;
                }
            }

            return result;
        }
    }
}
