using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using KellermanSoftware.FileSearchLibrary.Properties;

namespace KellermanSoftware.FileSearchLibrary
{
    /// <summary>
    /// Contains information on the criteria of our search plus progress
    /// </summary>
    public class SearchParms
    {
        /// <summary>
        /// Throttle state for ShouldRaiseProgress, held as longs so Interlocked can read and swap
        /// them.
        /// </summary>
        private long _lastMilliseconds = 0;
        private long _lastOperation = 0;
        private long _lastMatchedFilesCount = 0;

        #region Events

        public delegate void FileFoundEventHandler(object sender, string filePath);
        public event FileFoundEventHandler FileFoundEvent;

        public delegate void ExceptionEventHandler(object sender, Exception ex);
        public event ExceptionEventHandler ExceptionEvent;

        public delegate void CompleteEventHandler(object sender, List<string> files);
        public event CompleteEventHandler CompleteEvent;

        public delegate void ProgressEventHandler(object sender, ProgressInfo progressInfo);
        public event ProgressEventHandler ProgressEvent;

        #endregion

        #region Public Properties

        /// <summary>
        /// Contains file names and why they were excluded, for troubleshooting
        /// </summary>
        internal ConcurrentDictionary<string, string> ExcludedFiles { get; set; }

        /// <summary>
        /// Contains directory names and why they were excluded, for troubleshooting
        /// </summary>
        internal ConcurrentDictionary<string, string> ExcludedDirectories { get; set; }

        /// <summary>
        /// Estimated number of matched files we have to search through after getting the initial list of all files
        /// </summary>
        private long _matchedFileNamesCount;
        private long _searchedFileCount;
        private long _totalFileCount;
        private long _matchedFilesCount;

        /// <summary>
        /// How often the user gets a progress update
        /// </summary>
        public int ProgressUpdateFrequencyInMilliseconds { get; set; }

        /// <summary>
        /// The maximum number of results to return from a search operation
        /// </summary>
        public int MaxSearchResults { get; set; }

        /// <summary>
        /// Use this to cancel a search or indexing operation. Can be set before and during the search process.
        /// </summary>
        public bool IsCancelled { get; set; }

        /// <summary>
        /// By default we have hundreds of valid extensions that will be searched. 
        /// Clear the collection to search all types.  
        /// </summary>
        public HashSet<string> ValidExtensions { get; set; }

        /// <summary>
        /// You may specify an index file. If it exists it will be used.  If it does not exit it will be created
        /// for later use. Set this value to null to avoid an index file altogether or use Factory.GetNewFileSearch().
        /// </summary>
        public string IndexPath { get; set; }

        /// <summary>
        /// By default we search from the users current directory. This is the default if you leave the list empty. 
        /// Add directories to this collection to make a different starting directory.
        /// if wildcards are specified then they are used to match duplicates
        /// </summary>
        public List<string> DirectoriesToSearch { get; set; }

        /// <summary>
        /// True to include subfolders in the DirectoriesToSearch collection
        /// </summary>
        public bool IncludeSubfolders { get; set; }

        /// <summary>
        /// By default we only look for files with an extension that matches the ValidExtensions
        /// collection. If you specify a file or wildcard then they will be used in conjunction
        /// with the IncludeSubfolders property to compile the list. 
        /// </summary>
        public List<string> FilesToInclude { get; set; }

        /// <summary>
        /// How the FilesToInclude collection should be evaluated
        /// </summary>
        public FileSearchType FileIncludeSearchType { get; set; }

        /// <summary>
        /// By default we are not excluding any files. Add wildcards or file names here 
        /// and the logic will not search specific files. MUST be lower case if not using
        /// FileSearchType.Wildcard and IndexPath is specified
        /// </summary>
        public List<string> FilesToExclude { get; set; }

        /// <summary>
        /// How the FilesToExclude collection should be evaluated 
        /// </summary>
        public FileSearchType FileExcludeSearchType { get; set; }

        /// <summary>
        /// Exclude these folders from the search if the folder string exists in the file path
        /// and the directory ExcludeSearchType is not wildcard. MUST be lower case if not using
        /// FileSearchType.Wildcard and IndexPath is specified
        /// </summary>
        public List<string> DirectoriesToExclude { get; set; }

