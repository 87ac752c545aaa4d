#region

using TortaliaSoftware.CodeSearcher.Logic.Views;
using TortaliaSoftware.Common;
using TortaliaSoftware.FileSearchLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using TortaliaSoftware.CodeSearcher.Logic.Models;

#endregion

namespace TortaliaSoftware.CodeSearcher.Logic.Presenters
{
    /// <summary>
    /// Mediates between an ICodeSearcherView and the stored settings and indexes; one instance
    /// holds the search parameters of the operation in flight, so a new search or index build
    /// replaces them.
    /// </summary>
    public class CodeSearcherPresenter
    {
        #region Member Variables

        private SearchParms _searchParms;
        private string _indexName;
        public const string FILE_SEARCH_MODE = "File Search Mode";
        /// <summary>
        /// Re-entrancy guard: LoadSettings and LoadIndex both set view values that can raise
        /// selection events calling back into this presenter, so a set flag makes those nested
        /// calls return at once.
        /// </summary>
        private bool _loadingSettings;
        private Index _currentIndex;
        /// <summary>
        /// Built lazily on first use and then kept for the life of the presenter, so later changes
        /// to the resource or defaults are not picked up.
        /// </summary>
        private HashSet<string> _validFilesToSave = null;

        private readonly Dal _dal = new Dal();

        #endregion

        #region Properties

        public ICodeSearcherView View { get; set; }

