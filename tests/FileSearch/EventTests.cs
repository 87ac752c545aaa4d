/*
 * Check the events a file search raises while it runs, that cancelling from a handler ends with an
 * empty result, and that bad parameters are reported through an event, by throwing and as
 * validation messages. Files are written under the base class's Root, and handlers gather events
 * into concurrent collections so they stay correct if events arrive on other threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.FileSearchLibrary;
using TortaliaSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.FileSearch
{
    /// <summary>Job 4: events while searching, cancelling, and checking parameters.</summary>
    [Collection("FileSearch")]
    public class EventTests : FileSearchTestBase
    {
        [Fact]
        public void SearchRaisesFileFoundProgressAndComplete()
        {
            Write("a.txt", "fox");
            Write("b.txt", "fox");
            Write("c.txt", "dog");
            var parms = Parms("fox");
            var found = new ConcurrentBag<string>();
            var progress = new ConcurrentQueue<ProgressInfo>();
            List<string> completed = null;
            parms.FileFoundEvent += (sender, path) => found.Add(path);
            parms.ProgressEvent += (sender, info) => progress.Enqueue(info);
            parms.CompleteEvent += (sender, files) => completed = files;

            var result = new FileSearchLogic().SearchFiles(parms);

            Assert.Equal(new[] { "a.txt", "b.txt" }, Names(found));
            // The complete event receives the very list that SearchFiles returns.
            Assert.Same(result, completed);
            Assert.Contains(progress, o => o.OperationStatus == OperationStatus.GettingFiles);
            ProgressInfo last = progress.Last();
            // The last progress report sums up the run: 3 files searched, the unmatched c.txt
            // included, and 2 matched.
            Assert.Equal(OperationStatus.Finished, last.OperationStatus);
            Assert.Equal(100, last.Progress);
            Assert.Equal(3, last.SearchedFileCount);
            Assert.Equal("Searched 3 of 3 Files", last.SearchStatus);
            Assert.Equal("Matched 2 Files", last.MatchedFileStatus);
            Assert.StartsWith("Finished in ", last.OperationStatusText);
        }

        [Fact]
        public void CancellingFromAnEventEndsWithAnEmptyResult()
        {
            for (int i = 0; i < 10; i++)
            {
                Write("f" + i + ".txt", "fox");
            }

            var parms = Parms("fox");
            var progress = new ConcurrentQueue<ProgressInfo>();
            List<string> completed = null;
            // The sender is the SearchParms, so setting IsCancelled on it when the first file is
            // found stops the search.
            parms.FileFoundEvent += (sender, path) => ((SearchParms)sender).IsCancelled = true;
            parms.ProgressEvent += (sender, info) => progress.Enqueue(info);
            parms.CompleteEvent += (sender, files) => completed = files;

            // A cancelled search returns no files at all, not those found so far, still raises the
            // complete event with the empty list, and ends progress on Canceled.
            Assert.Empty(new FileSearchLogic().SearchFiles(parms));
            Assert.Empty(completed);
            Assert.Equal(OperationStatus.Canceled, progress.Last().OperationStatus);
        }

        [Fact]
        public void BadParametersRaiseTheExceptionEventAndThrow()
        {
            var parms = new SearchParms(true) { SearchString = "fox" };
            parms.DirectoriesToSearch.Add(Path.Combine(Root, "missing"));
            Exception raised = null;
            parms.ExceptionEvent += (sender, ex) => raised = ex;

            // A missing directory is passed to ExceptionEvent and then thrown, as the same
            // exception object.
            var thrown = Assert.Throws<DirectoryNotFoundException>(() => new FileSearchLogic().SearchFiles(parms));
            Assert.Same(thrown, raised);
            Assert.Throws<ArgumentNullException>(() => new FileSearchLogic().SearchFiles(null));
        }

        [Fact]
        public void GetValidationErrorsListsEachProblem()
        {
            string missing = Path.Combine(Root, "missing");
            var parms = new SearchParms { FilesToInclude = null };
            parms.DirectoriesToSearch.Add(missing);

            // Each problem adds one message, in this order: the null include list, each missing
            // directory, then the missing search string.
            Assert.Equal(new[] { "FilesToInclude is null", "Directory not found: " + missing, "Argument null or empty: SearchString" },
                parms.GetValidationErrors());

            // A files-only search needs no search string, and setting IndexPath lifts that need
            // too.
            var filesOnly = Parms(null, SearchExpressionType.FilesOnly);
            Assert.Empty(filesOnly.GetValidationErrors());
            var indexed = Parms(null);
            indexed.IndexPath = Root;
            Assert.Empty(indexed.GetValidationErrors());
        }
    }
}