        /// <summary>
        /// How the directories to exclude collection should be evaluated
        /// </summary>
        public FileSearchType DirectoryExcludeSearchType { get; set; }

        /// <summary>
        /// The search string used with the search expression type
        /// </summary>
        public string SearchString { get; set; }

        /// <summary>
        /// How the search string should be evaluated. You may also use the IndexFolder to
        /// create or use an existing index file.
        /// </summary>
        public SearchExpressionType SearchExpressionType { get; set; }

        /// <summary>
        /// True to ignore commented lines
        /// </summary>
        public bool IgnoreCommentedLines { get; set; }

        /// <summary>
        /// Minimum file size to search
        /// </summary>
        public int? MinKB { get; set; }

        /// <summary>
        /// Maximum file size to search
        /// </summary>
        public int? MaxKB { get; set; }

        /// <summary>
        /// Minimum last write date to search
        /// </summary>
        public DateTime? MinLastWriteDate { get; set; }

        /// <summary>
        /// Maximum last write date to search
        /// </summary>
        public DateTime? MaxLastWriteDate { get; set; }

        /// <summary>
        /// True for case sensitive search, otherwise false. Only applies to
        /// Search Expression Type of BooleanExpression and Text. 
        /// </summary>
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// If we are using SearchExpressionType.FuzzyText then this property says to allow up to 
        /// X amount of edits. Example: Find skil in skill = 1. Min is 1, Max is 9. Higher the number 
        /// the greater the match finding but increases the noise. In general we use 2 for single words and 3 for sentences.
        /// </summary>
        public int FuzzyEditMax { get; set; }

        #endregion

        #region Timing

        /// <summary>
        /// The time searching or indexing the files started
        /// </summary>
        public DateTime? SearchStartTime { get; internal set; }

        /// <summary>
        /// The time the searching or indexing ended
        /// </summary>
        public DateTime? SearchEndTime { get; internal set; }

