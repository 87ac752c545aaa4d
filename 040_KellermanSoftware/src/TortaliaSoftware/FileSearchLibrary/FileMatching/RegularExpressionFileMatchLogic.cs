using System.IO;

namespace TortaliaSoftware.FileSearchLibrary.FileMatching
{
    /// <summary>
    /// Determines if a file should be included in a regular expression file match
    /// </summary>
    internal class RegularExpressionFileMatchLogic : IFileMatchLogic
    {
        public FileSearchType FileSearchType => FileSearchType.RegularExpression;

        /// <summary>
        /// Determines if a file is included in a regular expression file match
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsIncluded(SearchParms searchParms, FileInfo file)
        {
            foreach (var critera in searchParms.FilesToInclude)
            {
                // A regex is requested from Factory for every criterion on every file. Match tests
                // anywhere in the name, so the pattern is unanchored unless it supplies its own
                // anchors.
                var rxCriteria = Factory.GetRegex(critera, false);

                if (rxCriteria.Match(file.Name).Success)
                    return true;
            }

            // Reached only when no pattern matched; with an empty FilesToInclude every file is
            // excluded. TryAdd leaves any reason already stored for this name.
            searchParms.ExcludedFiles.TryAdd(file.Name, "Not Included by Regular Expression Match");

            return false;
        }
    }
}
