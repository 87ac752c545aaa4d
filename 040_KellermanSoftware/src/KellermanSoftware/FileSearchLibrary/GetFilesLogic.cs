/*
 * Builds the list of candidate files for a search or an index build. A start directory is skipped
 * when any segment of its path matches an exclusion pattern. Otherwise its tree is walked
 * recursively, in parallel for the top levels and sequentially deeper down. Each file that passes
 * the include logic and the exclusion logic and is not a reparse point is added to a shared
 * concurrent bag. Counters, progress events, the cancellation flag and the ExcludedDirectories map
 * all live on the shared SearchParms. Access and I/O errors on a directory are swallowed, so an
 * unreadable folder only drops that branch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using KellermanSoftware.FileSearchLibrary.FileMatching;

namespace KellermanSoftware.FileSearchLibrary
{
    internal class GetFilesLogic
    {
        private readonly SearchParms _searchParms;
        private readonly IFileMatchLogic _fileMatchLogic;
        /// <summary>
        /// Created once per instance and shared by every walker thread.
        /// </summary>
        private readonly FileExclusionLogic _fileExclusionLogic = new FileExclusionLogic();
        /// <summary>
        /// Filled concurrently by all the walker threads and never cleared, so a second GetFiles
        /// call on the same instance would return files from both walks.
        /// </summary>
        private readonly ConcurrentBag<FileInfo> _files = new ConcurrentBag<FileInfo>();

        public GetFilesLogic(SearchParms searchParms, IFileMatchLogic fileMatchLogic)
        {
            _searchParms = searchParms;
            _fileMatchLogic = fileMatchLogic;
        }

        /// <summary>
        /// Gets all files in the input directories
        /// </summary>
        public List<FileInfo> GetFiles()
        {
            // With exactly one start directory the walk runs on the calling thread. Any other
            // count, including zero, goes through Parallel.ForEach.
            bool singleThreaded = _searchParms.DirectoriesToSearch.Count == 1;

            //Directory list can have multiple directories so parallel helps when 
            //we have more than 1 item
            if (singleThreaded)
            {
                ProcessDirectory(_searchParms.DirectoriesToSearch.First());
            }
            else
            {
                Parallel.ForEach(_searchParms.DirectoriesToSearch, (directoryToSearch, state) =>
                {
                    if (_searchParms.IsCancelled)
                    {
                        if (!state.IsStopped)
                        {
                            state.Stop();
                            return;
                        }
                    }
                    else
                    {
                        // Each start directory is walked independently; their results meet only in
                        // the shared bag.
                        ProcessDirectory(directoryToSearch);
                    }
                });
            }

            //Don't sort this as it locks
            return _files.ToList();
        }

        private void ProcessDirectory(string directoryToSearch)
        {
            // Unlike the per-folder check in ParallelGetFiles, this tests every segment of the
            // given path, so an excluded ancestor anywhere in it skips the whole tree.
            if (AnyPartOfPathExcluded(directoryToSearch))
            {
                return;
            }

            //One single search pattern we can parallelize
            if (_searchParms.FileIncludeSearchType == FileSearchType.Wildcard && _searchParms.FilesToInclude.Count == 1)
            {
                // When there is a single wildcard pattern, it is handed to EnumerateFiles so the
                // file system filters the names. Every other case enumerates "*.*" and leaves all
                // name matching to the include logic, which runs in both cases.
                foreach (var pattern in _searchParms.FilesToInclude)
                {
                    if (_searchParms.IsCancelled)
                    {
                        return;
                    }

                    ParallelGetFiles(directoryToSearch, pattern);
                }
            }
            else
            {
                ParallelGetFiles(directoryToSearch, "*.*");
            }
        }

        /// <summary>
        /// Handles one directory, where depth counts levels below the start directory, starting at
        /// 0. The directory is skipped if its own name is excluded, the search is cancelled or it
        /// doesn't exist. Otherwise its matching files are added and, when subfolders are included,
        /// its children are walked.
        /// </summary>
        private void ParallelGetFiles(string path, string pattern, int depth = 0)
        {
            // Only the last path segment is tested here; each level of the recursion checks itself
            // as it is entered.
            if (CurrentDirectoryExcluded(path))
            {
                return;
            }

            if (_searchParms.IsCancelled)
            {
                return;
            }

            DirectoryInfo currentDirectory = new DirectoryInfo(path);

            //If it doesn't exist just skip it
            if (!currentDirectory.Exists)
            {
                return;
            }

            AddFilesInCurrentDirectory(pattern, currentDirectory);
            // Progress is raised once per directory, in addition to once per added file.
            _searchParms.RaiseProgressEvent(new ProgressInfo(_searchParms, OperationStatus.GettingFiles));

            //Look at all sub folders
            if (_searchParms.IncludeSubfolders)
            {
                ProcessInnerDirectories(pattern, depth, currentDirectory);
            }
        }

        private void ProcessInnerDirectories(string pattern, int depth, DirectoryInfo currentDirectory)
        {
            if (_searchParms.IsCancelled)
            {
                return;
            }

            // Errors from listing or walking the subdirectories are caught by the empty handlers
            // below, so the affected branch is silently skipped.
            try
            {
                // Directories at depth 0, 1 and 2 spread their children over Parallel.ForEach, and
                // from depth 3 on the children are walked in a plain loop. For example, the start
                // folder, its children and its grandchildren each start parallel loops, but
                // great-grandchildren do not.
                var innerDirectories = currentDirectory.GetDirectories();

                //To many levels, it is faster to not parallelize 
                //the next level
                if (depth >= 3)
                {
                    //Start non parallel foreach
                    foreach (var item in innerDirectories)
                    {
                        if (_searchParms.IsCancelled)
                        {
                            break;
                        }

                        // The loop is entered only when depth is 3 or more, and cancellation
                        // breaks it between children.
                        ParallelGetFiles(item.FullName, pattern, depth + 1);
                    }
                }
                else //Start parallel foreach
                {
                    Parallel.ForEach(innerDirectories, (innerDirectory, state) =>
                    {
                        if (_searchParms.IsCancelled)
                        {
                            if (!state.IsStopped)
                            {
                                state.Stop();
                                return;
                            }
                        }
                        else
                        {
                            // The child is walked one level deeper, which decides whether it fans
                            // out in parallel in turn.
                            ParallelGetFiles(innerDirectory.FullName, pattern, depth + 1);
                        }
                    });
                }
            }
            catch (PathTooLongException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (SecurityException)
            {
            }
        }

        /// <summary>
        /// Adds the files of one directory without recursing. Any listed error ends this
        /// directory's enumeration, but files already added before the error stay in the bag.
        /// </summary>
        private void AddFilesInCurrentDirectory(string pattern, DirectoryInfo currentDirectory)
        {
            try
            {
                // EnumerateFiles is lazy, so errors can surface partway through the loop rather
                // than only at the start.
                foreach (var currentFile in currentDirectory.EnumerateFiles(pattern, SearchOption.TopDirectoryOnly))
                {
                    // The total count includes every file the pattern returns, before the include,
                    // exclusion and reparse-point filters apply.
                    _searchParms.IncrementTotalFileCount();

                    // A file is kept only if it passes all three tests: included, not excluded,
                    // and not a reparse point such as a symbolic link.
                    if (_fileMatchLogic.IsIncluded(_searchParms, currentFile) &&
                        !_fileExclusionLogic.IsExcluded(_searchParms, currentFile) &&
                        !currentFile.Attributes.HasFlag(FileAttributes.ReparsePoint))
                    {
                        _searchParms.IncrementMatchedFileNamesCount();
                        _searchParms.RaiseProgressEvent(new ProgressInfo(_searchParms, OperationStatus.GettingFiles));
                        _files.Add(currentFile);
                    }
                }
            }
            catch (PathTooLongException)
            {
                //Ignore this error
            }
            catch (DirectoryNotFoundException)
            {
                //Ignore this error
            }
            catch (FileNotFoundException)
            {
                //Ignore this error
            }
            catch (IOException)
            {
                //Ignore this error
            }
            catch (UnauthorizedAccessException)
            {
                //Ignore this error
            }
            catch (SecurityException)
            {
                //Ignore this error
            }
        }

        /// <summary>
        /// Tests only the final path segment. For example, with a backslash separator,
        /// "C:\src\bin\" trims to "C:\src\bin" and "bin" is tested against each pattern. "C:\"
        /// trims to "C:", has no separator left, and is never excluded. Unlike
        /// AnyPartOfPathExcluded, the segment is not lowercased here.
        /// </summary>
        private bool CurrentDirectoryExcluded(string path)
        {
            if (_searchParms.DirectoriesToExclude.Count == 0)
            {
                return false;
            }

            //Remove the trailing backslash
            string trimmedPath = path.TrimEnd(Path.DirectorySeparatorChar);

            //It is the drive letter
            if (trimmedPath.IndexOf(Path.DirectorySeparatorChar) < 0)
            {
                return false;
            }

            string currentDirectory = trimmedPath.Substring(trimmedPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            
            foreach (var directoryPattern in _searchParms.DirectoriesToExclude)
            {
                if (ExcludeDirectoryMatch(currentDirectory, directoryPattern))
                {
                    // TryAdd keeps the first pattern recorded for a path, and the method returns
                    // on the first pattern that matches.
                    _searchParms.ExcludedDirectories.TryAdd(path, directoryPattern);
                    return true;
                }
            }

            return false;
        }


        private bool AnyPartOfPathExcluded(string path)
        {
            if (_searchParms.DirectoriesToExclude.Count == 0)
            {
                return false;
            }

            // Path.GetDirectoryName yields null or empty for a root such as "C:\", so a root is
            // never excluded.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(path)))
            {
                //Root directory so no need to exclude
                return false;
            }

            // For example, "C:\Work\Bin\x" becomes "c:", "work", "bin" and "x". The drive segment
            // is tested too, and every segment reaches the matcher in lowercase.
            var parts = path.ToLower().Split(new [] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Patterns form the outer loop, so the pattern recorded is the first one in list order
            // that hits any segment.
            foreach (var directoryPattern in _searchParms.DirectoriesToExclude)
            {
                foreach (var part in parts)
                {
                    if (ExcludeDirectoryMatch(part, directoryPattern))
                    {
                        _searchParms.ExcludedDirectories.TryAdd(path, directoryPattern);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Dispatches on DirectoryExcludeSearchType to the matching comparison. A type not listed
        /// in the switch returns false, so that directory is kept.
        /// </summary>
        private bool ExcludeDirectoryMatch(string directory, string directoryPattern)
        {
            switch (_searchParms.DirectoryExcludeSearchType)
            {
                case FileSearchType.Wildcard:
                    if (Common.EqualsWildcard(directory, directoryPattern, true))
                    {
                        return true;
                    }
                    break;
                case FileSearchType.RegularExpression:
                    if (Factory.GetRegex(directoryPattern, false).IsMatch(directory))
                    {
                        return true;
                    }
                    break;
                case FileSearchType.Boolean:
                    if (BooleanLogic.MatchesBoolean(directory, directoryPattern))
                    {
                        return true;
                    }
                    break;
                case FileSearchType.PlainText:
                    // Plain text is a case-insensitive substring test: the pattern "obj" also
                    // excludes a folder named "objects".
                    if (directory.IndexOf(directoryPattern, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                    break;
                case FileSearchType.Fuzzy:
                    if (FuzzyLogic.MatchesFuzzy(_searchParms, directory, directoryPattern))
                    {
                        return true;
                    }
                    break;
                case FileSearchType.WholeWord:
                    if (WholeWordLogic.MatchesWholeWord(directory, directoryPattern))
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }
    }
}
