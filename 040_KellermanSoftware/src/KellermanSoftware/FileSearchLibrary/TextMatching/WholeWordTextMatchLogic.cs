/*
 * Decides whether a file contains the search string as an exact word: each line is split by
 * Common.GetWords and the resulting list is checked for an equal entry, stopping at the first hit.
 * IgnoreCommentedLines repeats the check over uncommented lines, and that result decides.
 */
namespace KellermanSoftware.FileSearchLibrary.TextMatching
{
    using System.IO;
    using Interfaces;
    using ReadText;

    /// <summary>
    ///     Determines if a file contains an exact word
    /// </summary>
    internal class WholeWordTextMatchLogic : ITextMatchLogic
    {
        /// <summary>
        ///     Returns the logic type
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.WholeWord;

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

            if (!searchParms.CaseSensitive)
            {
                // This writes the lowered string back into the passed SearchParms, so the caller's
                // object keeps the lowered value after the call.
                searchParms.SearchString = searchParms.SearchString.ToLower();
            }

            var matches = false;

            foreach (var line in lines)
            {
                var words = searchParms.CaseSensitive ? Common.GetWords(line) : Common.GetWords(line.ToLower());

                // List.Contains needs full equality, so with a search of "cat" a line word "cats"
                // does not match.
                if (words.Contains(searchParms.SearchString))
                {
                    matches = true;
                    break;
                }
            }

            if (matches && searchParms.IgnoreCommentedLines)
            {
                // Reset so that a word seen only in commented lines does not count.
                matches = false;

                var uncommentedLines = Factory.GetReadTextLogic().ReadUncommentedLines(currentFile.FullName);

                foreach (var uncommentedLine in uncommentedLines)
                {
                    var words = searchParms.CaseSensitive
                        ? Common.GetWords(uncommentedLine)
                        : Common.GetWords(uncommentedLine.ToLower());

                    if (words.Contains(searchParms.SearchString))
                    {
                        matches = true;
                        break;
                    }
                }
            }

            return matches;
        }
    }
}
