/*
 * Tests the searcher window's file pane. Selecting a hit loads the file into the editor control
 * with a lexer chosen by its extension, then looks its matches up through the search library.
 * Indicators mark the current match, the other matches and the lines that hold them. The
 * navigation buttons move the current match through _matchLocations, which is set here directly.
 * The save button writes the shown text back only for allowed extensions.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using KellermanSoftware.FileSearchLibrary;
using ScintillaNET;
using TortaliaSoftware.CodeSearcher.Logic.Presenters;
using TortaliaSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.CodeSearcher
{
    /// <summary>Jobs 3 and 4: show a hit file, its matches and its style; save it when allowed.</summary>
    [Collection("CodeSearcher")]
    public class FileViewTests : CodeSearcherTestBase
    {
        /// <summary>
        /// These are the indicator numbers the window uses: one for every match, one for the
        /// current match, and one for lines holding a match. IndicatorAllOnFor returns a mask with
        /// bit n set for each indicator n that is on at a position.
        /// </summary>
        private const int INDICATOR = 8, CURRENT = 9, LINE = 10;

        private static void SelectHit(MainWindow window, string path)
        {
            window.Form.FileFound(path);
            // The row entered is the last one, which is the hit just added.
            int row = window.Get<System.ComponentModel.BindingList<TortaliaSoftware.CodeSearcher.FileItem>>("_fileItems").Count - 1;
            window.Raise("grdFiles_RowEnter", new DataGridViewCellEventArgs(0, row));
        }

        [Fact]
        public void HitIsStyledByItsExtensionThenItsMatchesAreRefusedByTheLicence()
        {
            string cpp = Write("a.cpp", "int alpha;");
            string other = Write("a.unknown", "alpha");

            using (var window = Open(Source))
            {
                window.Form.SearchString = "alpha";
                var text = window.Get<Scintilla>("txtFile");

                SelectHit(window, cpp);
                Assert.Equal(Lexer.Cpp, text.Lexer);
                Assert.Equal(cpp, window.Get<KryptonLabel>("lblFilePath").Text);
                // Finding the matches goes through the library's licence check, which refuses, and
                // the save button stays disabled.
                Assert.Contains("is invalid", window.LastMessage);
                Assert.False(window.Get<KryptonButton>("btnSave").Enabled);

                SelectHit(window, other);
                // An extension with no known lexer leaves the editor at Lexer.Null.
                Assert.Equal(Lexer.Null, text.Lexer);
            }
        }

        [Fact]
        public void BooleanSearchShowsNoFileText()
        {
            string cpp = Write("a.cpp", "int alpha;");

            using (var window = Open(Source))
            {
                // In boolean expression mode the editor is disabled and no message is raised, not
                // even the licence one.
                window.Form.SearchExpressionType = SearchExpressionType.BooleanExpression;
                SelectHit(window, cpp);

                Assert.False(window.Get<Scintilla>("txtFile").Enabled);
                Assert.Empty(window.Messages);
            }
        }

        [Fact]
        public void NavigationMovesTheCurrentMatchAndItsHighlights()
        {
            using (var window = Open())
            {
                var text = window.Get<Scintilla>("txtFile");
                // The matches at 4 and 14 are the starts of the two alpha words: the first line
                // "one alpha" plus its newline is 10 characters, and "two " adds 4.
                text.Text = "one alpha\ntwo alpha\nend";
                window.Set("_matchLocations", new List<MatchLocation> { new MatchLocation(4, 5, "alpha"), new MatchLocation(14, 5, "alpha") });

                window.Raise("btnFirst_Click");
                Assert.Equal("1 of 2 matches", window.Get<KryptonLabel>("lblMatches").Text);
                // After First, position 4 carries the current and line indicators, 14 the plain
                // match and line indicators, 0 only the line indicator because it sits on a match
                // line, and 20, the start of "end", carries none.
                Assert.Equal(1u << CURRENT | 1u << LINE, text.IndicatorAllOnFor(4));
                Assert.Equal(1u << INDICATOR | 1u << LINE, text.IndicatorAllOnFor(14));
                Assert.Equal(1u << LINE, text.IndicatorAllOnFor(0));
                Assert.Equal(0u, text.IndicatorAllOnFor(20));
                // At the first match Previous is off and Next is on; at the last, Last is off and
                // First is on.
                Assert.False(window.Get<KryptonButton>("btnPrevious").Enabled);
                Assert.True(window.Get<KryptonButton>("btnNext").Enabled);

                window.Raise("btnNext_Click");
                Assert.Equal("2 of 2 matches", window.Get<KryptonLabel>("lblMatches").Text);
                Assert.Equal(1u << INDICATOR | 1u << LINE, text.IndicatorAllOnFor(4));
                Assert.Equal(1u << CURRENT | 1u << LINE, text.IndicatorAllOnFor(14));
                Assert.False(window.Get<KryptonButton>("btnLast").Enabled);
                Assert.True(window.Get<KryptonButton>("btnFirst").Enabled);

                window.Raise("btnPrevious_Click");
                Assert.Equal(1u << CURRENT | 1u << LINE, text.IndicatorAllOnFor(4));
            }
        }

        [Fact]
        public void ShownFileIsSavedOnlyWhenItsExtensionIsAllowed()
        {
            string cs = Write("a.CS", "old");
            string exe = Write("a.exe", "old");

            using (var window = Open())
            {
                var presenter = window.Get<CodeSearcherPresenter>("_presenter");
                // The allowed check ignores case, accepts .CS and .sln, and refuses .exe and an
                // empty path.
                Assert.True(presenter.IsValidFileToSave(cs));
                Assert.True(presenter.IsValidFileToSave("x.sln"));
                Assert.False(presenter.IsValidFileToSave(exe));
                Assert.False(presenter.IsValidFileToSave(string.Empty));

                var text = window.Get<Scintilla>("txtFile");
                foreach (var file in new[] { cs, exe })
                {
                    window.Set("_currentFile", file);
                    text.Text = "new " + Path.GetExtension(file);
                    // Changing the text adds an asterisk to the tab title before saving.
                    Assert.Equal("File *", window.Get<ComponentFactory.Krypton.Navigator.KryptonPage>("pgFile").Text);
                    window.Raise("btnSave_Click");
                }

                // Only the .CS file was rewritten; the .exe kept its old content even though save
                // was pressed.
                Assert.Equal("new .CS", File.ReadAllText(cs));
                Assert.Equal("old", File.ReadAllText(exe));
            }
        }
    }
}
