using System.Collections.Generic;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.LocationMatching
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    ///     Logic that returns no matches because we only search file names or directory paths
    /// </summary>
    internal class FilesOnlyLocationLogic : ILocationMatchLogic
    {
        /// <summary>
        ///     The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.FilesOnly;

        /// <summary>
        ///     Returns the locations in the file where the search expression was matched
        /// </summary>
        /// <param name="searchParms">The search criteria</param>
        /// <param name="fileText">The text of the file to search</param>
        /// <returns></returns>
        public List<MatchLocation> GetMatchLocations(SearchParms searchParms, string fileText)
        {
            // A file name search matches on names, not contents, so there is never a location
            // inside the text.
            return new List<MatchLocation>();
        }
    }
}
