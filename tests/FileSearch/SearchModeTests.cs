/*
 * Checks how each expression type decides whether a file's text matches, and how case sensitivity
 * changes that. Each test writes a few files whose contents sit just inside or just outside the
 * mode, then compares the sorted names found. The directories-only test calls the search class
 * directly to see full paths, and uses the found event to cancel.
 */
using System.IO;
using System.Linq;
using TortaliaSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.FileSearch
{
    /// <summary>Job 2: each search expression type, and case sensitivity.</summary>
    [Collection("FileSearch")]
    public class SearchModeTests : FileSearchTestBase
    {
        [Fact]
        public void PlainTextIgnoresCaseUnlessCaseSensitive()
        {
            Write("upper.txt", "Hello World");
            Write("lower.txt", "hello world");

            Assert.Equal(new[] { "lower.txt", "upper.txt" }, Search(Parms("Hello")));
            var parms = Parms("Hello");
            parms.CaseSensitive = true;
            // With CaseSensitive set, only the capitalised form matches.
            Assert.Equal(new[] { "upper.txt" }, Search(parms));
        }

        [Fact]
        public void WholeWordSkipsTheWordInsideOthers()
        {
            Write("word.txt", "the Cat sat");
            Write("inside.txt", "concatenate");

            // cat inside concatenate doesn't count, but Cat as its own word does, despite its
            // case.
            Assert.Equal(new[] { "word.txt" }, Search(Parms("cat", SearchExpressionType.WholeWord)));
        }

        [Fact]
        public void RegularExpressionTestsLinesAndMultilineSpansThem()
        {
            Write("split.txt", "begin\nend");
            Write("joined.txt", "begin   end");

            // The regular expression is tried line by line, so \s+ can't cross the line break in
            // split.txt.
            Assert.Equal(new[] { "joined.txt" }, Search(Parms(@"begin\s+end", SearchExpressionType.RegularExpression)));
            // Multiline mode runs over the whole text, so the line break counts as white space.
            Assert.Equal(new[] { "joined.txt", "split.txt" }, Search(Parms(@"begin\s+end", SearchExpressionType.MultilineRegularExpression)));
            // the same pattern in both modes: ^ starts each line only in the multi-line one
            Assert.Equal(new[] { "split.txt" }, Search(Parms("^end", SearchExpressionType.RegularExpression)));
            Assert.Equal(new[] { "split.txt" }, Search(Parms("^end", SearchExpressionType.MultilineRegularExpression)));
        }

        [Fact]
        public void BooleanAndNeedsEveryWordAndOrAnyWord()
        {
            Write("both.txt", "apple\nbanana");
            Write("apple.txt", "apple only");
            Write("cherry.txt", "cherry");

            // And looks at the whole file: apple and banana sit on different lines of both.txt.
            Assert.Equal(new[] { "both.txt" }, Search(Parms("apple and banana", SearchExpressionType.BooleanExpression)));
            // The operator and the words both ignore case.
            Assert.Equal(new[] { "both.txt", "cherry.txt" }, Search(Parms("BANANA OR cherry", SearchExpressionType.BooleanExpression)));
            var caseSensitive = Parms("banana OR cherry", SearchExpressionType.BooleanExpression);
            caseSensitive.CaseSensitive = true;
            // With case sensitivity on, OR still acts as the operator, and lower-case banana and
            // cherry match as written.
            Assert.Equal(new[] { "both.txt", "cherry.txt" }, Search(caseSensitive));
        }

        [Fact]
        public void FuzzyFindsWordsWithinTheEditMax()
        {
            Write("near.txt", "my colour is red");
            Write("far.txt", "it is colder");

            var parms = Parms("color", SearchExpressionType.Fuzzy);
            parms.FuzzyEditMax = 1;
            // colour is one edit from color, while colder needs two, a change and an insert.
            Assert.Equal(new[] { "near.txt" }, Search(parms));
            parms = Parms("color", SearchExpressionType.Fuzzy);
            parms.FuzzyEditMax = 2;
            Assert.Equal(new[] { "far.txt", "near.txt" }, Search(parms));
        }

        [Fact]
        public void FilesOnlyMatchesWordsOfTheNameNotTheText()
        {
            Write("report_final.txt", "nothing");
            Write("notes.txt", "report");

            // Name words are matched ignoring case and the file text is not searched, so
            // notes.txt, which contains report, is left out.
            Assert.Equal(new[] { "report_final.txt" }, Search(Parms("Report", SearchExpressionType.FilesOnly)));
            // A null search string returns every file.
            Assert.Equal(new[] { "notes.txt", "report_final.txt" }, Search(Parms(null, SearchExpressionType.FilesOnly)));
        }

        [Fact]
        public void DirectoriesOnlyMatchesDirectoryNames()
        {
            Directory.CreateDirectory(Path.Combine(Root, "alpha", "beta"));
            Directory.CreateDirectory(Path.Combine(Root, "gamma", "bravo"));
            Write("beta.txt", "beta");

            // Directories-only returns full folder paths matched against the wildcard: beta and
            // bravo, not alpha, gamma or the file beta.txt.
            var found = new KellermanSoftware.FileSearchLibrary.FileSearchLogic().SearchFiles(Parms("b*", SearchExpressionType.DirectoriesOnly));
            Assert.Equal(new[] { Path.Combine(Root, "alpha", "beta"), Path.Combine(Root, "gamma", "bravo") }, found.OrderBy(o => o));

            var parms = Parms("b*", SearchExpressionType.DirectoriesOnly);
            parms.IncludeSubfolders = false;
            // The b folders sit one level down, so without subfolders none are found.
            Assert.Empty(Search(parms));

            var cancelled = Parms("b*", SearchExpressionType.DirectoriesOnly);
            // Setting IsCancelled on the sender from the found event stops the search after the
            // first folder.
            cancelled.FileFoundEvent += (sender, path) => ((KellermanSoftware.FileSearchLibrary.SearchParms)sender).IsCancelled = true;
            Assert.Single(new KellermanSoftware.FileSearchLibrary.FileSearchLogic().SearchFiles(cancelled));
        }
    }
}
