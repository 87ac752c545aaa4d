using System;
using System.Collections.Generic;
using TortaliaSoftware.FileSearchLibrary;

namespace TortaliaSoftware.CodeSearcher.Logic.Views
{
    /// <summary>
    /// Form for defining a new index: its name plus the same file filters as the search view,
    /// without search text or editors.
    /// </summary>
    public interface IAddIndexView
    {
        /// <summary>
        /// Gets or sets the index name
        /// </summary>
        string IndexName { get; set; }

        /// <summary>
        /// Get or set the index name validation error
        /// </summary>
        string IndexNameValidationError { get; set; }

        /// <summary>
        /// Message box
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        void MessageBoxWarning(string text, string caption);

        /// <summary>
        /// Get or set the directories to include
        /// </summary>
        List<string> DirectoriesToSearch { get; set; }

        /// <summary>
        /// Get or set the list to choose from
        /// </summary>
        List<string> DirectoriesToSearchList { get; set; }

        /// <summary>
        /// Gets or set file extensions to include
        /// </summary>
        List<string> ValidExtensions { get; set; }

        /// <summary>
        /// Gets or set whether to include subfolders
        /// </summary>
        bool IncludeSubfolders { get; set; }

        /// <summary>
        /// Gets or sets the list of files to include
        /// </summary>
        List<string> FilesToInclude { get; set; }

        /// <summary>
        /// Get or set files to include search type
        /// </summary>
        FileSearchType FileIncludeSearchType { get; set; }

        /// <summary>
        /// Gets or sets the files to exclude
        /// </summary>
        List<string> FilesToExclude { get; set; }

        /// <summary>
        /// Gets or sets the files to exclude search type
        /// </summary>
        FileSearchType FileExcludeSearchType { get; set; }

        /// <summary>
        /// Gets or sets the directories to exclude
        /// </summary>
        List<string> DirectoriesToExclude { get; set; }

        /// <summary>
        /// Gets or sets the directory exclude search type
        /// </summary>
        FileSearchType DirectoryExcludeSearchType { get; set; }

        /// <summary>
        /// Gets or sets whether to ignore commented lines for code searching
        /// </summary>
        bool IgnoreCommentedLines { get; set; }

        /// <summary>
        /// Gets or sets the minimum KB of the file
        /// </summary>
        int? MinKB { get; set; }

        /// <summary>
        /// Gets or sets the maximum KB
        /// </summary>
        int? MaxKB { get; set; }

        /// <summary>
        /// Gets or sets the minimum last write date
        /// </summary>
        DateTime? MinLastWriteDate { get; set; }

        /// <summary>
        /// Gets or sets the maximum last write date
        /// </summary>
        DateTime? MaxLastWriteDate { get; set; }

        /// <summary>
        /// Get or sets the error for the included directories
        /// </summary>
        string DirectoriesToIncludeValidationError { get; set; }

        /// <summary>
        /// Gets or sets the error for the files to include
        /// </summary>
        string FilesToIncludeValidationError { get; set; }

        /// <summary>
        /// Gets or set the error for the files to exclude
        /// </summary>
        string FilesToExcludeValidationError { get; set; }

        /// <summary>
        /// Gets or sets the error for the directories to exclude
        /// </summary>
        string DirectoriesToExcludeValidationError { get; set; }

        /// <summary>
        /// Gets or sets the files to include list to pick from
        /// </summary>
        List<string> FilesToIncludeList { get; set; }

        /// <summary>
        /// Gets or sets the files to exclude list to pick from
        /// </summary>
        List<string> FilesToExcludeList { get; set; }

        /// <summary>
        /// Gets or sets the directories to exclude list to pick from
        /// </summary>
        List<string> DirectoriesToExcludeList { get; set; }
    }
}