        /// <summary>
        /// The time span from when an indexing or searching operation started and ended
        /// </summary>
        public TimeSpan? ElapsedTime
        {
            get
            {
                if (SearchStartTime != null)
                {
                    if (SearchEndTime != null)
                    {
                        return SearchEndTime.Value - SearchStartTime.Value;
                    }
                }

                return null;
            }
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public SearchParms(bool shouldLoadDefaults = false)
        {
            // Defaults: wildcard matching everywhere, plain text search, 200 max results and a
            // progress update every 500 ms.
            IncludeSubfolders = true;
            FileIncludeSearchType = FileSearchType.Wildcard;
            FileExcludeSearchType = FileSearchType.Wildcard;
            DirectoryExcludeSearchType = FileSearchType.Wildcard;
            SearchExpressionType = SearchExpressionType.PlainText;
            DirectoriesToSearch = new List<string>();
            FilesToInclude = new List<string>();
            FilesToExclude = new List<string>();
            DirectoriesToExclude = new List<string>();
            CaseSensitive = false;
            // Within the documented 1 to 9 range for fuzzy edits.
            FuzzyEditMax = 3;
            MaxSearchResults = 200;
            ProgressUpdateFrequencyInMilliseconds = 500;
            _totalFileCount = 0;
            _searchedFileCount = 0;
            _matchedFileNamesCount = 0;
            _matchedFilesCount = 0;
            IsIndexing = false;
            ExcludedDirectories = new ConcurrentDictionary<string, string>();
            ExcludedFiles = new ConcurrentDictionary<string, string>();

            // Without defaults ValidExtensions stays null, not empty.
            if (shouldLoadDefaults)
            {
                LoadValidExtensions();
                LoadExcludeDirectories();
                LoadExcludeFiles();
            }
        }

        private void LoadExcludeFiles()
        {
            FilesToExclude = new List<string>
            {
                "*.min.css",
                "*.min.js"
            };
        }

        private void LoadValidExtensions()
        {
            ValidExtensions = new HashSet<string>();

            var lines = Resources.ValidExtensions.Split(
                            new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Entries are kept exactly as they appear in the resource, with no case or dot
            // normalisation.
            ValidExtensions = new HashSet<string>(lines);
        }

        private void LoadExcludeDirectories()
        {
            // Lower case because the overrides below compare lowered names against this list.
            DirectoriesToExclude = new List<string>
            {
                ".hg",
                ".git",
                ".packages",
                ".svn",
                ".vs",
                ".yardoc",
                "_upgradereport_files",
                "_yardoc",
                "arm",
                "arm64",
                "assemblies",
                "bin",
                "bld",
                "bower_components",
                "build",
                "coverage",
                "debug",
                "debugpublic",
                "dist",
                "doc",
                "documentation",
                "documentx",
                "gen",
                "lib",
                "log",
                "logs",
                "node_modules",
                "obj",
                "out",
                "packages",
                "pkg",
                "rdoc",
                "release",
                "target",
                "tmp",
                "*download*",
                "x64",
                "x86",
                "windows",
                "program files",
                "program files (x86)",
                "programdata"
            };
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Zeros out all incremental counts used in searching and indexing
        /// </summary>
        internal void ClearCounts()
        {
            // Also resets the throttle state so the first progress update of a new run is not
            // suppressed.
            _searchedFileCount = 0;
            _matchedFilesCount = 0;
            _totalFileCount = 0;
            _matchedFileNamesCount = 0;

            _lastMilliseconds = 0;
            _lastOperation = 0;
            _lastMatchedFilesCount = 0;
        }

        /// <summary>
        /// Increments the number of files that we have searched through
        /// </summary>
        internal void IncrementSearchedFileCount()
        {
            // Searching runs on several threads, so counters change only through Interlocked.
            Interlocked.Increment(ref _searchedFileCount);
        }

        /// <summary>
        /// Increments the estimated count of files matched so far we need to search through 
        /// after getting the initial list of all files
        /// </summary>
        internal void IncrementMatchedFileNamesCount()
        {
            Interlocked.Increment(ref _matchedFileNamesCount);
        }

        /// <summary>
        /// Increments the total number of files retrieved from the bin and recursion phase
        /// </summary>
        internal void IncrementTotalFileCount()
        {
            Interlocked.Increment(ref _totalFileCount);
        }

        /// <summary>
        /// Increments the number of times a file was found
        /// </summary>
        internal void IncrementMatchedFilesCount()
        {
            Interlocked.Increment(ref _matchedFilesCount);
        }

        /// <summary>
        /// The plain setters bypass Interlocked and are not atomic with the increments.
        /// </summary>
        internal long SearchedFileCount
        {
            get { return _searchedFileCount; }
            set { _searchedFileCount = value; }
        }

        internal long MatchedFileNamesCount
        {
            get { return _matchedFileNamesCount; }
            set { _matchedFileNamesCount = value; }
        }

        internal long TotalFileCount
        {
            get { return _totalFileCount; }
            set { _totalFileCount = value; }
        }

        internal long MatchedFilesCount
        {
            get { return _matchedFilesCount; }
            set { _matchedFilesCount = value; }
        }

        /// <summary>
        /// Performs overrides to eliminate unwanted excluded files or directories (i.e. file
        /// exists in the exclude list and the include list). Also does override cleanup. 
        /// </summary>
        internal void PerformOverrides()
        {
            // Must run before a search; it edits the exclude lists in place and resets the
            // exclusion logs so each run starts with empty logs.
            IncludedFilesShouldOverrideExcludedFiles();
            IncludedDirectoriesShouldOverrideExcludedDirectories();
            SearchedDirectoriesShouldOverrideExcludedDirectories();
            ExcludedDirectories = new ConcurrentDictionary<string, string>();
            ExcludedFiles = new ConcurrentDictionary<string, string>();
        }

        private void SearchedDirectoriesShouldOverrideExcludedDirectories()
        {
            if (SearchExpressionType == SearchExpressionType.DirectoriesOnly && SearchString != null)
            {
                // The lowered string is matched exactly, so a wildcard entry such as "*download*"
                // is never removed here.
                if (DirectoriesToExclude.Contains(SearchString.ToLower()))
                {
                    DirectoriesToExclude.Remove(SearchString.ToLower());
                }
            }
        }

        private void IncludedFilesShouldOverrideExcludedFiles()
        {
            foreach (var file in FilesToInclude)
            {
                // A null include entry becomes "" and matches nothing.
                string filename = (file ?? string.Empty).ToLower();

                if (FilesToExclude.Contains(filename))
                {
                    FilesToExclude.Remove(filename);
                }
            }
        }

        private void IncludedDirectoriesShouldOverrideExcludedDirectories()
        {
            foreach (var directoryToSearch in DirectoriesToSearch)
            {
                // Each path segment, for example "bin" in "c:\src\bin", is removed from the
                // excludes so a folder the user asked to search is not excluded.
                var directoryNames = directoryToSearch.Split(new[] { Path.DirectorySeparatorChar });

                foreach (var directoryName in directoryNames)
                {
                    var directory = directoryName.ToLower();

                    if (DirectoriesToExclude.Contains(directory))
                    {
                        DirectoriesToExclude.Remove(directory);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the objects properties
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        internal void Validate()
        {
            if (DirectoriesToSearch == null)
            {
                throw new ArgumentNullException("DirectoriesToSearch is null");
            }

            if (!DirectoriesToSearch.Any())
            {
                throw new ArgumentException("No DirectoriesToSearch specified");
            }

            if (FilesToInclude == null)
            {
                throw new ArgumentNullException("FilesToInclude is null");
            }

            if (FilesToExclude == null)
            {
                throw new ArgumentNullException("FilesToExclude is null");
            }

            if (DirectoriesToExclude == null)
            {
                throw new ArgumentNullException("DirectoriesToExclude is null");
            }

            foreach (var directoryToSearch in DirectoriesToSearch)
            {
                if (!Directory.Exists(directoryToSearch))
                {
                    throw new DirectoryNotFoundException("Directory not found: " + directoryToSearch);
                }
            }

            // An index path lets content searches run with an empty search string.
            if (SearchExpressionType != SearchExpressionType.FilesOnly
                && SearchExpressionType != SearchExpressionType.DirectoriesOnly)
            {
                if (string.IsNullOrWhiteSpace(IndexPath))
                {
                    if (string.IsNullOrWhiteSpace(SearchString))
                    {
                        throw new ArgumentNullException("Argument null or empty: SearchString");
                    }
                }
            }

            // No includes means everything, so "*.*" is added as a wildcard; this mutates the
            // caller's list.
            if (FilesToInclude.Count == 0)
            {
                FilesToInclude.Add("*.*");
                FileIncludeSearchType = FileSearchType.Wildcard;
            }
        }

        /// <summary>
        /// Internal wrapper for events
        /// </summary>
        internal void RaiseFileFoundEvent(string filePath)
        {
            if (FileFoundEvent != null)
            {
                FileFoundEvent(this, filePath);
            }
        }

        /// <summary>
        /// Internal wrapper for events
        /// </summary>
        internal void RaiseExceptionEvent(Exception ex)
        {
            if (ExceptionEvent != null)
            {
                ExceptionEvent(this, ex);
            }
        }

        /// <summary>
        /// Internal wrapper for events
        /// </summary>
        internal void RaiseCompleteEvent(List<string> files)
        {
            if (CompleteEvent != null)
            {
                CompleteEvent(this, files);
            } 
        }

        /// <summary>
        /// Internal wrapper for events
        /// </summary>
        internal void RaiseProgressEvent(ProgressInfo progressInfo)
        {
            // ProgressEvent is invoked directly after the check; a handler removed between the
            // check and the call leaves a null delegate.
            if (ShouldRaiseProgress(progressInfo))
            {   
                ProgressEvent(this, progressInfo);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a list of validation errors that need to be addressed before the
        /// code is called or an empty list otherwise
        /// </summary>
        public List<string> GetValidationErrors()
        {
            List<string> errors = new List<string>
            {
                
            };

            if (DirectoriesToSearch == null)
            {
                errors.Add("DirectoriesToSearch is null");
            }

            if (FilesToInclude == null)
            {
                errors.Add("FilesToInclude is null");
            }

            if (FilesToExclude == null)
            {
                errors.Add("FilesToExclude is null");
            }

            if (DirectoriesToExclude == null)
            {
                errors.Add("DirectoriesToExclude is null");
            }

            if (DirectoriesToSearch != null)
            {
                foreach (var directoryToSearch in DirectoriesToSearch)
                {
                    if (!Directory.Exists(directoryToSearch))
                    {
                        errors.Add("Directory not found: " + directoryToSearch);
                    }
                }
            }

            if (SearchExpressionType != SearchExpressionType.FilesOnly
                && SearchExpressionType != SearchExpressionType.DirectoriesOnly)
            {
                if (string.IsNullOrWhiteSpace(IndexPath))
                {
                    if (string.IsNullOrWhiteSpace(SearchString))
                    {
                        errors.Add("Argument null or empty: SearchString");
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Zeros out any defaults that have been set and returns a clear state
        /// so all values and search results are used
        /// </summary>
        public void ClearDefaults()
        {
            // Throws if either exclude list was set to null.
            DirectoriesToExclude.Clear();
            if (ValidExtensions != null)
            {
                ValidExtensions.Clear();
            }
            FilesToExclude.Clear();
        }

        /// <summary>
        /// Generates an index hash name based on the criteria of this class
        /// </summary>
        public string GenerateIndexHashNameBasedOnCriteria()
        {
            // Every criterion that changes which files are included goes into the hash, so
            // different criteria map to different index files; the search string is left out.
            StringBuilder sb = new StringBuilder();

            foreach (var folder in DirectoriesToSearch)
            {
                sb.AppendLine(folder);
            }

            sb.AppendLine(IncludeSubfolders.ToString());

            foreach (var fileToInclude in FilesToInclude)
            {
                sb.AppendLine(fileToInclude);
            }

            sb.AppendLine(FileIncludeSearchType.ToString());

            foreach (var fileToExclude in FilesToExclude)
            {
                sb.AppendLine(fileToExclude);
            }

            sb.AppendLine(FileExcludeSearchType.ToString());

            foreach (var folderToExclude in DirectoriesToExclude)
            {
                sb.AppendLine(folderToExclude);
            }

            sb.AppendLine(DirectoryExcludeSearchType.ToString());

            if (ValidExtensions != null)
            {
                foreach (var extension in ValidExtensions.OrderBy(e => e, StringComparer.Ordinal))
                {
                    sb.AppendLine(extension);
                }
            }

            if (MinKB.HasValue)
            {
                sb.AppendFormat("MinKB{0}", MinKB.Value);
            }

            if (MaxKB.HasValue)
            {
                sb.AppendFormat("MaxKB{0}", MaxKB.Value);
            }

            if (MinLastWriteDate.HasValue)
            {
                // "hh" is the 12-hour clock, so 1 AM and 1 PM produce the same text and the same
                // hash.
                sb.AppendFormat("MinDate{0}", MinLastWriteDate.Value.ToString("yyyyMMddhhmmss"));
            }

            if (MaxLastWriteDate.HasValue)
            {
                sb.AppendFormat("MaxDate{0}", MaxLastWriteDate.Value.ToString("yyyyMMddhhmmss"));
            }

            string dir = Common.CalculateMD5Hash(sb.ToString()) + ".bin";
            return dir;
        }

        /// <summary>
        /// True to notify the user, otherwise false
        /// </summary>
        private bool ShouldRaiseProgress(ProgressInfo progressInfo)
        {
            if (ProgressEvent == null)
            {
                return false;
            }

            // Current ticks converted to milliseconds; only differences between calls matter.
            long dateTime = (long)(new TimeSpan(DateTime.Now.Ticks)).TotalMilliseconds;

            //State changed OR progress amount changed OR Time interval has been reached
            if (Interlocked.Read(ref _lastOperation) != (int)progressInfo.OperationStatus 
                    || Interlocked.Read(ref _matchedFilesCount) != Interlocked.Read(ref _lastMatchedFilesCount)
                    || dateTime - Interlocked.Read(ref _lastMilliseconds) >= ProgressUpdateFrequencyInMilliseconds)
            {
                // The three writes are separate, so two threads can both pass the check and both
                // raise an event.
                Interlocked.Exchange(ref _lastMilliseconds, dateTime);
                Interlocked.Exchange(ref _lastOperation, (int)progressInfo.OperationStatus);
                Interlocked.Exchange(ref _lastMatchedFilesCount, Interlocked.Read(ref _matchedFilesCount));
                return true;
            }

            return false;
        }
        #endregion

        internal bool IsIndexing { get; set; }
    }
}
