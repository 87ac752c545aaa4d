using System;
using System.IO;

namespace TortaliaSoftware.FileSearchLibrary.FileMatching
{
    /// <summary>
    /// Determines if a file should be included in a plain text file match
    /// </summary>
    internal class PlainTextFileMatchLogic : IFileMatchLogic
    {
        public FileSearchType FileSearchType => FileSearchType.PlainText;

        /// <summary>
        /// Determines if a file is included in a plain text match
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsIncluded(SearchParms searchParms, FileInfo file)
        {
            // Substring test ignoring case, so "Cat" includes "bobcat.txt". An empty criterion
            // matches every name, since IndexOf of an empty string returns zero.
            foreach (var critera in searchParms.FilesToInclude)
                if (file.Name.IndexOf(critera, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;

            // Reached only when no criterion occurs in the name; TryAdd keeps any earlier reason
            // for the same name.
            searchParms.ExcludedFiles.TryAdd(file.Name, "Not Included Plain Text Match");

            return false;
        }
    }
}
