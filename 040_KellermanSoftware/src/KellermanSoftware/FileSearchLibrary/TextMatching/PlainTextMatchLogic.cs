/*
 * Decides whether any line of a file contains the search string as a substring, using ordinal
 * comparison that honors or ignores case according to CaseSensitive. With IgnoreCommentedLines, a
 * file that matched is read again through ReadUncommentedLines and kept only if an uncommented
 * line also contains the string.
 */
namespace KellermanSoftware.FileSearchLibrary.TextMatching
{
    using System;
    using System.IO;
    using ReadText;
    using Interfaces;

    /// <summary>
    ///     Determines if a file contains an exact match (MatchCase and IgnoreCommentedLines supported)
    /// </summary>
    internal class PlainTextMatchLogic : ITextMatchLogic
    {
        /// <summary>
        ///     Returns the logic type
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.PlainText;

        /// <summary>
        ///     Determines if a file contains the matching text
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="currentFile"></param>
        /// <returns>True if the file matches</returns>
        public bool MatchesText(SearchParms searchParms, FileInfo currentFile)
        {
            var lines = Factory.GetReadTextLogic().ReadLines(currentFile.FullName);

            var matches = false;

            // Only one of the two checks below can apply to a line, chosen by CaseSensitive. An
            // empty SearchString is found at index 0 of any line, so any file with at least one
            // line matches.
            foreach (var line in lines)
            {
                if (searchParms.CaseSensitive &&
                    line.IndexOf(searchParms.SearchString, StringComparison.Ordinal) >= 0)
                {
                    matches = true;
                    break;
                }

                if (!searchParms.CaseSensitive &&
                    line.IndexOf(searchParms.SearchString,
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    matches = true;
                    break;
                }
            }

            if (matches && searchParms.IgnoreCommentedLines)
            {
                var uncommentedLines = Factory.GetReadTextLogic().ReadUncommentedLines(currentFile.FullName);
                // Cleared before the second pass so only a match in uncommented text counts.
                matches = false;

                foreach (var uncommentedLine in uncommentedLines)
                {
                    if (searchParms.CaseSensitive &&
                        uncommentedLine.IndexOf(searchParms.SearchString, StringComparison.Ordinal) >= 0)
                    {
                        matches = true;
                        break;
                    }

                    if (!searchParms.CaseSensitive &&
                        uncommentedLine.IndexOf(searchParms.SearchString,
                            StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        matches = true;
                        break;
                    }
                }
            }

            // A file with no lines returns false.
            return matches;
        }
    }
}
