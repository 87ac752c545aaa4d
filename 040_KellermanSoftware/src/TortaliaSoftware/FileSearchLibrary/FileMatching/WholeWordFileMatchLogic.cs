using System.IO;

namespace TortaliaSoftware.FileSearchLibrary.FileMatching
{
    /// <summary>
    /// Determines if a file should be included in a whole word file match
    /// </summary>
    internal class WholeWordFileMatchLogic : IFileMatchLogic
    {
        public FileSearchType FileSearchType => FileSearchType.WholeWord;

        /// <summary>
        /// Determines if a file is included in a whole word match
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public bool IsIncluded(SearchParms searchParms, FileInfo file)
        {
            // The name is split into words, but each criterion is only lowercased, not split; a
            // criterion containing a separator can therefore never equal a single word.
            var parts = Common.GetWords(file.Name.ToLower());

            foreach (var critera in searchParms.FilesToInclude)
            {
                var word = critera.ToLower();

                if (parts.Contains(word))
                    return true;
            }

            // Reached only when no criterion equals a whole word of the name. TryAdd keeps the
            // first reason recorded for the name.
            searchParms.ExcludedFiles.TryAdd(file.Name, "Not Included Whole Word Match");

            return false;
        }
    }
}
