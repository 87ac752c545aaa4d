using System.IO;

namespace TortaliaSoftware.FileSearchLibrary.FileMatching
{
    /// <summary>
    /// Determines if a file should be included in a wildcard match
    /// </summary>
    internal class WildcardFileMatchLogic : IFileMatchLogic
    {
        public FileSearchType FileSearchType => FileSearchType.Wildcard;

        /// <summary>
        /// Determines if a file should be included based on a wildcard match
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsIncluded(SearchParms searchParms, FileInfo file)
        {
            foreach (var critera in searchParms.FilesToInclude)
            {
                // The last argument to EqualsWildcard is passed as true for every criterion; the
                // first criterion that matches the whole name includes the file.
                if (Common.EqualsWildcard(file.Name, critera, true))
                    return true;
            }

            // Reached only when no pattern matched the name; TryAdd leaves any reason already
            // stored for this name.
            searchParms.ExcludedFiles.TryAdd(file.Name, "Not Included Wildcard Match");

            return false;
        }
    }
}
