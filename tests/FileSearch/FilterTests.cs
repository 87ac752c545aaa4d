/*
 * Checks each setting that narrows a search: file and folder include and exclude patterns in every
 * pattern type, the default excludes, subfolders, size, write dates, extension lists, the result
 * cap and comment skipping. Each test writes its own files under the test root, builds parameters
 * and compares the sorted names found. Where it uses the result-reporting call, it also checks the
 * recorded exclusion reasons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.FileSearchLibrary;
using TortaliaSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.FileSearch
{
    /// <summary>Job 3: which files and folders a search takes in.</summary>
    [Collection("FileSearch")]
    public class FilterTests : FileSearchTestBase
    {
        /// <summary>
        /// The same three names are filtered by one include pattern per type; reportage.txt
        /// separates the wildcard, which keeps it, from whole word, which does not.
        /// </summary>
        [Theory]
        [InlineData(FileSearchType.Wildcard, "report*", "report_final.txt|reportage.txt")]
        [InlineData(FileSearchType.RegularExpression, "^sum", "summary.txt")]
        [InlineData(FileSearchType.PlainText, "FINAL", "report_final.txt")]
        [InlineData(FileSearchType.WholeWord, "report", "report_final.txt")]
        [InlineData(FileSearchType.Boolean, "report and final", "report_final.txt")]
        [InlineData(FileSearchType.Fuzzy, "summery", "summary.txt")]
        public void FilesToIncludeMatchNamesByTheirType(FileSearchType type, string pattern, string expected)
        {
            Write("report_final.txt", "x");
            Write("reportage.txt", "x");
            Write("summary.txt", "x");

            // A null search string in files-only mode makes the name filter the only test.
            var parms = Parms(null, SearchExpressionType.FilesOnly);
            // One edit lets "summery" reach "summary" in the fuzzy row.
            parms.FuzzyEditMax = 1;
            parms.FileIncludeSearchType = type;
            parms.FilesToInclude.Add(pattern);

            // The expected names are in sorted order, split on the bar.
            Assert.Equal(expected.Split('|'), Search(parms));
        }

        /// <summary>
        /// Each row drops trace.log; "*.LOG" shows that wildcards ignore case, and "trac" is one
        /// edit short of the word "trace".
        /// </summary>
        [Theory]
        [InlineData(FileSearchType.Wildcard, "*.LOG")]
        [InlineData(FileSearchType.RegularExpression, @"\.log$")]
        [InlineData(FileSearchType.PlainText, ".log")]
        [InlineData(FileSearchType.WholeWord, "log")]
        [InlineData(FileSearchType.Boolean, "trace and log")]
        [InlineData(FileSearchType.Fuzzy, "trac")]
        public void FilesToExcludeDropNamesByTheirType(FileSearchType type, string pattern)
        {
            Write("keep.txt", "fox");
            Write("trace.log", "fox");

            var parms = Parms("fox");
            parms.FuzzyEditMax = 1;
            parms.FileExcludeSearchType = type;
            parms.FilesToExclude = new List<string> { pattern };

            var result = new FileSearchLogic().SearchFilesWithResult(parms);
            Assert.Equal(new[] { "keep.txt" }, Names(result.FilesFound));
            // The reason recorded for the dropped file is the exact pattern that matched.
            Assert.Equal(pattern, result.ExcludedFiles["trace.log"]);
        }

        /// <summary>
        /// "folder" as a whole word and "foldr" within one edit both hit skip_folder, so folder
        /// names split into words at the underscore.
        /// </summary>
        [Theory]
        [InlineData(FileSearchType.Wildcard, "skip*")]
        [InlineData(FileSearchType.RegularExpression, "^skip")]
        [InlineData(FileSearchType.PlainText, "SKIP")]
        [InlineData(FileSearchType.WholeWord, "folder")]
        [InlineData(FileSearchType.Boolean, "skip and folder")]
        [InlineData(FileSearchType.Fuzzy, "foldr")]
        public void DirectoriesToExcludeDropFoldersByTheirType(FileSearchType type, string pattern)
        {
            Write("keep/a.txt", "fox");
            Write("skip_folder/b.txt", "fox");
            Write("skip_folder/inner/c.txt", "fox");

            var parms = Parms("fox");
            parms.FuzzyEditMax = 1;
            parms.DirectoryExcludeSearchType = type;
            parms.DirectoriesToExclude = new List<string> { pattern };

            var result = new FileSearchLogic().SearchFilesWithResult(parms);
            // c.txt in skip_folder/inner is gone too, so dropping a folder drops everything below
            // it.
            Assert.Equal(new[] { "a.txt" }, Names(result.FilesFound));
            Assert.Equal(pattern, result.ExcludedDirectories[Path.Combine(Root, "skip_folder")]);
        }

        [Fact]
        public void SearchedFolderOverridesTheDefaultExcludes()
        {
            Write("build/a.txt", "fox");
            var parms = new SearchParms(true) { SearchString = "fox" };
            parms.DirectoriesToSearch.Add(Path.Combine(Root, "build"));

            // Naming the folder to search overrides the default exclude that covers build.
            Assert.Equal(new[] { "a.txt" }, Search(parms));
            // From the root with defaults, build is skipped, and no other file holds fox.
            Assert.Empty(Search(Parms("fox")));
        }

        [Fact]
        public void SubfoldersAreSearchedOnlyWhenAsked()
        {
            Write("top.txt", "fox");
            Write("sub/deep.txt", "fox");

            var parms = Parms("fox");
            // sub/deep.txt matches too, so only the flag keeps it out.
            parms.IncludeSubfolders = false;
            Assert.Equal(new[] { "top.txt" }, Search(parms));
        }

        [Fact]
        public void SizeLimitsInWholeKilobytes()
        {
            Write("small.txt", "fox");
            // 3 bytes is 0 whole KB and 3003 bytes is 2, so a limit of 1 splits the two files
            // either way.
            Write("big.txt", "fox" + new string('x', 3000));

            var parms = Parms("fox");
            parms.MinKB = 1;
            var result = new FileSearchLogic().SearchFilesWithResult(parms);
            Assert.Equal(new[] { "big.txt" }, Names(result.FilesFound));
            Assert.Equal("Less Than Min KB of 1", result.ExcludedFiles["small.txt"]);

            parms = Parms("fox");
            parms.MaxKB = 1;
            result = new FileSearchLogic().SearchFilesWithResult(parms);
            Assert.Equal(new[] { "small.txt" }, Names(result.FilesFound));
            Assert.Equal("More Than Max KB of 1", result.ExcludedFiles["big.txt"]);
        }

        [Fact]
        public void LastWriteDatesBoundTheSearch()
        {
            File.SetLastWriteTime(Write("old.txt", "fox"), new DateTime(2001, 1, 1));
            File.SetLastWriteTime(Write("new.txt", "fox"), new DateTime(2020, 1, 1));

            var parms = Parms("fox");
            parms.MinLastWriteDate = new DateTime(2010, 1, 1);
            var result = new FileSearchLogic().SearchFilesWithResult(parms);
            Assert.Equal(new[] { "new.txt" }, Names(result.FilesFound));
            // Only the start of this reason is fixed.
            Assert.StartsWith("Less than Min Last Write Date", result.ExcludedFiles["old.txt"]);

            parms = Parms("fox");
            parms.MaxLastWriteDate = new DateTime(2010, 1, 1);
            // The max date keeps only the older file.
            Assert.Equal(new[] { "old.txt" }, Search(parms));
        }

        [Fact]
        public void ValidExtensionsApplyOnlyToTheCatchAllPattern()
        {
            Write("a.log", "fox");
            Write("b.txt", "fox");
            Write("c.dat", "fox");

            var parms = Parms("fox");
            // Replacing the extension list narrows the catch-all search to a.log.
            parms.ValidExtensions = new HashSet<string> { ".log" };
            Assert.Equal(new[] { "a.log" }, Search(parms));

            parms = Parms("fox");
            // An explicit include pattern decides alone, so only c.dat comes back and the
            // extension list plays no part.
            parms.FilesToInclude.Add("*.dat");
            Assert.Equal(new[] { "c.dat" }, Search(parms));

            parms = Parms("fox");
            // ClearDefaults lifts the extension list, so all three files match.
            parms.ClearDefaults();
            Assert.Equal(new[] { "a.log", "b.txt", "c.dat" }, Search(parms));
        }

        [Fact]
        public void MaxSearchResultsStopsTheSearch()
        {
            for (int i = 0; i < 20; i++)
            {
                // Twenty matching files, far more than the cap of 3.
                Write("f" + i + ".txt", "fox");
            }

            var parms = Parms("fox");
            parms.MaxSearchResults = 3;
            // Parallel workers may pass the limit check together, so a few more than the limit can come back.
            Assert.InRange(Search(parms).Count, 3, 19);
        }

        [Fact]
        public void IgnoreCommentedLinesSkipsHitsInCommentsByExtension()
        {
            Write("code.cs", "int fox = 1;");
            Write("comment.cs", "// fox\nint y; /* fox */");
            Write("query.sql", "-- fox\nselect 1");
            Write("page.html", "<!-- fox -->");
            Write("style.css", "/* fox */ a {}");
            Write("plain.txt", "fox");

            var parms = Parms("fox");
            parms.IgnoreCommentedLines = true;
            Assert.Equal(new[] { "code.cs", "plain.txt" }, Search(parms));

            parms = Parms("fox", SearchExpressionType.WholeWord);
            parms.IgnoreCommentedLines = true;
            Assert.Equal(new[] { "code.cs", "plain.txt" }, Search(parms));

            parms = Parms("fox and int", SearchExpressionType.BooleanExpression);
            parms.IgnoreCommentedLines = true;
            // comment.cs holds int outside its comments, but its fox only inside them, so the and
            // fails there.
            Assert.Equal(new[] { "code.cs" }, Search(parms));

            // Without the flag all six files match.
            Assert.Equal(6, Search(Parms("fox")).Count);
        }
    }
}
