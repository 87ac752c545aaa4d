using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.Indexer
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    /// Returns matches from an index based on if the file name matches a search criteria.
    /// </summary>
    internal class FilesOnlyIndexMatchLogic : IIndexerMatchLogic
    {
        /// <summary>
        /// The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.FilesOnly;

        /// <summary>
        /// Returns a List of file paths where the file name has a match from the SearchParms.SearchString
        /// </summary>
        /// <param name="searchParms">The search parameters</param>
        /// <param name="index">The index to search</param>
        /// <returns></returns>
        public List<string> MatchFiles(SearchParms searchParms, Index index)
        {
            List<string> result = new List<string>();

            // Both sides are lowered, so file name matching ignores case.
            var searchWords = Common.GetWords(searchParms.SearchString.ToLower());
            var allFiles = index.FileIndex.Values.ToList();
            int matchCount = 0;

            foreach (var filePath in allFiles)
            {
                // GetFileName returns null only for a null path; the empty-string fallback still
                // gives a list of words to compare.
                var documentWords = Common.GetWords((Path.GetFileName(filePath) ?? string.Empty).ToLower());

                // One word shared between the search and the file name is enough for a match.
                if (documentWords.ContainsAny(searchWords) || documentWords.ContainsAll(searchWords))
                {
                    result.Add(filePath);
                    matchCount++;

                    // Stops at MaxSearchResults, keeping files in the order of the index values.
                    if (matchCount >= searchParms.MaxSearchResults)
                        break;
                }
            }

            return result;
        }
    }
}
