using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.Indexer
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    /// Returns a List of paths from boolean expression (and/or) matches
    /// </summary>
    internal class BooleanIndexMatchLogic : IIndexerMatchLogic
    {
        /// <summary>
        /// The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.BooleanExpression;

        /// <summary>
        /// Returns a List of file paths that satisfy a boolean search (containing "and" or "or")
        /// </summary>
        /// <param name="searchParms">The search parameters</param>
        /// <param name="index">The index to search</param>
        /// <returns></returns>
        public List<string> MatchFiles(SearchParms searchParms, Index index)
        {
            // The words are always lowered because the index keys are looked up in lower case
            // here; CaseSensitive is not used in index lookups.
            var searchWords = Common.GetWords(searchParms.SearchString.ToLower());

            // Any "or" makes the search an any-word search; otherwise every word must be in the
            // file.
            if (searchWords.Contains("or"))
            {
                return MatchAny(searchParms, searchWords, index);
            }

            return MatchAll(searchParms, searchWords, index);
        }

        /// <summary>
        /// Returns the files that contain every word, found by intersecting the file ids for each
        /// word.
        /// </summary>
        private List<string> MatchAll(SearchParms searchParms, List<string> searchWords, 
            Index index)
        {
            //Revert back to simple search if only one word is specified
            if (searchWords.Count == 1)
            {
                // A single word is sent to the whole word index logic with the same searchParms.
                return Factory.GetIndexerMatchLogic(SearchExpressionType.WholeWord).MatchFiles(searchParms,index);
            }

            // Null until the first word is seen, so the first word's file set becomes the starting
            // set for the intersections.
            HashSet<long> validIndexes = null;

            foreach (var word in searchWords)
            {
                //Ignore the AND
                if (word == "and")
                    continue;

                //If a word was not found then there are no matches
                if (!index.WordIndex.ContainsKey(word))
                {
                    // One missing word makes the intersection empty, so the search returns at
                    // once.
                    return new List<string>();
                }

                if (validIndexes == null)
                {
                    validIndexes = new HashSet<long>(index.WordIndex[word]);
                }
                else
                {
                    validIndexes.IntersectWith(index.WordIndex[word]);
                }
            }

            var result = new List<string>();
            int count = 0;

            if (validIndexes == null)
                return result;

            // HashSet order is not defined, so which files are kept when the MaxSearchResults cap
            // is reached is not fixed.
            foreach (var item in validIndexes)
            {
                result.Add(index.FileIndex[item]);
                count++;

                if (count >= searchParms.MaxSearchResults)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the files that contain at least one word, found as the union of the file ids for
        /// each word.
        /// </summary>
        private List<string> MatchAny(SearchParms searchParms, List<string> searchWords,
            Index index)
        {
            //Revert back to simple search if only one word is specified
            if (searchWords.Count == 1)
            {
                return Factory.GetIndexerMatchLogic(SearchExpressionType.WholeWord).MatchFiles(searchParms, index);
            }

            HashSet<long> validIndexes = new HashSet<long>();

            foreach (var word in searchWords)
            {
                //Ignore keywords
                if (word == "and" || word == "or")
                    continue;

                //Ignore a word if it does not exist. With OR we only need one match
                if (!index.WordIndex.ContainsKey(word))
                    continue;

                foreach (var wordIndex in index.WordIndex[word])
                {
                    if (!validIndexes.Contains(wordIndex))
                        validIndexes.Add(wordIndex);
                }
            }

            var result = new List<string>();
            int count = 0;

            // Results stop at MaxSearchResults; the union's order decides which files are kept.
            foreach (var item in validIndexes)
            {
                result.Add(index.FileIndex[item]);
                count++;

                if (count >= searchParms.MaxSearchResults)
                    break;
            }

            return result;
        }
    }
}
