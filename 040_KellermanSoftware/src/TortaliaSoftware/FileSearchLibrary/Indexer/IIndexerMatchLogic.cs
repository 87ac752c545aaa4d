using System.Collections.Generic;

namespace TortaliaSoftware.FileSearchLibrary.Indexer
{
    /// <summary>
    /// Interface to use the index to get a shortlist of files that match the criteria
    /// </summary>
    internal interface IIndexerMatchLogic
    {
        /// <summary>
        /// The expression type this logic handles, used to pick the logic for a search.
        /// </summary>
        SearchExpressionType SearchExpressionType { get; }

        /// <summary>
        /// Uses the search expression type to determine what files to search
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        List<string> MatchFiles(SearchParms searchParms, Index index);
    }
}
