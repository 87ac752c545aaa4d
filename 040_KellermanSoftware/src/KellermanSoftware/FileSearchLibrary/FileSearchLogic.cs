/*
 * Runs a file search and reports its progress. SearchFiles validates the parameters and sends
 * directory-only searches to DirectorySearchLogic. Otherwise it collects candidate files through
 * GetFilesLogic and tests each one in parallel with a text matcher chosen by the search expression
 * type. The SearchParms instance holds the counters, the timing and the cancellation flag that
 * every worker reads and updates, and all progress, file-found, completion and exception events
 * are raised through it. The async methods only wrap the synchronous ones in a task, and
 * SearchFilesWithResult copies the exclusion maps once the search has filled them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace KellermanSoftware.FileSearchLibrary
{
    /// <summary>
    /// File search engine
    /// </summary>
    public class FileSearchLogic
    {
        private readonly object _locker = new object();

        /// <summary>
        /// Default constructor
        /// </summary>
        public FileSearchLogic()
        {
            // The license check throws when it fails, so construction itself fails; the overload
            // below passes the caller's user name and key instead of empty strings.
            LicenseChecker.CheckLicense(string.Empty, string.Empty);
        }

        /// <summary>
        /// Constructor if user needs multiple instances of classes
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public FileSearchLogic(string userName, string licenseKey)
        {
            LicenseChecker.CheckLicense(userName, licenseKey);
        }

        /// <summary>
        /// Search asynchronously
        /// </summary>
        /// <param name="searchParms"></param>
        /// <returns></returns>
        public Task SearchFilesAsync(SearchParms searchParms)
        {
            // StartNew wraps the synchronous call. Callers holding only the non-generic Task get
            // the file list from the complete event raised inside SearchFiles.
            return Task.Factory.StartNew(() => SearchFiles(searchParms));
        }

        /// <summary>
        /// Returns the full paths of the matched files, or an empty list when the search was
        /// cancelled. Any exception, including the null-argument one, is reported through the
        /// exception event and then rethrown.
        /// </summary>
        public List<string> SearchFiles(SearchParms searchParms)
        {
            try
            {
                if (searchParms == null)
                {
                    throw new ArgumentNullException(nameof(searchParms));
                }
                
                // Validation and overrides run before the start time is stamped and before any
                // directory is touched.
                searchParms.Validate();
                searchParms.PerformOverrides();

                searchParms.SearchStartTime = DateTime.Now;

                //Directory search?
                if (searchParms.SearchExpressionType == SearchExpressionType.DirectoriesOnly)
                {
                    // Directory-only searches return from here, so this method sets no end time
                    // and raises no finished, cancelled or complete event for them.
                    DirectorySearchLogic directorySearchLogic = new DirectorySearchLogic();
                    return directorySearchLogic.SearchDirectories(searchParms);                    
                }

                // Nulls are dropped before projecting to FullName. If the search was cancelled,
                // SearchDirectoryForFiles has already returned an empty list.
                List<string> filesFound = SearchDirectoryForFiles(searchParms).Where(o => o != null).Select(o => o.FullName).ToList();

                searchParms.SearchEndTime = DateTime.Now;
                
                // The final status is Canceled whenever the shared flag was set during the search,
                // otherwise Finished. The complete event is raised in both cases.
                if (searchParms.IsCancelled)
                {
                    searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Canceled));
                }
                else
                {
                    searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Finished));
                }
                
                searchParms.RaiseCompleteEvent(filesFound);
                return filesFound;
            }
            catch (Exception e)
            {
                // The null-conditional is needed because the ArgumentNullException thrown for a
                // null searchParms is caught by this same handler.
                searchParms?.RaiseExceptionEvent(e);
                throw;
            }
        }


        /// <summary>
        /// Makes calls to get metadata for each file that is returned
        /// </summary>
        /// <param name="searchParms"></param>
        /// <returns></returns>
        public SearchResult SearchFilesWithResult(SearchParms searchParms)
        {
            // Object initializers assign in order, so SearchFiles runs first and the exclusion
            // maps are copied only after the file walk has filled them. ToDictionary makes new
            // instances, so later changes to searchParms don't reach the result.
            return new SearchResult
            {
                FilesFound = SearchFiles(searchParms),
                ExcludedDirectories = searchParms.ExcludedDirectories.ToDictionary(entry => entry.Key, entry => entry.Value),
                ExcludedFiles = searchParms.ExcludedFiles.ToDictionary(entry => entry.Key, entry => entry.Value)
            };
        }

        public Task SearchFileWithResultsAsync(SearchParms searchParms)
        {
            // As with SearchFilesAsync, the SearchResult is available only as the task's result.
            return Task.Factory.StartNew(() => SearchFilesWithResult(searchParms));
        }


        /// <summary>
        /// Searches a directory for files
        /// </summary>
        /// <param name="searchParms"></param>
        /// <returns></returns>
        private List<FileInfo> SearchDirectoryForFiles(SearchParms searchParms)
        {
            // A concurrent bag is used because matches are added from many Parallel.ForEach
            // threads at once; it keeps no order.
            ConcurrentBag<FileInfo> result = new ConcurrentBag<FileInfo>();

            var fileMatchLogic = Factory.GetFileMatchLogic(searchParms.FileIncludeSearchType);
            var textLogic = Factory.GetTextMatcher(searchParms.SearchExpressionType);

            // Files are fully gathered before any content is tested, so the GettingFiles phase
            // always finishes before the Searching phase begins.
            searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.GettingFiles));

            GetFilesLogic getFilesLogic = new GetFilesLogic(searchParms, fileMatchLogic);
            var files = getFilesLogic.GetFiles();

            searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Searching));

            // state.Stop only prevents new iterations from starting; iterations already running
            // finish their current file.
            Parallel.ForEach(files, (currentFile, state) =>
            {
                try
                {
                    if (searchParms.IsCancelled)
                    {
                        if (!state.IsStopped)
                        {
                            state.Stop();
                        }
                        
                        return;
                    }

                    if (textLogic.MatchesText(searchParms, currentFile))
                    {
                        // A match is kept only while the matched count is below MaxSearchResults.
                        // For example, with a maximum of 10, the tenth match is added and counted,
                        // and the check below then stops the loop. A match found after that is
                        // neither added nor counted.
                        if (searchParms.MatchedFilesCount < searchParms.MaxSearchResults)
                        {
                            result.Add(currentFile);
                            searchParms.IncrementSearchedFileCount();
                            searchParms.IncrementMatchedFilesCount();
                            searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Searching));
                            searchParms.RaiseFileFoundEvent(currentFile.FullName);
                        }

                        //Found max results so stop
                        if (searchParms.MatchedFilesCount >= searchParms.MaxSearchResults && !state.IsStopped)
                        {
                            state.Stop();
                        }
                    }
                    else
                    {
                        // Non-matching files are counted as searched too, so the searched count
                        // tracks every file tested.
                        searchParms.IncrementSearchedFileCount();
                        searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Searching));
                    }
                }
                catch (Exception err)
                {
                    // Setting the flag makes the other workers, and later SearchFiles, treat the
                    // search as cancelled. The rethrow makes Parallel.ForEach throw an
                    // AggregateException, which SearchFiles reports and rethrows.
                    searchParms.RaiseExceptionEvent(err);
                    searchParms.IsCancelled = true;

                    if (! state.IsStopped)
                    {
                        state.Stop();
                    }
 
                    throw;
                }
               

            });

            // Cancellation discards every match collected so far, including files already
            // announced through file-found events.
            if (searchParms.IsCancelled)
            {
                return new List<FileInfo>();
            }

            return result.ToList();
        }
    }
}
