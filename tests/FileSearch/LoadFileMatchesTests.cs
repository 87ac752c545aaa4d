/*
 * Reads one file back with the position, length and text of each match, for each expression mode.
 * One helper writes the file and loads its matches with one fuzzy edit allowed. Another renders
 * the matches as start:length:text, so a whole result compares as one string. Comment skipping
 * removes the commented text before positions are counted.
 */
using System;
using System.IO;
using System.Linq;
using KellermanSoftware.FileSearchLibrary;
using TortaliaSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.FileSearch
{
    /// <summary>Job 6: where the matches stand inside one file.</summary>
    [Collection("FileSearch")]
    public class LoadFileMatchesTests : FileSearchTestBase
    {
        private LoadFileResult Load(string text, string searchString, SearchExpressionType type, string name = "file.txt")
        {
            string path = Write(name, text);
            var parms = Parms(searchString, type);
            parms.FuzzyEditMax = 1;
            return new LoadFileMatchesLogic().LoadFileMatches(parms, path);
        }

        private static string Locations(LoadFileResult result)
        {
            return string.Join(" ", result.MatchLocations.Select(o => o.StartPosition + ":" + o.Length + ":" + o.MatchText));
        }

        [Fact]
        public void LoadFileMatchesGivesTheTextAndEachPlainMatch()
        {
            var result = Load("Fox one fox two", "fox", SearchExpressionType.PlainText);

            Assert.Equal("Fox one fox two", result.FileText);
            Assert.Equal("file.txt", result.FileName);
            Assert.Equal(Root, result.Directory);
            // Plain matches report the search string as their text, so the capital Fox at 0 shows
            // as fox.
            Assert.Equal("0:3:fox 8:3:fox", Locations(result));
        }

        [Fact]
        public void EachModeLocatesItsOwnMatches()
        {
            // concatenate is passed over, and the trailing period ends the word that starts at 16.
            Assert.Equal("0:3:cat 16:3:cat", Locations(Load("cat concatenate cat.", "cat", SearchExpressionType.WholeWord)));
            Assert.Equal("0:5:color 6:5:color 12:6:colour", Locations(Load("color color colour", "colou?r", SearchExpressionType.RegularExpression)));
            // The match at 8 spans the line break.
            Assert.Equal("0:3:a b 4:3:a b 8:3:a\nb", Locations(Load("a b a b\na\nb", @"a\s+b", SearchExpressionType.MultilineRegularExpression)));
            // With and, only the line holding both words gives matches: the last line, which
            // starts at 17 after "apple pie" and "banana".
            Assert.Equal("17:5:apple 23:6:Banana", Locations(Load("apple pie\nbanana\napple Banana", "apple and banana", SearchExpressionType.BooleanExpression)));
            // With or, every occurrence counts, on any line.
            Assert.Equal("0:5:apple 10:6:banana 17:5:apple", Locations(Load("apple pie\nbanana\napple", "apple or banana", SearchExpressionType.BooleanExpression)));
            // colr is one edit from color at 11 but two from colour.
            Assert.Equal("11:5:color", Locations(Load("colour and color", "colr", SearchExpressionType.Fuzzy)));
            Assert.Empty(Load("fox", "fox", SearchExpressionType.FilesOnly).MatchLocations);
        }

        [Fact]
        public void IgnoredCommentsAreLeftOutOfTheTextAndItsMatches()
        {
            string path = Write("code.cs", "// fox\nint fox;");
            var parms = Parms("fox");
            parms.IgnoreCommentedLines = true;

            var result = new LoadFileMatchesLogic().LoadFileMatches(parms, path);
            // The comment is cut but its line break stays, so fox sits at 5 in the returned text
            // rather than 11 in the file.
            Assert.Equal("\nint fox;", result.FileText);
            Assert.Equal("5:3:fox", Locations(result));
        }

        [Fact]
        public void MissingFileOrSearchStringIsRefused()
        {
            var logic = new LoadFileMatchesLogic();
            Assert.Throws<FileNotFoundException>(() => logic.LoadFileMatches(Parms("fox"), Path.Combine(Root, "missing.txt")));
            // A search string of only white space is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => logic.LoadFileMatches(Parms(" "), Write("a.txt", "fox")));
        }
    }
}
