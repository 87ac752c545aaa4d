using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.Indexer
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    /// Returns matches from an index based on Levenshtein edit distance
    /// </summary>
    internal class FuzzyIndexMatchLogic : IIndexerMatchLogic
    {
        /// <summary>
        /// The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.Fuzzy;

        /// <summary>
        /// Returns a List of file paths that fuzzy match to the SearchParms.SearchString
        /// </summary>
        /// <param name="searchParms">The search parameters</param>
        /// <param name="index">The index to search</param>
        /// <returns></returns>
        public List<string> MatchFiles(SearchParms searchParms, Index index)
        {
            // Search words are lowered so they compare with the lowered index keys.
            var words = Common.GetWords(searchParms.SearchString.ToLower());
            List<string> matches = new List<string>();

            //Slow
            foreach(var indexWord in index.WordIndex.Keys)
            {
                foreach (var fuzzyWord in words)
                {
                    // Example: with FuzzyEditMax 1, the index word "serch" is within one edit of
                    // "search".
                    if (Common.CalculateLevenshtein(indexWord, fuzzyWord) <= searchParms.FuzzyEditMax)
                    {
                        foreach (var fileIndex in index.WordIndex[indexWord])
                            matches.Add(index.FileIndex[fileIndex]);

                        // One close search word is enough to take this index word's files, so the
                        // rest are skipped.
                        break;
                    }
                }
            }

            // A file reached through several close words is listed once.
            matches = matches.Distinct().ToList();

            // The cap is applied only after all files are gathered, unlike the other index
            // searches that stop early.
            if (matches.Count > searchParms.MaxSearchResults)
            {
                return matches.Take(searchParms.MaxSearchResults).ToList();
            }

            return matches;
        }
    }
}
