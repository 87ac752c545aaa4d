/*
 * Finds files for a plain text search in two stages: the lowered search string is split into
 * words, MatchAll intersects each word's file id set from the index to get candidate paths, and
 * MatchesText then reads each candidate to confirm the full search string appears. The index
 * narrows which files get read, while the text check decides the result, so a file must hold every
 * word somewhere and also the full search string on a single line. Results stop once
 * MaxSearchResults files have been confirmed.
 */
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.FileSearchLibrary.Interfaces;

namespace KellermanSoftware.FileSearchLibrary.Indexer
{
    using KellermanSoftware.FileSearchLibrary;

    /// <summary>
    /// Returns a List of paths from a plain text search. We search the index for matches and then validate them.
    /// </summary>
    internal class PlainTextIndexMatchLogic : IIndexerMatchLogic
    {
        /// <summary>
        /// The type of search this logic supports
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.PlainText;

        /// <summary>
        /// Returns a List of file paths that satisfy a plain text search
        /// </summary>
        /// <param name="searchParms">The search parameters</param>
        /// <param name="index">The index to search</param>
        /// <returns></returns>
        public List<string> MatchFiles(SearchParms searchParms, Index index)
        {
            // Words are lowered to match the index keys; the text check in MatchesText uses the
            // unlowered SearchString.
            var words = Common.GetWords(searchParms.SearchString.ToLower());
            var allFiles = MatchAll(words, index);
            List<string> result = new List<string>();
            int matchCount = 0;

            foreach (var file in allFiles)
            {
                if (MatchesText(searchParms, file))
                {
                    result.Add(file);
                    matchCount++;
                }

                // The limit counts confirmed files only, so candidates that fail the text check do
                // not use it up.
                if (matchCount >= searchParms.MaxSearchResults)
                    break;
            }

            return result;
        }

        private bool MatchesText(SearchParms searchParms, string currentFile)
        {
            var lines = Factory.GetReadTextLogic().ReadLines(currentFile);

            var matches = false;

            foreach (var line in lines)
            {
                if (searchParms.CaseSensitive &&
                    line.IndexOf(searchParms.SearchString, System.StringComparison.Ordinal) >= 0)
                {
                    matches = true;
                    break;
                }

                if (!searchParms.CaseSensitive &&
                    line.IndexOf(searchParms.SearchString,
                        System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    matches = true;
                    break;
                }
            }

            // With IgnoreCommentedLines, a file that passed on its raw lines is checked again on
            // uncommented lines, so one matching only inside comments is dropped; files with no
            // raw match skip this second read.
            if (matches && searchParms.IgnoreCommentedLines)
            {
                matches = false;
                var uncommentedLines = Factory.GetReadTextLogic().ReadUncommentedLines(currentFile);


                foreach (var uncommentedLine in uncommentedLines)
                {
                    if (searchParms.CaseSensitive &&
                        uncommentedLine.IndexOf(searchParms.SearchString, System.StringComparison.Ordinal) >= 0)
                    {
                        matches = true;
                        break;
                    }

                    if (!searchParms.CaseSensitive &&
                        uncommentedLine.IndexOf(searchParms.SearchString,
                            System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        matches = true;
                        break;
                    }
                }
            }

            return matches;
        }



        /// <summary>
        /// Returns paths of files whose id appears under every search word. For example, word sets
        /// {1,2,3} and {2,3,5} leave ids 2 and 3. A single word missing from the index, or an empty
        /// word list, gives an empty list, and the order follows the HashSet.
        /// </summary>
        private List<string> MatchAll(List<string> searchWords, KellermanSoftware.FileSearchLibrary.Index index)
        {
            HashSet<long> validIndexes = null;

            foreach (var word in searchWords)
            {
                //If a word was not found then there are no matches
                if (!index.WordIndex.ContainsKey(word))
                {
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

            if (validIndexes == null)
                return result;

            foreach (var item in validIndexes)
            {
                result.Add(index.FileIndex[item]);
            }

            return result;
        }
    }
}
