using System.Collections.Generic;

namespace KellermanSoftware.FileSearchLibrary
{
    /// <summary>
    /// Represents a final search result that can be serialized as JSON/XML
    /// </summary>
    public class SearchResult
    {
        /// <summary>
        /// All files that were found
        /// </summary>
        public List<string> FilesFound { get; set; }

        /// <summary>
        /// Key is the file path that was excluded, value is the reason. This is a
        /// debugging tool and .ToString() is recommended to see string output of each element. Use
        /// string.format("{0} was excluded because {1}", file, value) to display each result.
        /// </summary>
        public Dictionary<string, string> ExcludedFiles { get; set; }

        /// <summary>
        /// Dictionary of directories that were excluded. Does not include subdirectories.
        /// Key is the directory path that was excluded, value is the excluded reason. This is a
        /// debugging tool and .ToString() is recommended to see string output of each element. Use
        /// string.format("{0} was excluded because {1}", directory, value) to display each result.
        /// </summary>
        public Dictionary<string, string> ExcludedDirectories { get; set; }
    }
}
