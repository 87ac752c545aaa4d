/*
 * Tests the searcher window's editor choices. A list of editors is written as JSON into the
 * program's settings folder before the window opens. It is merged with the built-in list, and only
 * entries whose program exists are offered. Other tests drive the open-with and copy-path menu
 * items by raising their handlers, then read the error provider, the last message and the
 * clipboard.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Newtonsoft.Json;
using Xunit;

namespace Tests.CodeSearcher
{
    /// <summary>Job 6: editors found from the resource list and the user's list; open with; copy paths.</summary>
    [Collection("CodeSearcher")]
    public class EditorTests : CodeSearcherTestBase
    {
        /// <summary>
        /// Entries are "Name;program path" strings; the file must exist before Open so the window
        /// reads it at start.
        /// </summary>
        private MainWindow OpenWithEditors(params string[] editors)
        {
            string dal = Path.Combine(Data, "KellermanSoftware-Code-Searcher");
            Directory.CreateDirectory(dal);
            File.WriteAllText(Path.Combine(dal, "EditorsList.json"), JsonConvert.SerializeObject(editors));
            return Open();
        }

        [Fact]
        public void OnlyEditorsWhoseProgramExistsAreOffered()
        {
            string program = Write("editor.exe", "x");

            // Three entries are given: one whose program exists, one whose program is missing, and
            // one with no path part; only the first is offered.
            using (var window = OpenWithEditors("Mine;" + program, "Gone;" + Path.Combine(Root, "none.exe"), "Broken"))
            {
                var offered = new List<string>();
                foreach (var item in window.Get<KryptonComboBox>("cboDefaultEditor").Items)
                    offered.Add(item.ToString());

                Assert.Equal(new[] { "Mine" }, offered);
                // The resource list is kept beside the user's entries.
                Assert.Contains(window.Form.Editors, e => e.StartsWith("VS Code;"));
                // Nothing is chosen as default, so DefaultEditor is empty.
                Assert.Equal(string.Empty, window.Form.DefaultEditor);
            }
        }

        [Fact]
        public void OpeningWithoutAnEditorFailsCleanly()
        {
            string file = Write("a.cs", "x");

            using (var window = OpenWithEditors())
            {
                window.Get<KryptonLabel>("lblFilePath").Text = file;
                // With no editors and no default, opening the shown file puts an error on the
                // editor box and reports an empty editor name.
                window.Raise("openWithDefaultToolStripMenuItem_Click");

                Assert.Equal("Please select default editor first", window.Get<ErrorProvider>("epValidation").GetError(window.Get<KryptonComboBox>("cboDefaultEditor")));
                Assert.EndsWith("Editor not found: ", window.LastMessage);

                // Opening the context menu sets which of its items are available.
                window.Raise("contextMenuStrip_Opening", new CancelEventArgs());
                Assert.True(window.Get<ToolStripMenuItem>("visualStudioOpenSolutionMenuItem").Available);
                Assert.False(window.Get<ToolStripMenuItem>("vsCodeProjectMenuItem").Available);
            }
        }

        [Fact]
        public void PathsAreCopiedToTheClipboard()
        {
            string a = Write("a.cs", "x");
            string b = Write("b.cs", "x");

            using (var window = Open())
            {
                // Both files are added as hits in this order, which is the order the export keeps.
                window.Form.FileFound(a);
                window.Form.FileFound(b);
                window.Get<KryptonLabel>("lblFilePath").Text = a;

                window.Raise("copyPathToClipboardToolStripMenuItem_Click");
                Assert.Equal(a, Clipboard.GetText());

                window.Raise("exportAllPathsToClipboardToolStripMenuItem_Click");
                // All paths are joined with the platform's NewLine, with none after the last.
                Assert.Equal(a + System.Environment.NewLine + b, Clipboard.GetText());
            }
        }
    }
}
