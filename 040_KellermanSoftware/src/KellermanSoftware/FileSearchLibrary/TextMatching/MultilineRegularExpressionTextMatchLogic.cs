namespace KellermanSoftware.FileSearchLibrary.TextMatching
{
    using System.IO;
    using Interfaces;
    using ReadText;

    /// <summary>
    ///     Determines if a file matches a regular expression. Matches across newlines
    /// </summary>
    internal class MultilineRegularExpressionTextMatchLogic : ITextMatchLogic
    {
        /// <summary>
        ///     Returns the logic type
        /// </summary>
        public SearchExpressionType SearchExpressionType
            => SearchExpressionType.MultilineRegularExpression;

        /// <summary>
        ///     Determines if a file contains the matching text
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="currentFile"></param>
        /// <returns>True if the file matches</returns>
        public bool MatchesText(SearchParms searchParms, FileInfo currentFile)
        {
            // The second argument asks for the multiline form of the regex, which is run once over
            // the whole file text so a pattern can span line breaks.
            var regex = Factory.GetRegex(searchParms.SearchString, true);
            var lines = Factory.GetReadTextLogic().ReadAllText(currentFile.FullName);

            var matches = regex.IsMatch(lines);

            // A hit in the full text may come from commented text, so the regex is run again on
            // the uncommented text and that result is final.
            if (matches && searchParms.IgnoreCommentedLines)
            {
                var nonCommentedLines = Factory.GetReadTextLogic().ReadAllUncommentedText(currentFile.FullName);
                matches = regex.IsMatch(nonCommentedLines);
                return matches;
            }

            return matches;
        }
    }
}
