#region

using System.Collections.Generic;
using TortaliaSoftware.FileSearchLibrary;

#endregion

namespace TortaliaSoftware.CodeSearcher.Logic.Views
{
    /// <summary>
    /// Everything the presenter needs from the main window; implementations must allow these
    /// members to be set while work is running.
    /// </summary>
    public interface ICodeSearcherView
    {
        /// <summary>
        /// Gets or sets the maximum number of search results
        /// </summary>
        int MaxSearchResults { get; set; }

        /// <summary>
        /// Gets or sets the valid file extensions
        /// </summary>
        List<string> ValidExtensions { get; set; }

        /// <summary>
        /// Gets or sets the editors
        /// </summary>
        List<string> Editors { get; set; }

        /// <summary>
        /// Gets or sets the default editor
        /// </summary>
        string DefaultEditor { get; set; }

        /// <summary>
        /// Set the default editors from the list
        /// </summary>
        /// <param name="editorList"></param>
        void SetDefaultEditorList(List<string> editorList);

        /// <summary>
        /// Gets or sets the selected index
        /// </summary>
        string SelectedIndex { get; set; }

        /// <summary>
        /// Gets or sets the directories to include in the search
        /// </summary>
        List<string> DirectoriesToSearch { get; set; }

        /// <summary>
        /// Gets or sets whether to include sub directories
        /// </summary>
        bool IncludeSubfolders { get; set; }

        /// <summary>
        /// Gets or sets the files to include
        /// </summary>
        List<string> FilesToInclude { get; set; }

        /// <summary>
        /// Gets or sets include file search type
        /// </summary>
        FileSearchType FileIncludeSearchType { get; set; }

        /// <summary>
        /// Gets or sets the files to exclude
        /// </summary>
        List<string> FilesToExclude { get; set; }

        /// <summary>
        /// Gets or set the file exclude search type
        /// </summary>
        FileSearchType FileExcludeSearchType { get; set; }

        /// <summary>
        /// Gets or sets the directories to exclude
        /// </summary>
        List<string> DirectoriesToExclude { get; set; }

        /// <summary>
        /// Gets or sets the excluded directory search type
        /// </summary>
        FileSearchType DirectoryExcludeSearchType { get; set; }

        /// <summary>
        /// Gets or sets the search text
        /// </summary>
        string SearchString { get; set; }

        /// <summary>
        /// Gets or sets the search expression type
        /// </summary>
        SearchExpressionType SearchExpressionType { get; set; }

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
        System.DateTime? MinLastWriteDate { get; set; }

        /// <summary>
        /// Gets or sets the maximum last write date
        /// </summary>
        System.DateTime? MaxLastWriteDate { get; set; }

        /// <summary>
        /// Gets or sets case sensitive search
        /// </summary>
        bool CaseSensitive { get; set; }

        /// <summary>
        /// Gets or sets the fuzzy search depth
        /// </summary>
        int FuzzyEditMax { get; set; }

        /// <summary>
        /// Gets or sets the indexing progress
        /// </summary>
        int Progress { get; set; }

        /// <summary>
        /// Gets or sets the operation status
        /// </summary>
        string OperationStatus { get; set; }

        /// <summary>
        /// Gets or sets the search status
        /// </summary>
        string SearchStatus { get; set; }

        /// <summary>
        /// Gets or sets the matched file status
        /// </summary>
        string MatchedFileStatus { get; set; }

        /// <summary>
        /// Get or set the error for the search text
        /// </summary>
        string SearchTextValidationError { get; set; }

        /// <summary>
        /// Gets or sets the error for the included directories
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
        /// Message box
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        void MessageBoxWarning(string text, string caption);

        /// <summary>
        /// Gets or sets the search text list to pick from
        /// </summary>
        List<string> SearchTextList { get; set; }

        /// <summary>
        /// Gets or sets the directories to include list to pick from
        /// </summary>
        List<string> DirectoriesToSearchList { get; set; }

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

        /// <summary>
        /// A file was found event
        /// </summary>
        /// <param name="filePath"></param>
        void FileFound(string filePath);

        /// <summary>
        /// Gets or sets whether the search button is enabled
        /// </summary>
        bool SearchEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the cancel button is enabled
        /// </summary>
        bool CancelEnabled { get; set; }

        /// <summary>
        /// Gets or sets the list of indexes
        /// </summary>
        List<string> IndexesList { get; set; }

        /// <summary>
        /// Do events
        /// </summary>
        void DoEvents();

        /// <summary>
        /// Get an input line
        /// </summary>
        /// <param name="prompt"></param>
        /// <param name="caption"></param>
        /// <returns></returns>
        string InputBox(string prompt, string caption);

        /// <summary>
        /// Set file search mode
        /// </summary>
        /// <param name="enabled"></param>
        void SetFileMode(bool enabled);

        /// <summary>
        /// Load search index results
        /// </summary>
        /// <param name="files"></param>
        void LoadSearchIndexResult(List<string> files);

        /// <summary>
        /// Ask a Yes/No question
        /// </summary>
        /// <param name="prompt"></param>
        /// <param name="caption"></param>
        /// <returns></returns>
        bool Question(string prompt, string caption);

        /// <summary>
        /// Are advanced settings shown?
        /// </summary>
        bool Advanced { get; set; }

        /// <summary>
        /// Toggle advanced settings
        /// </summary>
        /// <param name="advanced"></param>
        void ShowAdvanced(bool advanced);

        /// <summary>
        /// Handle an exception
        /// </summary>
        /// <param name="ex"></param>
        void HandleException(System.Exception ex);
    }
}
