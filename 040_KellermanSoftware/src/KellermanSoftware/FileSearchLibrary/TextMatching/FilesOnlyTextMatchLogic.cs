namespace KellermanSoftware.FileSearchLibrary.TextMatching
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using KellermanSoftware.FileSearchLibrary;
    using Interfaces;

    /// <summary>
    ///     Determines if the file name matches a search criteria
    /// </summary>
    internal class FilesOnlyTextMatchLogic : ITextMatchLogic
    {
        /// <summary>
        ///     Returns the logic type
        /// </summary>
        public SearchExpressionType SearchExpressionType => SearchExpressionType.FilesOnly;

        /// <summary>
        ///     Determines if a file contains the matching text
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="currentFile"></param>
        /// <returns>True if the file matches</returns>
        public bool MatchesText(SearchParms searchParms,
            FileInfo currentFile)
        {
            // A blank or whitespace-only search string matches every file name, so a files-only
            // search with no text lists everything.
            if (string.IsNullOrWhiteSpace(searchParms.SearchString))
            {
                return true;
            }

            // Both sides are lowered so the name comparison ignores case, whatever
            // searchParms.CaseSensitive says.
            List<string> words = Common.GetWords(searchParms.SearchString.ToLower());
            List<string> fileWords = Common.GetWords(currentFile.Name.ToLower());

            // The file name is tested as a set of words, so one shared word is enough for a match.
            return fileWords.ContainsAny(words) || fileWords.ContainsAll(words);
        }
    }
}
