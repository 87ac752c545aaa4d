/*
 * Decides whether a file holds a word close to any search word, comparing each line's words with
 * the search words through Common.CalculateLevenshtein against FuzzyEditMax and stopping at the
 * first line with a close pair. When IgnoreCommentedLines is set and a raw line matched, the check
 * runs again over uncommented lines and that second result decides.
 */
namespace KellermanSoftware.FileSearchLibrary.TextMatching
{
    using System.Collections.Generic;
    using System.IO;
    using KellermanSoftware.FileSearchLibrary.Extensions;
    using Interfaces;

    /// <summary>
    ///     Returns true if any words have an edit distance between them
    /// </summary>
    internal class FuzzyTextMatchLogic : ITextMatchLogic
    {
        /// <summary>
        ///     Returns the logic type
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.Fuzzy;

        /// <summary>
        ///     Determines if a file contains the matching text
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="currentFile"></param>
        /// <returns>True if the file matches</returns>
        public bool MatchesText(SearchParms searchParms,
            FileInfo currentFile)
        {
            var lines = Factory.GetReadTextLogic().ReadLines(currentFile.FullName);
            // Search words and line words are lowered alike unless CaseSensitive is set, so in
            // that mode case alone never adds to the distance.
            var searchWords =
                searchParms.CaseSensitive
                    ? Common.GetWords(searchParms.SearchString)
                    : Common.GetWords(searchParms.SearchString.ToLower());

            var matches = false;

            foreach (var line in lines)
            {
                var words =
                    searchParms.CaseSensitive ? Common.GetWords(line) : Common.GetWords(line.ToLower());

                if (FuzzyAny(searchParms, words, searchWords))
                {
                    matches = true;
                    break;
                }
            }

            if (matches && searchParms.IgnoreCommentedLines)
            {
                var uncommentedLines = Factory.GetReadTextLogic().ReadUncommentedLines(currentFile.FullName);
                // Reset so that a match found only in commented text does not survive the second
                // pass.
                matches = false;

                foreach (var uncommentedLine in uncommentedLines)
                {
                    var words = searchParms.CaseSensitive
                        ? Common.GetWords(uncommentedLine)
                        : Common.GetWords(uncommentedLine.ToLower());

                    if (FuzzyAny(searchParms, words, searchWords))
                    {
                        matches = true;
                        break;
                    }
                }
            }

            return matches;
        }

        /// <summary>
        /// Returns true on the first word pair whose distance is at most FuzzyEditMax, for example
        /// a distance of 1 with FuzzyEditMax 1; an empty line or an empty search word list gives
        /// false.
        /// </summary>
        public bool FuzzyAny(SearchParms parms, List<string> words,
            List<string> searchWords)
        {
            foreach (var word in words)
            {
                foreach (var searchWord in searchWords)
                {
                    if (Common.CalculateLevenshtein(word, searchWord) <=
                        parms.FuzzyEditMax)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
