/*
 * Builds one small tree of files and checks a search for "fox" three ways: through the
 * result-reporting call, through the two background calls, and with a parameter set that has no
 * defaults. The reporting call returns the hits plus every skipped file and folder with its
 * reason. The background calls finish with the same list that the complete event receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.FileSearchLibrary;
using TortaliaSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.FileSearch
{
    /// <summary>Job 1: search files by name and content, with and without the exclusion report, at once and in the background.</summary>
    [Collection("FileSearch")]
    public class FileSearchTests : FileSearchTestBase
    {
        /// <summary>
        /// Six files, and fox appears in every one but Program.cs, so any file missing from a
        /// result was dropped by a filter, not by its text.
        /// </summary>
        public FileSearchTests()
        {
            Write("readme.txt", "The quick brown fox jumps over the lazy dog");
            Write("src/Program.cs", "class Program\n{\n    int value = 42;\n}\n");
            Write("src/notes.md", "fox\nsecond line");
            Write("src/site.min.js", "var fox;");
            Write("bin/out.txt", "the fox in bin");
            Write("data/image.bin", "fox binary");
        }

        [Fact]
        public void SearchFilesWithResultListsFoundAndExcludedWithReasons()
        {
            var result = new FileSearchLogic().SearchFilesWithResult(Parms("fox"));

            Assert.Equal(new[] { "notes.md", "readme.txt" }, Names(result.FilesFound));
            // Excluded folders are keyed by full path and carry the pattern that dropped them,
            // which is why out.txt never shows up.
            Assert.Equal("bin", result.ExcludedDirectories[Path.Combine(Root, "bin")]);
            // A failed extension check gives a fixed reason, while a pattern exclusion gives the
            // pattern itself.
            Assert.Equal("Not in the list of ValidExtensions", result.ExcludedFiles["image.bin"]);
            Assert.Equal("*.min.js", result.ExcludedFiles["site.min.js"]);
        }

        [Fact]
        public void AsyncSearchesHandTheirResultsToTheCompleteEvent()
        {
            // Upper case still finds both files, as plain search ignores case by default.
            var parms = Parms("FOX");
            List<string> completed = null;
            parms.CompleteEvent += (sender, files) => completed = files;

            Task task = new FileSearchLogic().SearchFilesAsync(parms);
            task.Wait();
            Assert.Equal(new[] { "notes.md", "readme.txt" }, Names(completed));
            // The task's result is the very list handed to the event, not a copy.
            Assert.Same(completed, ((Task<List<string>>)task).Result);

            var withResults = new FileSearchLogic().SearchFileWithResultsAsync(Parms("lazy"));
            withResults.Wait();
            Assert.Equal(new[] { "readme.txt" }, Names(((Task<SearchResult>)withResults).Result.FilesFound));
        }

        [Fact]
        public void ParmsWithoutDefaultsSearchEveryFileType()
        {
            var parms = new SearchParms { SearchString = "fox" };
            parms.DirectoriesToSearch.Add(Root);

            // With no defaults nothing is filtered, so the bin folder, the .min.js file and the
            // .bin file all come back.
            Assert.Equal(new[] { "image.bin", "notes.md", "out.txt", "readme.txt", "site.min.js" }, Search(parms));
        }
    }
}
