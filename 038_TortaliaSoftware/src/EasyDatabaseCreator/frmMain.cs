/*
 * The main window of the program, which shows the tables of a DatabaseCreatorPresenter project and
 * the fields and indexes of the selected table. On load it acts on the dashboard choice given to
 * the constructor, then fills the table list. Selecting a table refreshes the fields grid and the
 * index list. The presenter sets IsDirty back through the view interface, and that refreshes the
 * caption. New, Open and Open Database go through ConfirmDiscard first, which may save, and
 * closing the window does the same.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using KellermanSoftware.NetDataAccessLayer;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using Tortalia.EasyDatabaseCreatorLogic.Views;

namespace TortaliaSoftware.EasyDatabaseCreator
{
    /// <summary>
    /// The main window: the tables of the project, the fields of the selected table, and the
    /// commands that open, save, edit indexes and edit the options
    /// </summary>
    public partial class frmMain : ComponentFactory.Krypton.Toolkit.KryptonForm, IDatabaseCreatorView
    {
        private const string PROJECT_FILTER = "Easy Database Creator Projects (*.edbc)|*.edbc|All Files (*.*)|*.*";
        private const string DATABASE_FILTER = "SQLite Databases (*.db;*.sqlite;*.db3)|*.db;*.sqlite;*.db3|All Files (*.*)|*.*";

        private readonly DatabaseCreatorPresenter _presenter;
        private readonly DashboardChoice _choice;
        private readonly string _name;
        private bool _isDirty;

        public frmMain(DashboardChoice choice, string name)
        {
            InitializeComponent();
            // The presenter gets this window as its view and sets IsDirty on it. UpdateCaption
            // checks for a null presenter, so it can run before this assignment.
            _presenter = new DatabaseCreatorPresenter(this);
            _choice = choice;
            _name = name;
        }

        /// <summary>
        /// The project of the window
        /// </summary>
        public DatabaseCreatorPresenter Presenter
        {
            get { return _presenter; }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                // Refreshing the caption here makes the " *" mark follow every change the
                // presenter reports.
                _isDirty = value;
                UpdateCaption();
            }
        }

        public Table SelectedTable
        {
            // The list position maps straight to the presenter's Tables, because LoadTables adds
            // the names in the same order. It is null when no row is selected.
            get { return lstTables.SelectedIndex >= 0 ? _presenter.Tables[lstTables.SelectedIndex] : null; }
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            try
            {
                // The "Other" choices show a file dialog first. If the user cancels it, the
                // presenter keeps the empty table list it was created with. A choice not handled
                // here does the same.
                switch (_choice)
                {
                    case DashboardChoice.NewProject:
                        _presenter.NewProject();
                        break;
                    case DashboardChoice.OpenRecentProject:
                        _presenter.OpenProject(_name);
                        break;
                    case DashboardChoice.OpenOtherProject:
                        OpenProject();
                        break;
                    case DashboardChoice.OpenRecentDatabase:
                        _presenter.OpenDatabase(_name);
                        break;
                    case DashboardChoice.OpenOtherDatabase:
                        OpenDatabase();
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is reported and loading goes on, so the window still shows whatever
                // tables the presenter holds.
                GuiException.HandleException(ex);
            }

            LoadTables();
        }

        private void LoadTables()
        {
            lstTables.Items.Clear();
            lstTables.Items.AddRange(_presenter.Tables.Select(o => (object)o.TableName).ToArray());

            // Setting the index from -1 to 0 raises SelectedIndexChanged, which calls LoadTable.
            // An empty list raises no event, so LoadTable is called directly to clear the grid and
            // the index list.
            if (lstTables.Items.Count > 0)
                lstTables.SelectedIndex = 0;
            else
                LoadTable();

            UpdateCaption();
        }

        private void LoadTable()
        {
            Table table = SelectedTable;
            // The grid is bound to a list built from the fields, or to null, which empties it.
            gridFields.DataSource = table == null ? null : table.Fields.ToList();
            lstIndexes.Items.Clear();

            if (table != null)
                lstIndexes.Items.AddRange(table.Indexes.Select(o => (object)o.IndexName).OrderBy(o => o).ToArray());

            // With no table selected there is nothing whose indexes could be edited.
            btnEditIndexes.Enabled = table != null;
        }

        private void UpdateCaption()
        {
            // For example, ProjectPath "C:\p\shop.edbc" with unsaved changes gives "Easy Database
            // Creator - shop.edbc *". A project with no file gives "Untitled".
            string project = _presenter == null || _presenter.ProjectPath == null ? "Untitled" : System.IO.Path.GetFileName(_presenter.ProjectPath);
            Text = "Easy Database Creator - " + project + (_isDirty ? " *" : string.Empty);
        }

        private void OpenProject()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = PROJECT_FILTER })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _presenter.OpenProject(dialog.FileName);
            }
        }

        private void OpenDatabase()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = DATABASE_FILTER })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _presenter.OpenDatabase(dialog.FileName);
            }
        }

        /// <summary>
        /// Saves the project, asking for a file when it has none; false when the user cancels
        /// </summary>
        private bool SaveProject(bool askForFile)
        {
            string filePath = _presenter.ProjectPath;

            // Save As always asks for a file. Save asks only when the project has none yet, as
            // after New or after opening a database.
            if (askForFile || filePath == null)
            {
                using (SaveFileDialog dialog = new SaveFileDialog { Filter = PROJECT_FILTER })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return false;

                    filePath = dialog.FileName;
                }
            }

            _presenter.SaveProject(filePath);
            return true;
        }

        /// <summary>
        /// Offers to save unsaved changes; false when the user cancels
        /// </summary>
        private bool ConfirmDiscard()
        {
            if (!IsDirty)
                return true;

            DialogResult result = MessageBox.Show(this, "Save the changes to the project?", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

            if (result == DialogResult.Cancel)
                return false;

            // No discards the changes. Yes saves to the current file, or asks for one when there
            // is none, and cancelling that dialog counts as Cancel.
            return result == DialogResult.No || SaveProject(false);
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            try
            {
                if (!ConfirmDiscard())
                    return;

                _presenter.NewProject();
                LoadTables();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            try
            {
                if (!ConfirmDiscard())
                    return;

                // If the open dialog is cancelled, the presenter is unchanged and LoadTables just
                // shows the current tables again.
                OpenProject();
                LoadTables();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void btnOpenDatabase_Click(object sender, EventArgs e)
        {
            try
            {
                if (!ConfirmDiscard())
                    return;

                OpenDatabase();
                LoadTables();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // One handler serves both Save and Save As, and the sender decides whether to ask
                // for a file.
                SaveProject(sender == btnSaveAs);
                UpdateCaption();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void btnEditIndexes_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelectedTable == null)
                    return;

                // The dialog gets the presenter and this window as its view. LoadTable afterwards
                // shows the indexes as they are once the dialog has closed.
                using (frmEditIndexes form = new frmEditIndexes(_presenter, this))
                {
                    form.ShowDialog(this);
                }

                LoadTable();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            try
            {
                using (frmOptions form = new frmOptions())
                {
                    form.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void lstTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadTable();
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Closing is stopped when the user cancels the prompt or the save dialog.
                e.Cancel = !ConfirmDiscard();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
                // A failed save also keeps the window open, so the unsaved changes are not lost.
                e.Cancel = true;
            }
        }
    }
}
