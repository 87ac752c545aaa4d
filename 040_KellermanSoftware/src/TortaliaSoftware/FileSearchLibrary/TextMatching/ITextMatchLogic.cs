using System.IO;

namespace TortaliaSoftware.FileSearchLibrary.TextMatching
{
    /// <summary>
    /// Interface to use the file system to determine what type of search criteria they used
    /// </summary>
    internal interface ITextMatchLogic
    {
        /// <summary>
        /// The expression type this logic handles, used to pick the logic for a search.
        /// </summary>
        SearchExpressionType SearchExpressionType { get; }

        /// <summary>
        /// Returns true if the file matches the criteria
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        bool MatchesText(SearchParms searchParms, FileInfo file);
    }
}
