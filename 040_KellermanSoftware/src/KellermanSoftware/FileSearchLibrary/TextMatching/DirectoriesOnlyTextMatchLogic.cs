/*
 * Decides whether a file's containing directory matches the search string by comparing word lists
 * from both, lowercased first, so case never matters even when CaseSensitive is set.
 */
using System.IO;

namespace KellermanSoftware.FileSearchLibrary.TextMatching
{
    class DirectoriesOnlyTextMatchLogic : ITextMatchLogic
    {
        public SearchExpressionType SearchExpressionType { get { return SearchExpressionType.DirectoriesOnly; } }

        public bool MatchesText(SearchParms searchParms, FileInfo currentFile)
        {
            // A blank or whitespace search string matches every directory.
            if (string.IsNullOrWhiteSpace(searchParms.SearchString))
            {
                return true;
            }

            var searchWords = Common.GetWords(searchParms.SearchString.ToLower());
            var foundWords = Common.GetWords((currentFile.DirectoryName ?? string.Empty).ToLower());

            return BooleanLogic.ContainsAny(foundWords, searchWords)
                || BooleanLogic.ContainsAll(foundWords, searchWords);
        }
    }
}
