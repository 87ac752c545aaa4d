namespace KellermanSoftware.FileSearchLibrary.TextMatching
{
    using System.IO;
    using ReadText;
    using Interfaces;

    /// <summary>
    ///     Returns true if the regular expression matches. SearchString is the regex.
    /// </summary>
    internal class RegularExpressionTextMatchLogic : ITextMatchLogic
    {
        /// <summary>
        ///     Returns the logic type
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.RegularExpression;

        /// <summary>
        ///     Determines if a file contains the matching text
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="currentFile"></param>
        /// <returns>True if the file matches</returns>
        public bool MatchesText(SearchParms searchParms, FileInfo currentFile)
        {
            // Each line is tested on its own, so unlike the multiline search the pattern cannot
            // match across line breaks.
            var lines = Factory.GetReadTextLogic().ReadLines(currentFile.FullName);
            // The second argument asks for the single-line form of the regex.
            var regex = Factory.GetRegex(searchParms.SearchString, false);

            var matches = false;

            foreach (var line in lines)
            {
                if (regex.IsMatch(line))
                {
                    matches = true;
                    break;
                }
            }

            // A line hit may lie in a comment, so the regex is rerun on uncommented lines and that
            // pass alone decides the result.
            if (matches && searchParms.IgnoreCommentedLines)
            {
                var uncommentedLines = Factory.GetReadTextLogic().ReadUncommentedLines(currentFile.FullName);
                // Cleared so hits found only in comments do not count.
                matches = false;


                foreach (var uncommentedLine in uncommentedLines)
                {
                    if (regex.IsMatch(uncommentedLine))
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
