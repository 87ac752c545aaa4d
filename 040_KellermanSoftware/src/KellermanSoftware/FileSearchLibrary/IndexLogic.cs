/*
 * Builds, saves, loads and queries a word index of file contents. CreateIndex resets the counts,
 * empties or creates the index directory, and gathers files through GetFilesLogic. It then indexes
 * the files in parallel and, unless the build was cancelled, writes the word and file maps as
 * protobuf data compressed with LZ4. LoadIndex reads those two files back. SearchIndex passes a
 * loaded Index to a matcher chosen by expression type and reports counts and events through
 * SearchParms, as the live search does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.FileSearchLibrary.FileMatching;
using KellermanSoftware.FileSearchLibrary.IndexMatching;


namespace KellermanSoftware.FileSearchLibrary
{
    public class IndexLogic
    {
        /// <summary>
        /// These file names are shared by SaveIndex, LoadIndex and CreateIndexIfItDoesNotExist, so
        /// all three must agree on them.
        /// </summary>
        private const string WordIndexFileName = "wordIndex.bin";
        private const string FileIndexFileName = "fileIndex.bin";
        /// <summary>
        /// Guards WordIndex across parallel IndexFile calls. Because the lock belongs to this
        /// instance, one Index must not be filled by two IndexLogic instances at the same time.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Default constructor
        /// </summary>
        public IndexLogic()
        {
            LicenseChecker.CheckLicense(string.Empty, string.Empty);
        }

        /// <summary>
        /// Constructor if user needs multiple instances of classes
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public IndexLogic(string userName, string licenseKey)
        {
            LicenseChecker.CheckLicense(userName, licenseKey);
        }

        /// <summary>
        /// Both index files must exist before either one is read. A missing path, directory or file
        /// each raises its own exception type.
        /// </summary>
        public Index LoadIndex(string indexPath)
        {
            if (string.IsNullOrEmpty(indexPath))
            {
                throw new ArgumentNullException(nameof(indexPath));
            }

            if (!Directory.Exists(indexPath))
            {
                throw new DirectoryNotFoundException("Directory does not exist: " + indexPath);
            }

            string wordIndexFilePath = Path.Combine(indexPath, WordIndexFileName);

            if (!File.Exists(wordIndexFilePath))
            {
                throw new FileNotFoundException("Index does not exist: " + wordIndexFilePath);
            }

            string fileIndexFilePath = Path.Combine(indexPath, FileIndexFileName);

            if (!File.Exists(fileIndexFilePath))
            {
                throw new FileNotFoundException("Index does not exist: " + fileIndexFilePath);
            }

            Index index = new Index();

            using (FileStream fileStream = new FileStream(wordIndexFilePath, FileMode.Open))
            {
                // The 1 MB block size matches the one SaveIndex uses when writing.
                using (var lz4Stream = new LZ4.LZ4Stream(fileStream, LZ4.LZ4StreamMode.Decompress, LZ4.LZ4StreamFlags.None, 1024 * 1024))
                {
                    index.WordIndex = ProtoBuf.Serializer.Deserialize<Dictionary<string, List<long>>>(lz4Stream);
                }
            }

            using (FileStream fileStream = new FileStream(fileIndexFilePath, FileMode.Open))
            {
                using (var lz4Stream = new LZ4.LZ4Stream(fileStream, LZ4.LZ4StreamMode.Decompress, LZ4.LZ4StreamFlags.None, 1024 * 1024))
                {
                    index.FileIndex = ProtoBuf.Serializer.Deserialize<Dictionary<long, string>>(lz4Stream);
                }
            }

            return index;
        }

        /// <summary>
        /// Requires IndexPath to exist and to contain at least one file. The index that is
        /// searched, however, is the one passed in, not one read from that path.
        /// </summary>
        public List<string> SearchIndex(SearchParms searchParms, Index index)
        {
            if (searchParms == null)
            {
                throw new ArgumentNullException(nameof(searchParms));
            }

            searchParms.Validate();

            if (string.IsNullOrEmpty(searchParms.IndexPath))
            {
                throw new ArgumentNullException("parms.IndexPath");
            }

            if (!Directory.Exists(searchParms.IndexPath) || Directory.GetFiles(searchParms.IndexPath).Length == 0)
            {
                throw new DirectoryNotFoundException("Perform a CreateIndex.  No index is found at " + searchParms.IndexPath);
            }

            // Both regular-expression types are rejected for index searches before any counts
            // change.
            if (searchParms.SearchExpressionType == SearchExpressionType.MultilineRegularExpression)
            {
                throw new NotSupportedException("MultilineRegularExpression not supported for SearchExpressionType of indexes");
            }

            if (searchParms.SearchExpressionType == SearchExpressionType.RegularExpression)
            {
                throw new NotSupportedException("RegularExpression not supported for SearchExpressionType of indexes");
            }

            searchParms.SearchStartTime = DateTime.Now;
            searchParms.SearchedFileCount = 0;
            searchParms.MatchedFileNamesCount = 0;
            searchParms.MatchedFilesCount = 0;
            // The total is the number of files in the index, not a count from walking the disk.
            searchParms.TotalFileCount = index.FileIndex.Keys.Count;

            searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Searching));
            var matchedIndexes = Factory.GetIndexerMatchLogic(searchParms.SearchExpressionType).MatchFiles(searchParms, index);

            // Every indexed file counts as searched and as a name match. The matched count is the
            // number of entries the matcher returned.
            searchParms.SearchedFileCount = searchParms.TotalFileCount;
            searchParms.MatchedFileNamesCount = searchParms.TotalFileCount;
            searchParms.MatchedFilesCount = matchedIndexes.Count;
            searchParms.SearchEndTime = DateTime.Now;
            searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Finished));
            searchParms.RaiseCompleteEvent(matchedIndexes);


            return matchedIndexes;
        }

        /// <summary>
        /// Unlike the search wrappers, this task is typed and carries the built Index as its
        /// result.
        /// </summary>
        public Task<Index> CreateIndexAsync(SearchParms searchParms)
        {
            return Task.Factory.StartNew(() => CreateIndex(searchParms));
        }

        /// <summary>
        /// Rebuilds when the directory or either index file is missing; otherwise the stored index
        /// is loaded without comparing it to the current files.
        /// </summary>
        public Index CreateIndexIfItDoesNotExist(SearchParms searchParms)
        {
            if (!Directory.Exists(searchParms.IndexPath) ||
                !File.Exists(Path.Combine(searchParms.IndexPath, FileIndexFileName)) ||
                !File.Exists(Path.Combine(searchParms.IndexPath, WordIndexFileName)))
            {
                return CreateIndex(searchParms);
            }

            return LoadIndex(searchParms.IndexPath);
        }

        public Index CreateIndex(SearchParms searchParms)
        {
            try
            {
                if (searchParms == null)
                {
                    throw new ArgumentNullException(nameof(searchParms));
                }

                searchParms.Validate();

                if (string.IsNullOrEmpty(searchParms.IndexPath))
                {
                    throw new ArgumentNullException("parms.IndexPath");
                }

                searchParms.SearchStartTime = DateTime.Now;
                searchParms.IsIndexing = true;
                // Initialize clears the shared counters before the walk begins to count again.
                Index index = Initialize(searchParms);

                // Existing index files are deleted before the new index is built, so a cancelled
                // or failed build leaves the directory without an index.
                ClearIndex(searchParms);
                var files = GetFiles(searchParms);
                IndexFiles(searchParms, index, files);

                // On cancellation nothing is saved, but the partly built in-memory index is still
                // returned and the complete event still fires.
                if (searchParms.IsCancelled)
                {
                    searchParms.SearchEndTime = DateTime.Now;
                    searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Canceled));
                }
                else
                {
                    SaveIndex(searchParms, index);
                    searchParms.SearchEndTime = DateTime.Now;
                    searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Finished));
                }

                // The complete event carries an empty list because building an index produces no
                // matches.
                searchParms.RaiseCompleteEvent(new List<string>());
                return index;
            }
            catch (Exception e)
            {
                searchParms?.RaiseExceptionEvent(e);
                throw;
            }
        }

        private Index Initialize(SearchParms searchParms)
        {
            searchParms.ClearCounts();

            return new Index();
        }

        /// <summary>
        /// FileMode.Create overwrites existing files. Each inner using closes the LZ4 stream before
        /// its file stream.
        /// </summary>
        private void SaveIndex(SearchParms searchParms, Index index)
        {
            using (FileStream fileStream = new FileStream(Path.Combine(searchParms.IndexPath, WordIndexFileName), FileMode.Create))
            {
                using (var lz4Stream = new LZ4.LZ4Stream(fileStream, LZ4.LZ4StreamMode.Compress, LZ4.LZ4StreamFlags.None, 1024 * 1024))
                {
                    ProtoBuf.Serializer.Serialize(lz4Stream, index.WordIndex);
                }
            }

            using (FileStream fileStream = new FileStream(Path.Combine(searchParms.IndexPath, FileIndexFileName), FileMode.Create))
            {
                using (var lz4Stream = new LZ4.LZ4Stream(fileStream, LZ4.LZ4StreamMode.Compress, LZ4.LZ4StreamFlags.None, 1024 * 1024))
                {
                    ProtoBuf.Serializer.Serialize(lz4Stream, index.FileIndex);
                }
            }
        }

        private void IndexFiles(SearchParms searchParms, Index index, IEnumerable<FileInfo> files)
        {
            // Files are indexed in any order. An exception from reading a file surfaces as an
            // AggregateException in CreateIndex's handler.
            Parallel.ForEach(files, (FileInfo currentFile) =>
            {
                IndexFile(currentFile, index);
                searchParms.IncrementSearchedFileCount();
                searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.Indexing));
            });
        }

        private static IEnumerable<FileInfo> GetFiles(SearchParms searchParms)
        {
            searchParms.RaiseProgressEvent(new ProgressInfo(searchParms, OperationStatus.GettingFiles));
            IFileMatchLogic fileMatchLogic = Factory.GetFileMatchLogic(searchParms.FileIncludeSearchType);
            GetFilesLogic getFilesLogic = new GetFilesLogic(searchParms, fileMatchLogic);
            return getFilesLogic.GetFiles();
        }


        /// <summary>
        /// Ensures the index path exists, and is empty
        /// </summary>
        /// <param name="searchParms"></param>
        private static void ClearIndex(SearchParms searchParms)
        {
            // Deletes only the top-level files of the index directory and leaves any
            // subdirectories in place.
            if (Directory.Exists(searchParms.IndexPath))
            {
                Array.ForEach(Directory.GetFiles(searchParms.IndexPath), File.Delete);
            }
            else
            {
                Directory.CreateDirectory(searchParms.IndexPath);
            }
        }

        /// <summary>
        /// Indexes a single file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="index"></param>
        private void IndexFile(FileInfo file, Index index)
        {
            // Interlocked gives each file a unique number across threads; for example, three files
            // get 1, 2 and 3 in whatever order the threads reach this line.
            var fileNumber = Interlocked.Increment(ref index.FileNumber);

            // FileIndex is locked on itself, while WordIndex uses _locker. Registering a file
            // therefore doesn't wait for another thread's word inserts.
            lock (index.FileIndex)
            {
                index.FileIndex.Add(fileNumber, file.FullName);
            }

            //Need to read all bytes (no CR/LF issues) but very slow on Network
            var words = File.ReadAllText(file.FullName)
                .ToLower() //Case insensitive index
                .Split(Common.Delimiters, StringSplitOptions.RemoveEmptyEntries)
                .Distinct();


            // The text is read and split before the lock is taken, but Distinct runs lazily inside
            // this loop. Each file number therefore appears at most once per word: the text "a b
            // a" adds the file once under "a" and once under "b".
            lock(_locker)
            {
                foreach (var word in words)
                {
                    if (!index.WordIndex.ContainsKey(word))
                    {
                        index.WordIndex.Add(word, new List<long>());
                    }

                    // The number lists grow in the order threads finish, so they are not sorted.
                    index.WordIndex[word].Add(fileNumber);
                }
            }
            
        }

        public void DeleteIndex(SearchParms searchParms)
        {
            // Deletes the whole index directory recursively, including anything else stored in it.
            Directory.Delete(searchParms.IndexPath, true);
        }

    }
}