        public Dictionary<string, string> InstalledEditors { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor used by client, architected to not have a default constructor
        /// </summary>
        /// <param name="view">The view that the user is actually using</param>
        public CodeSearcherPresenter(ICodeSearcherView view)
        {
            View = view;
        }

        /// <summary>
        /// Checks if a file is saveable based on an existing extension
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool IsValidFileToSave(string filePath)
        {
            // Null or empty paths are rejected before Path.GetExtension is called.
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            // Lower-cased so ".CS" and ".cs" match; the set entries are compared as stored, so
            // they must be lower case with a leading dot to match.
            var extension = Path.GetExtension(filePath).ToLower();

            BuildValidFilesToSaveHashSet();

            return _validFilesToSave.Contains(extension);
        }

        /// <summary>
        /// Build the valid files to save -- used cached validSearchFiles when possible
        /// </summary>
        private void BuildValidFilesToSaveHashSet()
        {
            if (this._validFilesToSave == null)
            {
                // Starts from the default extensions of a fresh SearchParms, then adds the
                // resource list, one extension per line.
                var exts = new List<string>(new SearchParms(true).ValidExtensions);
                var fileExtensions =
                    Properties.Resources.ValidFilesToSave.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

                exts.AddRange(fileExtensions);

                this._validFilesToSave = new HashSet<string>(exts.Distinct());
            }
        }

        /// <summary>
        /// Load all file matches
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public LoadFileResult LoadFileMatches(SearchParms parms, string filePath)
        {
            return LibraryFactory.GetLoadFileMatchesLogic().LoadFileMatches(parms, filePath);
        }

        /// <summary>
        /// Load an existing index
        /// </summary>
        /// <param name="indexName"></param>
        public void LoadIndex(string indexName)
        {
            // Ignores selection changes raised while settings are being pushed into the view.
            if (_loadingSettings)
                return;

            // File mode has no stored index, so it just records the choice and reloads the plain
            // file-search settings.
            if (indexName == FILE_SEARCH_MODE)
            {
                _dal.SaveSetting(Setting.Indexes, indexName);
                LoadSettings();
                View.SetFileMode(true);
                return;
            }

            // Set around LoadCurrentIndex so the view updates it causes do not re-enter LoadIndex
            // or LoadSettings.
            _loadingSettings = true;

            try
            {
                LoadCurrentIndex(indexName);

                _dal.SaveSetting(Setting.Indexes, indexName);
            }
            finally
            {
                _loadingSettings = false;
            }
        }

        /// <summary>
        /// Add a new index
        /// </summary>
        /// <param name="indexName"></param>
        /// <param name="parms"></param>
        public void AddIndex(string indexName, SearchParms parms)
        {
            _dal.SaveSetting(Setting.Advanced, "true");

            _indexName = indexName;

            // The index name becomes a file name under the database folder; a name that filters
            // down to nothing builds no index.
            var indexFileName = FileUtil.FilterFileName(this._indexName, true);

            if (String.IsNullOrEmpty(indexFileName))
                return;

            this._searchParms = parms;
            // An empty search string tells CompleteEvent this run was an index build, which is
            // what makes it save the index.
            this._searchParms.SearchString = string.Empty; //Don't search when creating an index

            this._searchParms.IndexPath = Path.Combine(_dal.DatabasePath, indexFileName);

            // Handlers are detached in CompleteEvent and ExceptionEvent; FileFoundEvent is not, so
            // each run adds another FileFoundEvent subscription on the same parms object.
            this._searchParms.ProgressEvent += this.ProgressEvent;
            this._searchParms.ExceptionEvent += this.ExceptionEvent;
            this._searchParms.CompleteEvent += this.CompleteEvent;
            this._searchParms.FileFoundEvent += this.FileFoundEvent;

            var logic = LibraryFactory.GetIndexLogic();
            View.SearchEnabled = false;
            View.CancelEnabled = true;
            // Lets the view repaint the disabled Search and enabled Cancel buttons before the
            // async work starts.
            View.DoEvents();

            logic.CreateIndexAsync(this._searchParms);
        }

        /// <summary>
        /// Reload the current index
        /// </summary>
        public void RefreshIndex()
        {
            _dal.SaveSetting(Setting.Advanced, "true");

            // Rebuilds over the parms loaded for the current index, so _searchParms must already
            // hold that index; an empty search string again marks this as an index build.
            _searchParms.SearchString = string.Empty;
            _searchParms.IsCancelled = false;
            this._indexName = View.SelectedIndex; 

            this._searchParms.ProgressEvent += this.ProgressEvent;
            this._searchParms.ExceptionEvent += this.ExceptionEvent;
            this._searchParms.CompleteEvent += this.CompleteEvent;
            this._searchParms.FileFoundEvent += this.FileFoundEvent;

            var logic = LibraryFactory.GetIndexLogic();

            View.SearchEnabled = false;
            View.CancelEnabled = true;
            View.DoEvents();

            logic.CreateIndexAsync(this._searchParms);
        }

        /// <summary>
        /// Delete the selected index
        /// </summary>
        public void DeleteIndex()
        {
            _dal.SaveSetting(Setting.Advanced, "true");

            var question = "Are you sure you want to delete the index named " + View.SelectedIndex + "?";
            var caption = "Delete Index?";

            if (View.Question(question, caption))
            {
                var logic = LibraryFactory.GetIndexLogic();
                // Deletes using the loaded _searchParms rather than the selected name, so these
                // must belong to the selected index.
                logic.DeleteIndex(_searchParms);

                var indexes = _dal.Indexes;
                indexes.Remove(View.SelectedIndex);

                _dal.Indexes = indexes;

                // Falls back to file mode once the index is gone.
                View.SelectedIndex = FILE_SEARCH_MODE;
            }
        }

        /// <summary>
        /// Called from the view to cancel the search or indexing operation
        /// </summary>
        public void Cancel()
        {
            // Cooperative cancel: the running logic is expected to poll this flag; a cancelled
            // index build is not saved by CompleteEvent.
            if (this._searchParms != null)
                this._searchParms.IsCancelled = true;
        }

        /// <summary>
        /// Return the icon for the specific editor
        /// </summary>
        /// <param name="editorName"></param>
        public Icon GetIconForEditor(string editorName)
        {
            // Throws rather than returning null when the editor is not installed.
            if (!this.InstalledEditors.ContainsKey(editorName))
            {
                throw new Exception("Could not find editor: " + editorName);
            }

            return _dal.GetIconForFilePath(this.InstalledEditors[editorName]);
        }

        /// <summary>
        /// Read the search expression types and load them into a list for the view
        /// </summary>
        /// <returns></returns>
        public List<string> GetSearchExpressionTypes()
        {
            return ObjectUtil.EnumToList<SearchExpressionType>();
        }

        /// <summary>
        /// Read the file search types and load them into a list for the view
        /// </summary>
        /// <returns></returns>
        public List<string> GetFileSearchTypes()
        {
            return ObjectUtil.EnumToList<FileSearchType>();
        }

        /// <summary>
        /// Return all the index names to display
        /// </summary>
        /// <returns></returns>
        public List<string> GetIndexNames()
        {
            return _dal.Indexes.Keys.ToList();
        }

        /// <summary>
        /// An exception event from the async file event
        /// </summary>
        public void ExceptionEvent(object sender, Exception ex)
        {
            // Detaches so a later run on the same parms does not call these handlers twice.
            _searchParms.ProgressEvent -= this.ProgressEvent;
            _searchParms.ExceptionEvent -= this.ExceptionEvent;
            _searchParms.CompleteEvent -= this.CompleteEvent;

            View.SearchEnabled = true;
            View.CancelEnabled = false;

            View.HandleException(ex);
        }

        /// <summary>
        /// An complete event from the async file event
        /// </summary>
        public void CompleteEvent(object sender, List<string> files)
        {
            _searchParms.ProgressEvent -= this.ProgressEvent;
            _searchParms.ExceptionEvent -= this.ExceptionEvent;
            _searchParms.CompleteEvent -= this.CompleteEvent;

            View.SearchEnabled = true;
            View.CancelEnabled = false;

            // Only a finished, uncancelled index build (index path set, no search text) is saved;
            // file searches and index searches skip this.
            if (!string.IsNullOrEmpty(_searchParms.IndexPath) && String.IsNullOrEmpty(_searchParms.SearchString) && !_searchParms.IsCancelled)
            {
                var indexes = _dal.Indexes;

                //Add the index permanently to our list of indexes in the DB
                if (indexes.ContainsKey(_indexName))
                    indexes[_indexName] = _searchParms;
                else
                    indexes.Add(_indexName, _searchParms);

                _dal.Indexes = indexes;

                //Select this index
                LoadCurrentIndex(_indexName);
                _dal.SaveSetting(Setting.Indexes, _indexName);

                LoadSettings();
            }
        }

        /// <summary>
        /// An progress event from the async file event
        /// </summary>
        public void ProgressEvent(object sender, ProgressInfo progressInfo)
        {
            // Raised from the async work; the view is assumed to marshal these updates onto its
            // own thread.
            View.Progress = progressInfo.Progress;
            View.OperationStatus = progressInfo.OperationStatusText;
            View.SearchStatus = progressInfo.SearchStatus;
            View.MatchedFileStatus = progressInfo.MatchedFileStatus;
        }

        /// <summary>
        /// A file was found event from the async file events
        /// </summary>
        public void FileFoundEvent(object sender, string file)
        {
            View.FileFound(file);
        }

        /// <summary>
        /// Search based on searchParms or currentIndex
        /// </summary>
        public void Search()
        {
            // The selected entry doubles as the mode switch: the file-mode label means search the
            // disk, anything else names an index.
            if (View.SelectedIndex == FILE_SEARCH_MODE)
            {
                SearchFiles();
            }
            else
            {
                SearchIndex();
            }
        }

        /// <summary>
        /// Search the currently loaded index
        /// </summary>
        private void SearchIndex()
        {
            // Index searches need at least 3 characters; shorter text, or no loaded index, clears
            // the results instead of searching.
            if (this._searchParms == null || this._currentIndex == null || View.SearchString.Length < 3)
            {
                View.LoadSearchIndexResult(new List<string>());
                return;
            }

            // Handlers are attached, yet SearchIndex runs synchronously and its result goes
            // straight to the view.
            this._searchParms.ProgressEvent += this.ProgressEvent;
            this._searchParms.ExceptionEvent += this.ExceptionEvent;
            this._searchParms.CompleteEvent += this.CompleteEvent;
            this._searchParms.FileFoundEvent += this.FileFoundEvent;

            var logic = LibraryFactory.GetIndexLogic();

            _searchParms.SearchString = View.SearchString;
            _searchParms.SearchExpressionType = View.SearchExpressionType;
            _searchParms.CaseSensitive = View.CaseSensitive;

            var result = logic.SearchIndex(_searchParms, _currentIndex);

            this._searchParms.ProgressEvent -= this.ProgressEvent;
            this._searchParms.ExceptionEvent -= this.ExceptionEvent;
            this._searchParms.CompleteEvent -= this.CompleteEvent;
            this._searchParms.FileFoundEvent -= this.FileFoundEvent;

            View.LoadSearchIndexResult(result);
        }

        /// <summary>
        /// Search based on the search parameters in the View
        /// </summary>
        private void SearchFiles()
        {
            _searchParms = ViewToSearchParms();

            // Invalid criteria stop the search before anything is saved or any handler is
            // attached.
            if (!ValidateSearchParms())
            {
                View.MessageBoxWarning("Please correct the search criteria", "Invalid Search Criteria");
                return;
            }

            //Save settings BEFORE we search because the search is async and we want to see the results
            SaveSettings(_searchParms);
            // Reloads so the just-used values appear at once in the recent-value lists.
            LoadSettings();

            this._searchParms.ProgressEvent += this.ProgressEvent;
            this._searchParms.ExceptionEvent += this.ExceptionEvent;
            this._searchParms.CompleteEvent += this.CompleteEvent;
            this._searchParms.FileFoundEvent += this.FileFoundEvent;

            var logic = LibraryFactory.GetFileSearchLogic();
            View.SearchEnabled = false;
            View.CancelEnabled = true;
            View.DoEvents();

            logic.SearchFilesAsync(_searchParms);
        }

        /// <summary>
        /// Ensure the search will not weed out all files
        /// </summary>
        /// <returns></returns>
        public bool ValidateSearchParms()
        {
            ClearValidationErrors();

            bool isValid = true;

            // Files Only and Directories Only may run with empty text, as may any search with an index path;
            // every other expression type needs search text.
            if (_searchParms.SearchExpressionType != SearchExpressionType.FilesOnly
                && _searchParms.SearchExpressionType != SearchExpressionType.DirectoriesOnly
                && String.IsNullOrWhiteSpace(this._searchParms.IndexPath)
                && string.IsNullOrWhiteSpace(_searchParms.SearchString))
            {
                View.SearchTextValidationError = "Search String is required";
                isValid = false;
            }

            if (!_searchParms.DirectoriesToSearch.Any())
            {
                View.DirectoriesToIncludeValidationError = "Directories is required";
                isValid = false;
            }
            else
            {
                // Every missing directory is listed, one per line, so the user sees all of them at
                // once.
                var sb = new System.Text.StringBuilder();

                //Ensure all the directories exist
                foreach (var directory in _searchParms.DirectoriesToSearch)
                {
                    if (!Directory.Exists(directory))
                    {
                        sb.AppendLine("Directory not found: " + directory);
                        isValid = false;
                    }
                }

                // Written even when empty, which clears any earlier error for this field.
                View.DirectoriesToIncludeValidationError = sb.ToString();
            }

            return isValid;
        }

        /// <summary>
        /// Load all settings from the DAL and into the view
        /// </summary>
        public void LoadSettings()
        {
            if (this._loadingSettings)
                return;

            this._loadingSettings = true;

            View.SearchTextList = GetSettingList(Setting.SearchText);
            View.DirectoriesToSearchList = GetSettingList(Setting.IncludeDirectories);
            View.FilesToIncludeList = GetSettingList(Setting.IncludeFiles);
            View.FilesToExcludeList = GetSettingList(Setting.ExcludeFiles);
            View.DirectoriesToExcludeList = GetSettingList(Setting.ExcludeDirectories);

            LoadEditors();

            // Index names sorted, with the file-mode entry always first.
            var list = _dal.Indexes.Keys.OrderBy(o => o).ToList();
            list.Insert(0, FILE_SEARCH_MODE);

            View.IndexesList = list;

            var currentIndex = _dal.GetSetting(Setting.Indexes);

            // With no stored choice, file mode is the default.
            if (String.IsNullOrEmpty(currentIndex))
                currentIndex = FILE_SEARCH_MODE;

            View.SelectedIndex = currentIndex;

            if (currentIndex == FILE_SEARCH_MODE)
            {
                //Get the search parms from the DB (not index based)
                var parms = _dal.SearchParms;

                //Move from the DB (database/ database setting) -> SearchParms class -> to the view
                RefreshViewFromSearchParm(parms);
                View.SetFileMode(true);
            }
            else //Index Mode
            {
                try
                {
                    LoadCurrentIndex(currentIndex);
                }
                catch
                {
                    this._loadingSettings = false;
                    throw;
                }
                View.SetFileMode(false);
            }

            // A missing setting must come back as an empty string, not null, or ToLower throws.
            View.Advanced = _dal.GetSetting(Setting.Advanced).ToLower() == "true";
            View.ShowAdvanced(View.Advanced);

            this._loadingSettings = false;
        }

        private void LoadEditors()
        {
            var editorsLogic = new EditorsLogic();

            var allEditors = editorsLogic.GetEditorsList();
            InstalledEditors = editorsLogic.GetInstalledEditors(allEditors);

            View.SetDefaultEditorList(InstalledEditors.Keys.OrderBy(o => o).ToList());
            View.Editors = allEditors;

            var defaultEditor = _dal.GetSetting(Setting.DefaultEditor);

            // With no saved choice, VS Code is preferred, then Notepad++; if neither is installed
            // the default stays empty.
            if (String.IsNullOrEmpty(defaultEditor))
            {
                //Default 
                if (InstalledEditors.ContainsKey("VS Code"))
                    defaultEditor = "VS Code";
                else if (InstalledEditors.ContainsKey("Notepad++"))
                    defaultEditor = "Notepad++";
            }

            View.DefaultEditor = defaultEditor;
        }

        /// <summary>
        /// Refresh the view from a search parms
        /// </summary>
        /// <param name="parms"></param>
        private void RefreshViewFromSearchParm(SearchParms parms)
        {
            View.CaseSensitive = parms.CaseSensitive;
            View.DirectoriesToExclude = CommonLogic.SortAndRemoveDuplicates(parms.DirectoriesToExclude);
            View.DirectoryExcludeSearchType = parms.DirectoryExcludeSearchType;
            View.DirectoriesToSearch = CommonLogic.SortAndRemoveDuplicates(parms.DirectoriesToSearch);
            View.SearchString = parms.SearchString;
            View.SearchExpressionType = parms.SearchExpressionType;

            View.FilesToInclude = CommonLogic.SortAndRemoveDuplicates(parms.FilesToInclude);
            View.FileIncludeSearchType = parms.FileIncludeSearchType;
            View.FileExcludeSearchType = parms.FileExcludeSearchType;
            View.FilesToExclude = CommonLogic.SortAndRemoveDuplicates(parms.FilesToExclude);

            View.CaseSensitive = parms.CaseSensitive;
            View.FuzzyEditMax = parms.FuzzyEditMax;
            View.IgnoreCommentedLines = parms.IgnoreCommentedLines;
            View.IncludeSubfolders = parms.IncludeSubfolders;
            View.MaxKB = parms.MaxKB;
            View.MinKB = parms.MinKB;
            View.MinLastWriteDate = parms.MinLastWriteDate;
            View.MaxLastWriteDate = parms.MaxLastWriteDate;          
            View.MaxSearchResults = parms.MaxSearchResults;

            //The view has no idea about editors, just file extensions
            View.ValidExtensions = RemoveEditorsFromValidExtensions(parms);
        }

        /// <summary>
        /// Exclude editors from the valid extensions
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        private List<string> RemoveEditorsFromValidExtensions(SearchParms parms)
        {
            List<string> validExtensions = parms.ValidExtensions.ToList();
            var editorsLogic = new EditorsLogic();
            var editors = editorsLogic.GetEditorsList();

            // Walks backwards so RemoveAt does not shift entries still to be checked.
            for (var i = validExtensions.Count - 1; i >= 0; i--)
            {
                if (editors.Contains(validExtensions[i]))
                    validExtensions.RemoveAt(i);
            }

            return validExtensions;
        }

        /// <summary>
        /// Save all the settings from the view to the DAL class
        /// </summary>
        public void SaveSettings()
        {
            if (View.SelectedIndex == FILE_SEARCH_MODE)
            {
                var parms = ViewToSearchParms();
                SaveSettings(parms);
            }
            else
            {
                //Just save the text
                SaveList(View.SearchString, Setting.SearchText);
            }

            _dal.SaveSetting(Setting.DefaultEditor, View.DefaultEditor);
            _dal.SaveSetting(Setting.Advanced, View.Advanced.ToString());
        }

        /// <summary>
        /// Save all the settings from the search parms to the DAL
        /// </summary>
        /// <param name="parms"></param>
        private void SaveSettings(SearchParms parms)
        {
            // The view's extensions overwrite whatever the parms held.
            parms.ValidExtensions = new HashSet<string>(View.ValidExtensions);

            _dal.SearchParms = parms;
            SaveLists(parms);

            _dal.SaveSetting(Setting.Advanced, View.Advanced.ToString());           
        }

        /// <summary>
        /// Load an existing index
        /// </summary>
        /// <param name="currentIndex"></param>
        private void LoadCurrentIndex(string currentIndex)
        {
            // Throws KeyNotFoundException when the name is not a stored index.
            var indexes = _dal.Indexes;

            //Get the search parms from the DB (index based)
            _searchParms = indexes[currentIndex];

            //Move from the saved index -> SearchParms class -> to the view
            RefreshViewFromSearchParm(_searchParms);
            View.SetFileMode(false);

            var indexLogic = LibraryFactory.GetIndexLogic();

            // The index file is read from disk here, so this runs on every index selection.
            _currentIndex = indexLogic.LoadIndex(this._searchParms.IndexPath);
        }

        /// <summary>
        /// Save all the lists
        /// </summary>
        /// <param name="parms"></param>
        private void SaveLists(SearchParms parms)
        {
            SaveList(parms.SearchString, Setting.SearchText);

            SaveList(CommonLogic.JoinString(parms.DirectoriesToSearch), Setting.IncludeDirectories);
            SaveList(CommonLogic.JoinString(parms.FilesToInclude), Setting.IncludeFiles);
            SaveList(CommonLogic.JoinString(parms.FilesToExclude), Setting.ExcludeFiles);
            SaveList(CommonLogic.JoinString(parms.DirectoriesToExclude), Setting.ExcludeDirectories);

            _dal.SaveStringList(Setting.Editors, View.Editors);
        }

        /// <summary>
        /// Save one string list
        /// </summary>
        /// <param name="text"></param>
        /// <param name="setting"></param>
        private void SaveList(string text, Setting setting)
        {
            // Empty text is never stored, so blank entries do not build up in the recent lists.
            if (string.IsNullOrEmpty(text))
                return;

            var list = _dal.GetStringList(setting);

            // Appends, then sorts and de-duplicates, so reusing a value does not add it twice; the
            // list has no size cap.
            list.Add(text);
            list = CommonLogic.SortAndRemoveDuplicates(list);
            _dal.SaveStringList(setting, list);
        }

        /// <summary>
        /// Get a setting list from the DAL
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public List<string> GetSettingList(Setting setting)
        {
            return CommonLogic.SortAndRemoveDuplicates(_dal.GetStringList(setting));
        }

        /// <summary>
        /// Map from the View
        /// </summary>
        public SearchParms ViewToSearchParms()
        {
            // A fresh object every call, so handlers attached to earlier parms are not carried
            // over.
            var parms = new SearchParms();

            parms.CaseSensitive = View.CaseSensitive;
            parms.DirectoriesToExclude = View.DirectoriesToExclude;
            parms.DirectoryExcludeSearchType = View.DirectoryExcludeSearchType;
            parms.DirectoriesToSearch = View.DirectoriesToSearch;
            parms.SearchString = View.SearchString;
            parms.SearchExpressionType = View.SearchExpressionType;

            parms.FilesToInclude = View.FilesToInclude;
            parms.FileIncludeSearchType = View.FileIncludeSearchType;
            parms.FileExcludeSearchType = View.FileExcludeSearchType;
            parms.FilesToExclude = View.FilesToExclude;

            parms.CaseSensitive = View.CaseSensitive;
            parms.FuzzyEditMax = View.FuzzyEditMax;
            parms.IgnoreCommentedLines = View.IgnoreCommentedLines;
            parms.IncludeSubfolders = View.IncludeSubfolders;
            parms.MaxKB = View.MaxKB;
            parms.MinKB = View.MinKB;
            parms.MinLastWriteDate = View.MinLastWriteDate;
            parms.MaxLastWriteDate = View.MaxLastWriteDate;
            parms.MaxSearchResults = View.MaxSearchResults;
            // Copied into a new set, so later edits to the view's list do not change these parms.
            parms.ValidExtensions = new HashSet<string>(View.ValidExtensions);

            return parms;
        }

        /// <summary>
        /// Clear the validation errors in the view
        /// </summary>
        private void ClearValidationErrors()
        {
            View.SearchTextValidationError = string.Empty;
            View.FilesToIncludeValidationError = string.Empty;
            View.FilesToExcludeValidationError = string.Empty;
            View.DirectoriesToIncludeValidationError = string.Empty;
            View.DirectoriesToExcludeValidationError = string.Empty;
        }
        #endregion
    }
}
