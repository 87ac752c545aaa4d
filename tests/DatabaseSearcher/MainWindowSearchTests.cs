/*
 * Drives the main search window through its private fields and handlers by reflection, after
 * seeding a SQLite file and a saved configuration that selects it. The constructor moves any
 * existing connections file aside, and Dispose deletes the test's copy, restores the original and
 * removes the temporary database. While the window is shown, a timer presses Continue on the nag;
 * connect, search, tab selection and export then run in the order a user would.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TortaliaSoftware.DatabaseSearcher;
using TortaliaSoftware.DatabaseSearcher.Entities;
using Xunit;

namespace Tests.DatabaseSearcher
{
    /// <summary>
    /// The main window as a user drives it: it opens behind its trial (the nag is closed with
    /// Continue), a saved SQLite connection is selected and connected, a search fills one tab per
    /// table, the matched cells of a tab turn yellow, and the matched SQL goes to the clipboard.
    /// The program's saved connections file is put back afterwards.
    /// </summary>
    [Collection("DatabaseSearcher")]
    public class MainWindowSearchTests : IDisposable
    {
        /// <summary>
        /// Path of the program's saved connections, which the real config logic reads and writes.
        /// </summary>
        private readonly string _json = Path.Combine(TortaliaSoftware.DatabaseSearcher.Logic.Util.GetAppDataDirectory(), "DatabaseSearcher.json");
        private readonly string _backup = Path.Combine(Path.GetTempPath(), "dbsearchconfig" + Guid.NewGuid().ToString("N"));
        private readonly string _database = Path.Combine(Path.GetTempPath(), "dbsearch" + Guid.NewGuid().ToString("N") + ".db");

        public MainWindowSearchTests()
        {
            if (File.Exists(_json))
                File.Move(_json, _backup);
        }

        public void Dispose()
        {
            File.Delete(_json);
            if (File.Exists(_backup))
                File.Move(_backup, _json);
            File.Delete(_database);
        }

        /// <summary>
        /// Private controls are reached by field name, so renaming a field in frmMain breaks the
        /// test here.
        /// </summary>
        private static T Field<T>(frmMain form, string name)
        {
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Invokes a private event handler; args must match its parameters, here sender and
        /// EventArgs.
        /// </summary>
        private static void Call(frmMain form, string name, params object[] args)
        {
            typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        [Fact]
        public void SearchFillsTabsHighlightsMatchesAndCopiesSql()
        {
            ConnectionEntity connection = new ConnectionEntity { ConnectionName = "window" + Guid.NewGuid().ToString("N"), ProviderType = "SqLite", ConnectionString = "Data Source=" + _database };
            using (var db = KellermanSoftware.DatabaseSearcher.Logic.DatabaseCommon.DataHelperFactory(connection))
            {
                db.ExecuteNonQuery("CREATE TABLE Customer (CustomerId INTEGER PRIMARY KEY, Name VARCHAR(50), Email VARCHAR(100))");
                db.ExecuteNonQuery("INSERT INTO Customer VALUES (1, 'Ann', 'ann@hotmail.com')");
                db.ExecuteNonQuery("INSERT INTO Customer VALUES (2, 'Bob', 'bob@example.com')");
            }
            Config config = new Config();
            config.Connections.Add(connection);
            // The selected name makes the window pick this connection on open, as the combo box
            // check confirms.
            config.selectedConnectionName = connection.ConnectionName;
            new KellermanSoftware.DatabaseSearcher.Logic.ConfigLogic().SaveConfig(config);

            using (frmMain form = new frmMain())
            {
                // A Windows Forms timer ticks through the UI message loop, so it fires while the
                // window's startup is still pumping messages and can press Continue on the nag.
                Timer closeNag = new Timer { Interval = 200 };
                closeNag.Tick += (s, e) =>
                {
                    // ToList copies the open forms first, because clicking Continue closes a form
                    // and changes Application.OpenForms during the loop.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(o => o.GetType().Name == "frmNag").ToList())
                        open.Controls.OfType<Button>().Single(o => o.Name == "btnContinue").PerformClick();
                };
                closeNag.Start();
                form.Show();
                closeNag.Stop();
                Assert.True(form.Visible);

                Assert.Equal(connection.ConnectionName, Field<ComboBox>(form, "cboConnectionName").Text);
                Call(form, "btnConnect_Click", null, EventArgs.Empty);
                // Connecting lists the file's single database and checks it.
                Assert.Single(Field<CheckedListBox>(form, "lstDatabases").CheckedItems);

                // The % wildcards make this a substring match on text columns.
                Field<TextBox>(form, "txtFrom").Text = "%hotmail%";
                Call(form, "btnSearch_Click", null, EventArgs.Empty);

                TabControl tabs = Field<TabControl>(form, "tabResults");
                // A summary tab comes first, then one tab per table with a match.
                Assert.Equal(new[] { "Matches", "Customer" }, tabs.TabPages.Cast<TabPage>().Select(o => o.Text));
                tabs.SelectedIndex = 1;
                // DoEvents lets the newly selected tab lay out and style its grid before the cells
                // are read.
                Application.DoEvents();
                DataGridView grid = tabs.TabPages[1].Controls.OfType<DataGridView>().Single();
                // Only the matching Email cell is highlighted, not the rest of the row.
                Assert.Equal(Color.Yellow, grid.Rows[0].Cells["Email"].Style.BackColor);
                Assert.NotEqual(Color.Yellow, grid.Rows[0].Cells["Name"].Style.BackColor);

                Call(form, "btnExportText_Click", null, EventArgs.Empty);
                // Export puts SQL text on the clipboard with a row-count comment for the one
                // match.
                Assert.Contains("-- 1 Row", Clipboard.GetText());
                form.Close();
            }
        }
    }
}
