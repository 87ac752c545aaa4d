/*
 * Checks what the search button does with the form's criteria. Each test opens a window through
 * CodeSearcherTestBase, fills criteria through the form's properties, raises btnSearch_Click, and
 * then reads both the answered message box, through LastMessage, and the form's validation texts.
 * Criteria that pass validation reach the file search library, whose licence check refuses them.
 * Those tests therefore expect that refusal message, and they expect the form to be left ready for
 * another search.
 */
using System.Collections.Generic;
using System.IO;
using TortaliaSoftware.FileSearchLibrary;
using Xunit;

namespace Tests.CodeSearcher
{
    /// <summary>Job 1: search folders with the criteria of the view.</summary>
    [Collection("CodeSearcher")]
    public class SearchTests : CodeSearcherTestBase
    {
        [Fact]
        public void SearchWithValidCriteriaIsRefusedByTheLicenceAndSaysWhy()
        {
            // The file is written into Source before the window opens, so the folder being
            // searched holds a file that matches.
            Write("a.cs", "class Alpha { }");

            using (var window = Open(Source))
            {
                window.Form.SearchString = "Alpha";
                window.Raise("btnSearch_Click");

                // The placeholder key of LibraryFactory is refused by the file search library.
                Assert.Contains("is invalid", window.LastMessage);
                Assert.Equal(string.Empty, window.Form.SearchTextValidationError);
                Assert.Equal(string.Empty, window.Form.DirectoriesToIncludeValidationError);
                // Search is enabled again and Cancel is disabled, so the refused search did not
                // leave the form in its running state.
                Assert.True(window.Form.SearchEnabled);
                Assert.False(window.Form.CancelEnabled);
            }
        }

        [Fact]
        public void BadCriteriaAreShownAndNotSearched()
        {
            using (var window = Open())
            {
                // One folder is missing and Source exists, so only the missing folder must be
                // named in the directory error. That error is compared after Trim, so only the
                // entry's text matters.
                string missing = Path.Combine(Root, "missing");
                // Whitespace-only search text counts as empty and gives "Search String is
                // required".
                window.Form.SearchString = "  ";
                window.Form.DirectoriesToSearch = new List<string> { missing, Source };
                window.Raise("btnSearch_Click");

                Assert.Equal("Invalid Search Criteria: Please correct the search criteria", window.LastMessage);
                Assert.Equal("Search String is required", window.Form.SearchTextValidationError);
                Assert.Equal("Directory not found: " + missing, window.Form.DirectoriesToIncludeValidationError.Trim());

                window.Form.DirectoriesToSearch = new List<string>();
                window.Raise("btnSearch_Click");
                Assert.Equal("Directories is required", window.Form.DirectoriesToIncludeValidationError);
                // Criteria that fail validation are never saved, so no SearchParms.json appears in
                // the data folder.
                Assert.False(File.Exists(window.DataFile("SearchParms.json")));
            }
        }

        [Fact]
        public void FilesOnlyAndDirectoriesOnlyNeedNoSearchText()
        {
            using (var window = Open(Source))
            {
                window.Form.SearchString = string.Empty;
                // Each mode is set and read back, and it must pass validation with no search text;
                // the licence message shows that the search got past validation.
                foreach (var type in new[] { SearchExpressionType.FilesOnly, SearchExpressionType.DirectoriesOnly })
                {
                    window.Form.SearchExpressionType = type;
                    Assert.Equal(type, window.Form.SearchExpressionType);
                    window.Raise("btnSearch_Click");

                    Assert.Equal(string.Empty, window.Form.SearchTextValidationError);
                    Assert.Contains("is invalid", window.LastMessage);
                }
            }
        }
    }
}
