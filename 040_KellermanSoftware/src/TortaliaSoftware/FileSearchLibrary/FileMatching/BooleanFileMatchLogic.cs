using System.IO;

namespace TortaliaSoftware.FileSearchLibrary.FileMatching
{
    /// <summary>
    /// Determines if a file should be included in a boolean file match
    /// </summary>
    internal class BooleanFileMatchLogic : IFileMatchLogic
    {
        public FileSearchType FileSearchType => FileSearchType.Boolean;

        /// <summary>
        /// Determines if a file is included in a boolean search
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsIncluded(SearchParms searchParms, FileInfo file)
        {
            // Name and each criterion are lowercased before splitting, so word comparison is
            // case-insensitive. A criterion that yields words found in the name by either
            // ContainsAny or ContainsAll includes the file; the first matching criterion returns.
            var words = Common.GetWords(file.Name.ToLower());

            foreach (var critera in searchParms.FilesToInclude)
            {
                var criteriaWords = Common.GetWords(critera.ToLower());

                if (BooleanLogic.ContainsAny(words, criteriaWords) || BooleanLogic.ContainsAll(words, criteriaWords))
                    return true;
            }

            // TryAdd keeps the first reason recorded for a file name, so a later exclusion of the
            // same name does not overwrite it.
            searchParms.ExcludedFiles.TryAdd(file.Name, "Not Included by Boolean Match");

            return false;
        }
    }
}
