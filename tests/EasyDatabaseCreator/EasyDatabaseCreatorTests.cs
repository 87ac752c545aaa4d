/*
 * Drives the database creator's forms: the dashboard of recent projects and databases, the main
 * window opening a SQLite file or a saved project, the index editor and the options dialog. Each
 * test gets its own temporary folder, and XDG_CONFIG_HOME points into it, so the recent lists and
 * options the forms save begin from an empty folder and are deleted with it. Forms are shown and
 * Application.DoEvents pumps pending messages before controls are read. Controls are found by
 * their designer names through Get. Several tests depend on settings written by one form being
 * read by the next form created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using KellermanSoftware.NetDataAccessLayer.Providers;
using Tortalia.EasyDatabaseCreatorLogic;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using TortaliaSoftware.EasyDatabaseCreator;
using Xunit;
using Index = TortaliaSoftware.NetDataAccessLayer.Index;
using IndexColumn = TortaliaSoftware.NetDataAccessLayer.IndexColumn;

namespace Tests.EasyDatabaseCreator
{
    /// <summary>
    /// The windows run under a display (xvfb-run). The program's settings go to a temporary
    /// application data folder (XDG_CONFIG_HOME, which Mono reads for it).
    /// </summary>
    public class EasyDatabaseCreatorTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance. xUnit builds a new instance for every test, so
        /// tests never share files or settings.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "edbc-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can restore the variable. If it was unset this is null, and setting null
        /// removes the variable again.
        /// </summary>
        private readonly string _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public EasyDatabaseCreatorTests()
        {
            Directory.CreateDirectory(_dir);
            // Has to run before any form or SettingsLogic exists, so that their settings land
            // under this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_dir, "config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
            // An IOException while deleting is ignored, so cleanup cannot fail a test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Searches child controls recursively by name. Single throws unless exactly one control
        /// has that name, so a renamed or duplicated control fails the test at once.
        /// </summary>
        private static T Get<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Builds shop.db with one table: a City and Name-descending index to test column order and
        /// direction, and a unique Email index to test the unique flag. The helper is disposed
        /// before the path is returned.
        /// </summary>
        private string CreateDatabase()
        {
            string file = Path.Combine(_dir, "shop.db");
            using (var db = new DataHelper(new SqLiteProvider(), "Data Source=" + file))
            {
                db.ExecuteNonQuery("create table Customer(CustomerId integer primary key autoincrement, Name varchar(100) not null, City varchar(50), Email varchar(100))");
                db.ExecuteNonQuery("create index IX_Customer_City on Customer(City, Name desc)");
                db.ExecuteNonQuery("create unique index UX_Customer_Email on Customer(Email)");
            }
            return file;
        }

        /// <summary>
        /// Pumps messages after Show so that work done while the form loads has finished before the
        /// test reads the window.
        /// </summary>
        private static frmMain OpenMain(DashboardChoice choice, string name)
        {
            var main = new frmMain(choice, name);
            main.Show();
            Application.DoEvents();
            return main;
        }

        /// <summary>
        /// IsDirty is cleared before Close, so the window closes as clean whatever the test
        /// changed.
        /// </summary>
        private static void CloseClean(Form form)
        {
            var view = form as frmMain;
            if (view != null)
                view.IsDirty = false;
            form.Close();
            form.Dispose();
        }

        [Fact]
        public void DashboardListsRecentProjectsAndDatabasesAndReportsTheChoice()
        {
            // b.edbc is saved first with 2 and a.edbc second with 1; the dashboard must still list
            // a.edbc first.
            SettingsLogic settings = DatabaseCreatorPresenter.CreateSettingsLogic();
            settings.SaveSetting("RecentFiles", "/work/b.edbc", "2");
            settings.SaveSetting("RecentFiles", "/work/a.edbc", "1");
            settings.SaveSetting("RecentDatabases", "/work/shop.db", "1");

            using (var dashboard = new frmDashboard())
            {
                dashboard.Show();
                var projects = Get<ListBox>(dashboard, "lstRecentProjects");
                var databases = Get<ListBox>(dashboard, "lstRecentDatabases");
                var openRecent = Get<Button>(dashboard, "btnOpenRecentProject");

                Assert.Equal(new[] { "/work/a.edbc", "/work/b.edbc" }, projects.Items.Cast<string>());
                Assert.Equal(new[] { "/work/shop.db" }, databases.Items.Cast<string>());
                // Nothing is selected yet, so Open Recent is disabled, and Choice stays Cancel
                // until a button is clicked.
                Assert.False(openRecent.Enabled);
                Assert.Equal(DashboardChoice.Cancel, dashboard.Choice);

                // Selecting the second entry enables the button. Clicking it records the choice
                // and puts the selected path in the form's Name.
                projects.SelectedIndex = 1;
                Assert.True(openRecent.Enabled);
                openRecent.PerformClick();

                Assert.Equal(DashboardChoice.OpenRecentProject, dashboard.Choice);
                Assert.Equal("/work/b.edbc", dashboard.Name);
            }

            // A second dashboard checks the database list the same way.
            using (var dashboard = new frmDashboard())
            {
                dashboard.Show();
                Get<ListBox>(dashboard, "lstRecentDatabases").SelectedIndex = 0;
                Get<Button>(dashboard, "btnOpenRecentDatabase").PerformClick();
                Assert.Equal(DashboardChoice.OpenRecentDatabase, dashboard.Choice);
                Assert.Equal("/work/shop.db", dashboard.Name);
            }

            using (var dashboard = new frmDashboard())
            {
                dashboard.Show();
                // New Project needs no selection.
                Get<Button>(dashboard, "btnNewProject").PerformClick();
                Assert.Equal(DashboardChoice.NewProject, dashboard.Choice);
            }
        }

        [Fact]
        public void OpenedDatabaseAndSavedProjectGoToTheRecentListsAndReopen()
        {
            string database = CreateDatabase();
            string project = Path.Combine(_dir, "shop.edbc");

            // Opening the database fills the presenter with its one table and selects it. The
            // project counts as unsaved (IsDirty) until SaveProject writes it.
            frmMain main = OpenMain(DashboardChoice.OpenRecentDatabase, database);
            try
            {
                Assert.Equal(new[] { "Customer" }, main.Presenter.Tables.Select(o => o.TableName));
                Assert.Equal("Customer", main.SelectedTable.TableName);
                Assert.True(main.IsDirty);
                // The index read from the file keeps City before Name and Name's descending
                // direction from CreateDatabase.
                Index index = main.SelectedTable.Indexes.Single(o => o.IndexName == "IX_Customer_City");
                Assert.Equal(new[] { "City", "Name" }, index.IndexColumns.Select(o => o.ColumnName));
                Assert.False(index.IndexColumns[1].IsAscending);

                main.Presenter.SaveProject(project);
                Assert.False(main.IsDirty);
            }
            finally
            {
                // Closing in finally keeps a failed assert from leaving the window open.
                CloseClean(main);
            }

            // The opened database and the saved project are each the only entry, because this
            // test's settings folder started empty.
            SettingsLogic settings = DatabaseCreatorPresenter.CreateSettingsLogic();
            Assert.Equal(new[] { database }, settings.GetSettingsForSection("RecentDatabases").Keys);
            Assert.Equal(new[] { project }, settings.GetSettingsForSection("RecentFiles").Keys);

            // Reopening from the project file, not the database, must give back the same fields,
            // key, unique flag and descending column.
            main = OpenMain(DashboardChoice.OpenRecentProject, project);
            try
            {
                Assert.Equal(project, main.Presenter.ProjectPath);
                Table customer = main.SelectedTable;
                Assert.Equal(new[] { "CustomerId", "Name", "City", "Email" }, customer.Fields.Select(o => o.ColumnName));
                Assert.True(customer.Fields[0].IsPrimaryKey);
                Assert.True(customer.Indexes.Single(o => o.IndexName == "UX_Customer_Email").IsUnique);
                Assert.False(customer.Indexes.Single(o => o.IndexName == "IX_Customer_City").IndexColumns[1].IsAscending);
            }
            finally
            {
                CloseClean(main);
            }
        }

        [Fact]
        public void EditIndexesChangesNameUniqueFilterAndColumns()
        {
            string database = CreateDatabase();
            frmMain main = OpenMain(DashboardChoice.OpenRecentDatabase, database);
            // Cleared so the later check shows that the index edit itself marks the window dirty.
            main.IsDirty = false;
            // The editor works on main's presenter and selected table, so every edit shows up in
            // table.Indexes immediately.
            var form = new frmEditIndexes(main.Presenter, main);
            try
            {
                form.Show();
                Application.DoEvents();
                var list = Get<ListBox>(form, "lstIndexes");
                var name = Get<TextBox>(form, "txtIndexName");
                var grid = Get<DataGridView>(form, "grid");
                Table table = main.SelectedTable;

                // Indexes are listed by name and the first is selected. The grid shows its two
                // columns, and the new-row placeholder is not counted.
                Assert.Equal(new[] { "IX_Customer_City", "UX_Customer_Email" }, list.Items.Cast<string>());
                Assert.Equal("IX_Customer_City", name.Text);
                Assert.Equal(2, grid.Rows.Cast<DataGridViewRow>().Count(o => !o.IsNewRow));
                // key columns and types that can't be indexed are not offered
                var columnChoices = ((DataGridViewComboBoxColumn)grid.Columns["columnColumnName"]).Items.Cast<string>();
                // Name, City and Email are offered in name order, not in the table's column order.
                Assert.Equal(new[] { "City", "Email", "Name" }, columnChoices);

                // Selecting the second index loads its name and unique flag into the editor.
                list.SelectedIndex = 1;
                Assert.Equal("UX_Customer_Email", name.Text);
                Assert.True(Get<CheckBox>(form, "chkIsUnique").Checked);

                // Changing the checkbox and the where-clause text writes to the Index object
                // straight away, with no save step, and marks the window dirty.
                Get<CheckBox>(form, "chkIsUnique").Checked = false;
                Get<TextBox>(form, "txtWhereClause").Text = "Email is not null";
                Index email = table.Indexes.Single(o => o.IndexName == "UX_Customer_Email");
                Assert.False(email.IsUnique);
                Assert.Equal("Email is not null", email.WhereClause);
                Assert.True(main.IsDirty);

                // The grid now lists UX_Customer_Email's single column. EndEdit commits the cell,
                // so the change reaches IndexColumns.
                grid.Rows[0].Cells["columnIsAsc"].Value = false;
                grid.EndEdit();
                Assert.False(email.IndexColumns[0].IsAscending);

                // a rename re-sorts the list and keeps the renamed index selected
                name.Text = "AX_Customer_Email";
                // The handler is private, so it is called through reflection with the text box as
                // sender. AX_ sorts before IX_, so the renamed index moves to position 0.
                typeof(frmEditIndexes).GetMethod("txtIndexName_Leave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { name, EventArgs.Empty });
                Assert.Equal("AX_Customer_Email", email.IndexName);
                Assert.Equal(new[] { "AX_Customer_Email", "IX_Customer_City" }, list.Items.Cast<string>());
                Assert.Equal(0, list.SelectedIndex);
            }
            finally
            {
                // The editor is disposed before the main window it was given.
                form.Dispose();
                CloseClean(main);
            }
        }

        [Fact]
        public void OptionsAreSavedAndReloaded()
        {
            using (var options = new frmOptions())
            {
                options.Show();
                Application.DoEvents();

                // defaults until saved
                Assert.Equal(NamingConvention.PascalCase, options.TableNamingConvention);
                // With no saved settings, the key type is Identity and its database type is Int32.
                Assert.Equal(PrimaryKeyType.Identity, options.PrimaryKeyType);
                Assert.Equal(DbType.Int32, options.PrimaryKeyDatabaseType);
                Assert.Equal("No Action", Get<ComboBox>(options, "cboDefaultDeleteForeignKeyAction").Text);

                // The combos are set by their displayed text. The form's properties follow at
                // once, before OK, as the next two asserts show.
                var tableNaming = Get<ComboBox>(options, "cboTableNamingConvention");
                tableNaming.SelectedIndex = tableNaming.FindStringExact("LowerUnderscore");
                var deleteAction = Get<ComboBox>(options, "cboDefaultDeleteForeignKeyAction");
                deleteAction.SelectedIndex = deleteAction.FindStringExact("Set Null");
                var keyType = Get<ComboBox>(options, "cboPrimaryKeyType");
                keyType.SelectedIndex = keyType.FindStringExact("Guid");
                Get<CheckBox>(options, "chkPluralTableNames").Checked = false;
                Get<TextBox>(options, "txtPrimaryKeyConvention").Text = "tablename+id";

                Assert.Equal(NamingConvention.LowerUnderscore, options.TableNamingConvention);
                Assert.Equal(ForeignKeyAction.SetNull, options.DefaultDeleteForeignKeyAction);

                // The second dialog below reads these values back after OK.
                Get<Button>(options, "btnOK").PerformClick();
                Assert.Equal(DialogResult.OK, options.DialogResult);
            }

            // A new dialog loads from the settings folder. ColumnNamingConvention was never
            // changed, so it stays PascalCase.
            using (var options = new frmOptions())
            {
                options.Show();
                Application.DoEvents();

                Assert.Equal(NamingConvention.LowerUnderscore, options.TableNamingConvention);
                // Each saved enum is also shown as its combo text, for example SetNull as Set
                // Null.
                Assert.Equal("LowerUnderscore", Get<ComboBox>(options, "cboTableNamingConvention").Text);
                Assert.Equal(ForeignKeyAction.SetNull, options.DefaultDeleteForeignKeyAction);
                Assert.Equal("Set Null", Get<ComboBox>(options, "cboDefaultDeleteForeignKeyAction").Text);
                Assert.Equal(PrimaryKeyType.Guid, options.PrimaryKeyType);
                Assert.False(options.PluralTableNames);
                Assert.Equal("tablename+id", options.PrimaryKeyConvention);
                Assert.Equal(NamingConvention.PascalCase, options.ColumnNamingConvention);
            }
        }
    }
}
