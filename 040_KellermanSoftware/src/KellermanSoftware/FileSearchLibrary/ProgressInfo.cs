using System;

namespace KellermanSoftware.FileSearchLibrary
{
    /// <summary>
    /// Represents the state of the searching or indexing process 
    /// </summary>
    public class ProgressInfo
    {
        //Reference to the search parms class
        private SearchParms _searchParms;

        public OperationStatus OperationStatus { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProgressInfo(SearchParms searchParms, OperationStatus status)
        {
            // The counts are copied when the object is built, so a ProgressInfo is a snapshot and
            // does not move with later increments, while later reads of the max results, elapsed
            // time and indexing state go to the live parms.
            SearchedFileCount = searchParms.SearchedFileCount;
            TotalFileCount = searchParms.TotalFileCount;
            MatchedFileNamesCount = searchParms.MatchedFileNamesCount;
            MatchedFilesCount = searchParms.MatchedFilesCount;
            OperationStatus = status;
            _searchParms = searchParms;
        }

        /// <summary>
        /// Percent complete searching or indexing the files
        /// </summary>
        public int Progress
        {
            get
            {
                // Finished and Canceled always report 100 so a progress bar completes even when
                // not every file was searched.
                if (OperationStatus == OperationStatus.Finished || OperationStatus == OperationStatus.Canceled)
                {
                    return 100;
                }

                // Zero applicable files would make the division below fail, and zero searched
                // means nothing has happened yet.
                if (MatchedFileNamesCount == 0 || SearchedFileCount == 0)
                {
                    return 0;
                }

                //Reached the max count based 
                if (MatchedFilesCount == _searchParms.MaxSearchResults)
                {
                    return 100;
                }

                // Rounds up, so 1 of 300 files gives 0.33% and reports 1, and 299 of 300 gives
                // 99.67% and reports 100 before the check below.
                int perc = (int)Math.Ceiling(((decimal)SearchedFileCount / MatchedFileNamesCount) * 100);

                //Tricky because the searched bytes is an estimate. We never want to report 100% if they aren't equal
                if (perc == 100 && SearchedFileCount != MatchedFileNamesCount)
                {
                    return 99;
                }

                return perc;
            }
        }

        /// <summary>
        /// All the files selected to search
        /// </summary>
        public long TotalFileCount { get; set; }

        /// <summary>
        /// All files that match the extension and minimum and maximums 
        /// </summary>
        public long MatchedFileNamesCount { get; set; }

        /// <summary>
        /// Files searched so far
        /// </summary>
        public long SearchedFileCount { get; set; }

        /// <summary>
        /// Files found by the searcher so far
        /// </summary>
        public long MatchedFilesCount { get; set; }

        /// <summary>
        /// Displays status text to the user
        /// </summary>
        public string OperationStatusText
        {
            get
            {
                if (OperationStatus == OperationStatus.GettingFiles)
                {
                    return "Getting Files";
                }

                if (OperationStatus == OperationStatus.Finished)
                {
                    // ElapsedTime is null until both start and end times are set, so .Value throws
                    // if Finished is reported before the end time is recorded.
                    return "Finished in " + Common.MillisecondsToTimeLapse((long)_searchParms.ElapsedTime.Value.TotalMilliseconds);
                }

                if (OperationStatus == OperationStatus.Canceled)
                {
                    return "Canceled after " + Common.MillisecondsToTimeLapse((long)_searchParms.ElapsedTime.Value.TotalMilliseconds);
                }

                return OperationStatus.ToString();
            }
        }

        /// <summary>
        /// Displays searching or indexing status text to the user
        /// </summary>
        public string SearchStatus
        {
            get
            {
                // Directory searches have no file counts worth showing.
                if (_searchParms.SearchExpressionType == SearchExpressionType.DirectoriesOnly)
                {
                    return string.Empty;
                }

                if (OperationStatus == OperationStatus.Canceled || OperationStatus == OperationStatus.Finished)
                {
                    if (TotalFileCount == 0)
                    {
                        return "No Files Found";
                    }
                }

                //Nothing is inited yet
                if (TotalFileCount == 0)
                {
                    return string.Empty;
                }

                switch (OperationStatus)
                {
                    case OperationStatus.GettingFiles:
                        return "Applicable Files " + MatchedFileNamesCount.ToString("n0") + " of " +
                               TotalFileCount.ToString("n0");
                    case OperationStatus.Searching:
                        return "Searching " + SearchedFileCount.ToString("n0") + " of " + MatchedFileNamesCount.ToString("n0") + " Files";
                    case OperationStatus.Finished:
                        if (_searchParms.IsIndexing)
                        {
                            return "Indexed " + SearchedFileCount.ToString("n0") + " of " + MatchedFileNamesCount.ToString("n0") + " Files";
                        }
                        return "Searched " + SearchedFileCount.ToString("n0") + " of " + MatchedFileNamesCount.ToString("n0") + " Files";
                    case OperationStatus.Canceled:
                        if (_searchParms.IsIndexing)
                        {
                            // A canceled index run shows no count line.
                            return string.Empty;
                        }
                        return "Searched " + SearchedFileCount.ToString("n0") + " of " + MatchedFileNamesCount.ToString("n0") + " Files";
                    case OperationStatus.Indexing:
                        return "Indexed " + SearchedFileCount.ToString("n0") + " of " + MatchedFileNamesCount.ToString("n0") + " Files";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Displays the matched number of files to the user
        /// </summary>
        public string MatchedFileStatus
        {
            get
            {
                //Nothing has happened yet or we are indexing
                if (SearchedFileCount == 0 || OperationStatus == OperationStatus.Indexing || _searchParms.IsIndexing)
                {
                    return string.Empty;
                }

                //Reached the max count based 
                if (MatchedFilesCount == _searchParms.MaxSearchResults)
                {
                    return string.Format("Matched {0} Files (Max Results {1})", MatchedFilesCount.ToString("n0"), _searchParms.MaxSearchResults);
                }

                if (_searchParms.SearchExpressionType == SearchExpressionType.DirectoriesOnly)
                {
                    return "Matched " + MatchedFilesCount.ToString("n0") + " Directories";
                }

                return "Matched " + MatchedFilesCount.ToString("n0") + " Files";
            }
        }
    }
}
