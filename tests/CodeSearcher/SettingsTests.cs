/*
 * Checks that the form's criteria and recently used lists survive a restart. A first window enters
 * criteria and raises a search, which writes JSON files into the test data folder; a second window
 * opened on the same folder must then show the same values. ShowSearchPage selects the first
 * navigator page, because a control's Visible only reports true once its page is shown. The last
 * test drives the list maintenance dialog through MainWindow.OnDialog, either editing its grid and
 * accepting or cancelling.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using KellermanSoftware.CodeSearcher.MaintainLists;
using Newtonsoft.Json;
using Xunit;

namespace Tests.CodeSearcher
{
    /// <summary>Job 5: settings, MRU lists and the maintain list dialog, kept as JSON between starts.</summary>
    [Collection("CodeSearcher")]
    public class SettingsTests : CodeSearcherTestBase
    {
        private static void ShowSearchPage(MainWindow window)
        {
            // Visible is false for any control whose parent page is hidden, so the combo boxes are
            // only checked after this page is selected and messages are pumped.
            window.Get<ComponentFactory.Krypton.Navigator.KryptonNavigator>("nav").SelectedIndex = 0;
            Application.DoEvents();
        }

        [Fact]
        public void SearchCriteriaAndListsComeBackAtTheNextStart()
        {
            string second = Directory.CreateDirectory(Path.Combine(Root, "b")).FullName;

            using (var window = Open())
            {
                window.Form.SearchString = "Alpha";
                // Source is given twice and after the other folder; the next start must see it
                // only once.
                window.Form.DirectoriesToSearch = new List<string> { second, Source, Source };
                window.Form.FilesToInclude = new List<string> { "*.cs" };
                window.Form.CaseSensitive = true;
                // MaxKB is set while MinKB is left unset, so after the restart MinKB must come
                // back as null rather than as zero.
                window.Form.MaxKB = 20;
                window.Form.Advanced = true;
                // Raising the search is what stores the criteria. The window is then disposed, and
                // the second Open reads the same data folder.
                window.Raise("btnSearch_Click");
            }

            using (var window = Open())
            {
                Assert.Equal("Alpha", window.Form.SearchString);
                // Lists are stored sorted and without repeats.
                Assert.Equal(new[] { second, Source }, window.Form.DirectoriesToSearch);
                // The directory history keeps the whole folder set as a single entry joined with
                // ';', so this search adds "<Root>/b;<Source>" rather than one entry per folder.
                Assert.Equal(new[] { string.Join(";", second, Source) }, window.Form.DirectoriesToSearchList);
                Assert.Equal(new[] { "Alpha" }, window.Form.SearchTextList);
                Assert.Equal(new[] { "*.cs" }, window.Form.FilesToIncludeList);
                Assert.True(window.Form.CaseSensitive);
                Assert.Equal(20, window.Form.MaxKB);
                Assert.Null(window.Form.MinKB);
                Assert.True(window.Form.Advanced);
                ShowSearchPage(window);
                // With Advanced on, the indexes combo shows on the search page; on a first start
                // it is hidden and the search text combo shows instead.
                Assert.True(window.Get<KryptonComboBox>("cboIndexes").Visible);
                // The history is stored as a plain JSON array of strings.
                Assert.Equal("[\"Alpha\"]", File.ReadAllText(window.DataFile("SearchTextList.json")));
            }
        }

        [Fact]
        public void FirstStartShowsTheDefaultCriteria()
        {
            using (var window = Open())
            {
                // On a first start SelectedIndex holds the mode's display text, "File Search
                // Mode", rather than a number.
                Assert.Equal("File Search Mode", window.Form.SelectedIndex);
                Assert.Contains(".cs", window.Form.ValidExtensions);
                Assert.Contains("bin", window.Form.DirectoriesToExclude);
                Assert.False(window.Form.Advanced);
                ShowSearchPage(window);
                Assert.False(window.Get<KryptonComboBox>("cboIndexes").Visible);
                Assert.True(window.Get<KryptonComboBox>("cboSearchText").Visible);
                // A first start with an empty data folder raises no message box at all.
                Assert.Empty(window.Messages);
            }
        }

        [Fact]
        public void MaintainListDialogEditsTheListOrLeavesItOnCancel()
        {
            using (var window = Open())
            {
                window.Form.FilesToExcludeList = new List<string> { "*.a", "*.b" };

                window.OnDialog = form =>
                {
                    // grdList is a private field of frmMaintainList; its rows are edited directly,
                    // as a user would edit them.
                    var grid = (DataGridView)typeof(frmMaintainList).GetField("grdList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
                    // Removing row 0 and adding "*.c" turns {"*.a", "*.b"} into {"*.b", "*.c"},
                    // which OK must write back to FilesToExcludeList in grid order.
                    grid.Rows.RemoveAt(0);
                    grid.Rows.Add("*.c");
                    form.DialogResult = DialogResult.OK;
                };
                window.Raise("maintainExcludeFilesToolStripMenuItem_Click");
                Assert.Equal(new[] { "*.b", "*.c" }, window.Form.FilesToExcludeList);

                // The second showing cancels without editing, and the list from the first showing
                // must stay as it was.
                window.OnDialog = form => form.DialogResult = DialogResult.Cancel;
                window.Raise("maintainExcludeFilesToolStripMenuItem_Click");
                Assert.Equal(new[] { "*.b", "*.c" }, window.Form.FilesToExcludeList);
            }
        }
    }
}
