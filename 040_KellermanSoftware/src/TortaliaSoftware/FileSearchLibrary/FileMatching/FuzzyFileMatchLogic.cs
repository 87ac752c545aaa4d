using System.IO;

namespace TortaliaSoftware.FileSearchLibrary.FileMatching
{
    /// <summary>
    /// Determines if a file should be included in a fuzzy file match
    /// </summary>
    internal class FuzzyFileMatchLogic : IFileMatchLogic
    {
        public FileSearchType FileSearchType => FileSearchType.Fuzzy;

        /// <summary>
        /// Determines if a file is included by a fuzzy match
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsIncluded(SearchParms searchParms, FileInfo file)
        {
            // Both sides are lowercased before splitting into words, so fuzzy scoring ignores
            // case. FuzzyAny also receives searchParms, so its tolerance comes from the search
            // settings.
            var words = Common.GetWords(file.Name.ToLower());

            foreach (var critera in searchParms.FilesToInclude)
            {
                var criteriaWords = Common.GetWords(critera.ToLower());

                if (FuzzyLogic.FuzzyAny(searchParms, words, criteriaWords))
                    return true;
            }

            // Reached only when no criterion matched; with an empty FilesToInclude every file is
            // excluded. TryAdd leaves any reason already stored for this name.
            searchParms.ExcludedFiles.TryAdd(file.Name, "Not Included by Fuzzy Match");

            return false;
        }
    }
}
