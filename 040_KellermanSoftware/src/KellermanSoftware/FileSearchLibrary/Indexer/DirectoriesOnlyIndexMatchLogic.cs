using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.Indexer
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    /// Returns matches from an index based on if the directory path matches a search criteria.
    /// </summary>
    internal class DirectoriesOnlyIndexMatchLogic : IIndexerMatchLogic
    {
        /// <summary>
        /// The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.DirectoriesOnly;

        /// <summary>
        /// Returns a List of file paths where the directory has a match from the SearchParms.SearchString
        /// </summary>
        /// <param name="searchParms">The search parameters</param>
        /// <param name="index">The index to search</param>
        /// <returns></returns>
        public List<string> MatchFiles(SearchParms searchParms, Index index)
        {
            List<string> result = new List<string>();

            // Directory words are lowered on both sides, so the comparison ignores case.
            List<string> searchWords = Common.GetWords(searchParms.SearchString.ToLower());
            List<string> allFiles = index.FileIndex.Values.ToList();
            int matchCount = 0;

            foreach (string filePath in allFiles)
            {
                // GetDirectoryName can return null, for example for a root path; an empty string
                // then gives no words.
                List<string> documentWords = Common.GetWords((Path.GetDirectoryName(filePath) ?? string.Empty).ToLower());

                // The directory path is tested as a set of words, so one shared word is enough.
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
