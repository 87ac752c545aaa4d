using System.Collections.Generic;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.Indexer
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    /// Returns a List of paths from an exact word match. Only a single word is searched
    /// </summary>
    internal class WholeWordIndexMatchLogic : IIndexerMatchLogic
    {
        /// <summary>
        /// The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.WholeWord;

        /// <summary>
        /// Returns a List of file paths that an exact word match
        /// </summary>
        /// <param name="searchParms">The search parameters</param>
        /// <param name="index">The index to search</param>
        /// <returns></returns>
        public List<string> MatchFiles(SearchParms searchParms, Index index)
        {
            //We only search for a SINGLE word, no need to use Common.GetWords
            var word = searchParms.SearchString.ToLowerInvariant();

            //Word not found
            if (!index.WordIndex.ContainsKey(word))
            {
                return new List<string>();
            }

            //Find all locations of the word and return a list of file names
            var result = new List<string>();
            // The file ids stored for the word give the file paths through FileIndex.
            var fileResults = index.WordIndex[word];
            int matches = 0;

            foreach (var fileResult in fileResults)
            {
                result.Add(index.FileIndex[fileResult]);
                matches++;

                // Results stop at MaxSearchResults, in the order the ids are stored for the word.
                if (matches >= searchParms.MaxSearchResults)
                    break;
            }

            return result;
        }
    }
}
