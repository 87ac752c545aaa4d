using System.IO;

namespace TortaliaSoftware.FileSearchLibrary.FileMatching
{
    /// <summary>
    /// Determines if a file should be included in a file match
    /// </summary>
    internal interface IFileMatchLogic
    {
        /// <summary>
        /// What type
        /// </summary>
        FileSearchType FileSearchType { get; }

        /// <summary>
        /// Returns true if the file should be included
        /// </summary>
        /// <param name="searchParms"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        bool IsIncluded(SearchParms searchParms, FileInfo file);
    }
}
