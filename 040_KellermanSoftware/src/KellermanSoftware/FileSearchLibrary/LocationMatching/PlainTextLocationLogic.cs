using System.Collections.Generic;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.LocationMatching
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    ///     Returns the locations of matches from a plain text search
    /// </summary>
    internal class PlainTextLocationLogic : ILocationMatchLogic
    {
        /// <summary>
        ///     Constructs this 
        /// </summary>
        public PlainTextLocationLogic()
        {
            SearchExpressionType = SearchExpressionType.PlainText;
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
                    // The search string is stored as the matched text, so a case-insensitive hit
                    // reports the case searched for, not the case found in the file.
                    result.Add(new MatchLocation(index, searchParms.SearchString.Length, searchParms.SearchString));
                    // Skipping the whole search string means overlapping hits are not reported;
                    // "aa" in "aaa" gives one location.
                    index += searchParms.SearchString.Length;
                }
            }

            return result;
        }
    }
}
