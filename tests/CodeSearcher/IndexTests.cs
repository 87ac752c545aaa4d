/*
 * Tests the searcher window's named search indexes. The add dialog is handled inside OnDialog,
 * filled through its properties and confirmed by invoking its private OK handler. Saved index
 * lists and the selected index are JSON files in the program's settings folder. Creating or
 * loading an index reaches the search library's licence check, which refuses, while the criteria
 * and the selection are still kept.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using KellermanSoftware.CodeSearcher;
using KellermanSoftware.FileSearchLibrary;
using Newtonsoft.Json;
using Xunit;

namespace Tests.CodeSearcher
{
    /// <summary>Job 2: create, load and delete a named index.</summary>
    [Collection("CodeSearcher")]
    public class IndexTests : CodeSearcherTestBase
    {
        /// <summary>
        /// Calls the private OK handler with the dialog as sender, as a press would; the validation
        /// errors are then read from the dialog.
        /// </summary>
        private static void PressOk(frmAddIndex dialog)
        {
            typeof(frmAddIndex).GetMethod("btnOk_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(dialog, new object[] { dialog, System.EventArgs.Empty });
        }

        [Fact]
        public void AddIndexTakesItsCriteriaFromTheDialogAndIsRefusedByTheLicence()
        {
            using (var window = Open())
            {
                // OnDialog runs while the add dialog is open; setting the name and the folder
                // before OK passes validation, so the create reaches the library.
                window.OnDialog = form =>
                {
                    var dialog = (frmAddIndex)form;
                    dialog.IndexName = "My Code";
                    dialog.DirectoriesToSearch = new List<string> { Source };
                    PressOk(dialog);
                };
                window.Raise("btnAddIndex_Click");

                Assert.Contains("is invalid", window.LastMessage);
                // The attempt still leaves Advanced.json holding the JSON string "true".
                Assert.Equal("\"true\"", File.ReadAllText(window.DataFile("Advanced.json")));
            }
        }

        [Fact]
        public void AddIndexDialogRejectsAMissingOrTakenName()
        {
            // An index named My_Code already exists before the button is pressed.
            var indexes = new Dictionary<string, SearchParms> { { "My_Code", new SearchParms(true) } };
            Directory.CreateDirectory(Path.Combine(Data, "KellermanSoftware-Code-Searcher"));

            using (var window = Open())
            {
                // The list is written after the window opened, so the dialog reads it when OK is
                // pressed rather than at window start.
                File.WriteAllText(window.DataFile("IndexesList.json"), JsonConvert.SerializeObject(indexes));
                var errors = new List<string>();
                window.OnDialog = form =>
                {
                    var dialog = (frmAddIndex)form;
                    // First press: no name and a missing folder give both errors; the folder error
                    // is trimmed of surrounding white space.
                    dialog.DirectoriesToSearch = new List<string> { Path.Combine(Root, "missing") };
                    PressOk(dialog);
                    errors.Add(dialog.IndexNameValidationError);
                    errors.Add(dialog.DirectoriesToIncludeValidationError.Trim());

                    // Second press: my_code matches My_Code despite the different case, so the
                    // name is taken, while the folder now exists and its error is empty.
                    dialog.IndexName = "my_code";
                    dialog.DirectoriesToSearch = new List<string> { Source };
                    PressOk(dialog);
                    errors.Add(dialog.IndexNameValidationError);
                    errors.Add(dialog.DirectoriesToIncludeValidationError);
                    // Cancel closes the dialog, so no index is added and no message reaches the
                    // window.
                    dialog.DialogResult = DialogResult.Cancel;
                };
                window.Raise("btnAddIndex_Click");

                Assert.Equal(new[] { "Index Name is required", "Directory not found: " + Path.Combine(Root, "missing"),
                    "An index with the same name already exists", "" }, errors);
                Assert.Empty(window.Messages);
            }
        }

        [Fact]
        public void SavedIndexIsListedAndLoadedWithItsCriteriaAtStart()
        {
            var parms = new SearchParms(true) { DirectoriesToSearch = new List<string> { Source }, FilesToInclude = new List<string> { "*.cs" } };
            string dal = Path.Combine(Data, "KellermanSoftware-Code-Searcher");
            Directory.CreateDirectory(dal);
            // The index list and the selected index are written before the window opens, so both
            // are read at start.
            File.WriteAllText(Path.Combine(dal, "IndexesList.json"), JsonConvert.SerializeObject(new Dictionary<string, SearchParms> { { "Main", parms } }));
            File.WriteAllText(Path.Combine(dal, "Indexes.json"), JsonConvert.SerializeObject("Main"));

            using (var window = Open())
            {
                // The list starts with File Search Mode, followed by the saved names.
                Assert.Equal(new List<string> { "File Search Mode", "Main" }, window.Form.IndexesList);
                Assert.Equal("Main", window.Form.SelectedIndex);
                Assert.Equal(new List<string> { Source }, window.Form.DirectoriesToSearch);
                Assert.Equal(new List<string> { "*.cs" }, window.Form.FilesToInclude);
                // Reading the index file goes through the library's licence check.
                Assert.Contains("is invalid", window.LastMessage);

                // the refused load does not stop a later choice
                window.Form.SelectedIndex = "File Search Mode";
                // Selecting File Search Mode writes it to Indexes.json as a JSON string.
                window.Raise("cboIndexes_SelectedIndexChanged");
                Assert.Equal("\"File Search Mode\"", File.ReadAllText(window.DataFile("Indexes.json")));
            }
        }
    }
}
