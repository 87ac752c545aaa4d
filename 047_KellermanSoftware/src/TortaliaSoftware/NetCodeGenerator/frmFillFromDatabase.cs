/*
 * Lets the user pick a saved database connection, connect to it, check the tables wanted, and
 * choose fields per table in a grid before closing with OK or Cancel. The form is the view for
 * FillFromDatabasePresenter, which the constructor creates. The presenter drives the form by
 * setting Tables and SelectedTable and by calling FillConnections, ConnectionGood, ConnectionBad
 * and ShowConnectionDialog. The form passes user actions back through Connect, NewConnection,
 * LoadConnections and SelectTable. UpdateState recomputes which buttons are enabled after each
 * change. The _loadingGrid flag stops the grid and list handlers from running while the grid is
 * rebound.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TortaliaSoftware.NetCodeGenerator.Logic;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Presenters;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;
using TortaliaSoftware.NetCodeGenerator.Properties;
using TortaliaSoftware.NetDataAccessLayer;
using TortaliaSoftware.Common;
using TortaliaSoftware.Common.Gui;
using TortaliaSoftware.ManagedConnectionDialog;
using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;

namespace TortaliaSoftware.NetCodeGenerator
{
    public partial class frmFillFromDatabase : ComponentFactory.Krypton.Toolkit.KryptonForm, IFillFromDatabaseView
    {
        #region Instance Variables

        /// <summary>
        /// One BindingSource is reused for every table; LoadColumns only swaps its DataSource, so
        /// the grid stays bound to the same object.
        /// </summary>
        private readonly BindingSource _bindingSource = new BindingSource();
        /// <summary>
        /// Set by the first SetupGrid call so the columns are added only once; later table loads
        /// reuse the same column set.
        /// </summary>
        private bool _isGridSetup;
        /// <summary>
        /// True while SetupGrid or LoadColumns is rebinding; CellPainting, RowLeave and
        /// lstTables_SelectedIndexChanged return early while it is set.
        /// </summary>
        private bool _loadingGrid;
        /// <summary>
        /// Checked alongside _loadingGrid by CellPainting and RowLeave, which skip their work while
        /// it is true.
        /// </summary>
        private bool _isDeleting;

        /// <summary>
        /// The getter returns this same list instance, so Selected flags changed on its Table
        /// objects are seen by UpdateState.
        /// </summary>
        private List<Table> _tables = new List<Table>();
        /// <summary>
        /// The table whose Fields list backs the grid rows; grid row indexes are used directly as
        /// indexes into its Fields.
        /// </summary>
        private Table _selectedTable;

        /// <summary>
        /// Used only by the Clear Schema Cache button.
        /// </summary>
        private readonly SchemaCacheLogic _cacheLogic = new SchemaCacheLogic();
        #endregion

        #region Interface Implementations
        /// <summary>
        /// Must be set before ShowConnectionDialog runs: GetConnectionDialog picks the dialog from
        /// its runtime class name, and a successful dialog writes the new connection string into
        /// it.
        /// </summary>
        public BaseDatabaseProvider Provider { get; set; }

        /// <summary>
        /// DatabaseName, ServerName and ConnectionString are filled by ShowConnectionDialog when
        /// the user confirms the connection dialog.
        /// </summary>
        public string DatabaseName { get; set; }

        public string ServerName { get; set; }

        public string ConnectionString { get; set; }

        public List<Field> Fields { get; set; }

        /// <summary>
        /// Created in the constructor with this form as its view.
        /// </summary>
        public FillFromDatabasePresenter Presenter { get; set; }

        /// <summary>
        /// The list of tables to be shown to the user
        /// </summary>
        public List<Table> Tables
        {
            get
            {
                return _tables;
            }

            set
            {
                try
                {
                    // The list box is rebuilt from the new list; nothing is checked in it
                    // afterwards.
                    _tables = value;
                    // Clearing the selection raises SelectedIndexChanged with index -1, which the
                    // handler ignores.
                    lstTables.SelectedIndex = -1;
                    lstTables.Items.Clear();

                    // A null or empty list leaves the list box empty, and UpdateState then
                    // disables the table select all and select none buttons.
                    if (_tables != null && _tables.Count > 0)
                    {
                        // Names are shown sorted, so list box positions can differ from Tables
                        // positions; for Tables [Orders, Customers], list item 0 is Customers
                        // while Tables index 0 is Orders. The handlers therefore map back by name,
                        // never by index.
                        var items = _tables.Select(o => o.TableName).OrderBy(o => o).ToArray();
                        lstTables.Items.AddRange(items);
                    }

                    UpdateState();
                }
                catch (Exception ex)
                {
                    // Errors are reported through GuiException rather than passed back to the
                    // presenter.
                    GuiException.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Get/Set the currently selected table in the grid
        /// </summary>
        public Table SelectedTable
        {
            get
            {
                return (_selectedTable);
            }

            set
            {
                try
                {
                    _selectedTable = value;

                    if (_selectedTable == null)
                    {
                        // With null only the list selection is cleared; LoadColumns is not called.
                        lstTables.SelectedIndex = -1;
                    }
                    else
                    {
                        // FindStringExact returns -1 when the name is not in the list, leaving
                        // nothing selected. A change of index raises
                        // lstTables_SelectedIndexChanged, which looks the table up by name and
                        // assigns this property again.
                        lstTables.SelectedIndex = lstTables.FindStringExact(_selectedTable.TableName);
                        // Rebinds the grid to the new table's fields.
                        LoadColumns();
                    }

                    UpdateState();
                }
                catch (Exception ex)
                {
                    GuiException.HandleException(ex);
                }
            }
        }

        #endregion

        #region Constructor

        public frmFillFromDatabase()
        {
            // Controls must exist before the presenter is created; the presenter's first call
            // comes from the Load event.
            InitializeComponent();
            Presenter = new FillFromDatabasePresenter(this);
        }
        #endregion

        #region Helper Methods

        private void LoadColumns()
        {
            try
            {
                //Free up previous load
                SetupGrid();
                // Set before the DataSource swaps so that painting and row-leave events raised by
                // rebinding are ignored.
                _loadingGrid = true;
                // An empty list is bound first so the grid lets go of the previous table's rows
                // before the new ones arrive.
                _bindingSource.DataSource = new BindingList<Field>();
                grid.DataSource = _bindingSource;
                //Bind grid to selected table columns
                var list = new BindingList<Field>(SelectedTable.Fields);
                _bindingSource.DataSource = list;
                grid.DataSource = _bindingSource;
                _loadingGrid = false;
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void UpdateState()
        {
            try
            {
                btnSelectAllTables.Enabled = (Tables != null && Tables.Any());
                btnSelectNoneTables.Enabled = (Tables != null && Tables.Any());
                btnSelectAllColumns.Enabled = (SelectedTable != null);
                btnSelectNoneColumns.Enabled = (SelectedTable != null);
                // OK needs at least one checked table that has at least one selected field; with
                // tables A (checked, no fields selected) and B (checked, one field selected) it is
                // enabled, with only A checked it is not.
                btnOK.Enabled = Tables != null && Tables.Any(o => o.Selected == true) &&
                                Tables.Where(table => table.Selected).Any(selectedTable => selectedTable.Fields.Any(field => field.Selected));
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }
        #endregion

        #region Private Events

        /// <summary>
        /// Part of the view contract; shows a warning message box for the presenter.
        /// </summary>
        public void MessageBoxWarning(string text, string caption)
        {
            GuiUtility.MessageBoxWarning(text, caption);
        }

        /// <summary>
        /// Setup the grid to be data bound
        /// </summary>
        private void SetupGrid()
        {
            try
            {
                // Later calls return at once, so the columns below are added exactly once per
                // form.
                if (_isGridSetup)
                {
                    return;
                }

                //Only setup grid once
                _isGridSetup = true;
                _loadingGrid = true;

                //No columns by default, must be added here
                grid.AutoGenerateColumns = false;

                //Grid Settings
                grid.AutoSize = true;
                // EditOnEnter lets one click toggle the Selected checkbox without first entering
                // edit mode.
                grid.EditMode = DataGridViewEditMode.EditOnEnter;
                // Overrides the designer value of false for this grid.
                grid.AllowUserToDeleteRows = true;

                //Custom column for checkbox
                var selected = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewCheckBoxColumn(false)
                {
                    Name = "selected",
                    HeaderText = "Selected",
                    DataPropertyName = "Selected",
                };

                grid.Columns.Add(selected);

                //Column name
                var columnName = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn()
                {
                    Name = "columnName",
                    HeaderText = "Column Name",
                    DataPropertyName = "ColumnName",
                    ReadOnly = true
                };

                grid.Columns.Add(columnName);

                //Column Type
                var columnType = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewComboBoxColumn()
                {
                    Name = "columnDatabaseType",
                    HeaderText = "Data Type",
                };

                // The combo items are the DbType values; a bound DatabaseTypeString not among them
                // raises DataError, which grid_DataError leaves unhandled without a dialog.
                columnType.Items.AddRange(ObjectUtil.EnumToList<DbType>().ToArray());
                columnType.DataPropertyName = "DatabaseTypeString";
                columnType.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                columnType.AutoCompleteCustomSource.AddRange(ObjectUtil.EnumToList<DbType>().ToArray());
                columnType.AutoCompleteSource = AutoCompleteSource.CustomSource;
                columnType.ReadOnly = true;

                grid.Columns.Add(columnType);

                //Column Length
                var columnLength = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn()
                {
                    Name = "columnLength",
                    HeaderText = "Length",
                    DataPropertyName = "Length",
                    ReadOnly = true
                };

                grid.Columns.Add(columnLength);

                //Column Long Text
                var columnLong = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewCheckBoxColumn
                {
                    Name = "columnLong",
                    HeaderText = "Long Text",
                    DataPropertyName = "IsLongText",
                    ReadOnly = true
                };

                grid.Columns.Add(columnLong);

                //Column AllowNull
                var columnAllowNull = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewCheckBoxColumn
                {
                    Name = "columnAllowNull",
                    HeaderText = "Allow Null",
                    DataPropertyName = "AllowDbNull",
                    ReadOnly = true
                };

                grid.Columns.Add(columnAllowNull);


                //Each column should do AutoSize
                grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                _loadingGrid = false;
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Fill the connection dropdown box
        /// </summary>
        public void FillConnections(List<ConnectionInfo> infos, string selected)
        {
            try
            {
                cboConnections.Items.Clear();
                // Items are connection names in the order of infos.
                cboConnections.Items.AddRange(infos.Select(info => info.ConnectionName).ToArray());

                //Select the connection just added if any connections exist
                if (infos.Any())
                {
                    // If the selected name is not among the items, FindStringExact gives -1 and
                    // nothing is selected.
                    cboConnections.SelectedIndex = cboConnections.FindStringExact(selected);
                }
                else
                {
                    cboConnections.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Everything about the connection checks out
        /// </summary>
        public void ConnectionGood()
        {
            // Shows the check image and removes any error icon; an empty message clears the
            // ErrorProvider for that control.
            picOk.Visible = true;
            epValidation.SetError(cboConnections, string.Empty);
            UpdateState();
        }

        /// <summary>
        /// Something went wrong testing the connection
        /// </summary>
        public void ConnectionBad(string errorMessage)
        {
            picOk.Visible = false;

            //Clear backing options
            Tables = new List<Table>();
            SelectedTable = null;

            //Assign the message to the error window
            epValidation.SetError(cboConnections, errorMessage);
            UpdateState();
        }

        /// <summary>
        /// Select all of the tables for generation
        /// </summary>
        public void SelectAllTables()
        {
            for (int i = 0; i < lstTables.Items.Count; i++)
            {
                // Each SetItemChecked raises ItemCheck, so the presenter's SelectTable and
                // UpdateState run once per item; with 30 tables that is 30 presenter calls.
                lstTables.SetItemChecked(i, true);
            }
        }

        /// <summary>
        /// Deslect all tables
        /// </summary>
        public void SelectNoneTables()
        {
            for (int i = 0; i < lstTables.Items.Count; i++)
            {
                lstTables.SetItemChecked(i, false);
            }
        }

        /// <summary>
        /// Show a pick list for a foreign key and return the item we selected
        /// </summary>
        public string ShowPickList(PickListParameters parms)
        {
            try
            {
                // Shown modally with this form as owner; null is returned on cancel or on an
                // error.
                var dialog = new frmPickList(parms);

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    return (dialog.SelectedItem);
                }

                return (null);
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
                return null;
            }
        }

        #endregion

        #region Form Events

        /// <summary>
        /// Show the dialog that allows creating a new connection to various databases
        /// </summary>
        public bool ShowConnectionDialog(bool createDatabaseMode)
        {
            try
            {
                var logic = new TortaliaSoftware.ManagedConnectionDialog.DatabaseLogic();
                
                //Figure out which dialog we need to use
                var provider = GetConnectionDialog(createDatabaseMode);

                // Only on OK are the provider and view properties changed; a cancelled dialog
                // leaves them untouched and returns false.
                if (logic.ShowForm(provider) == DialogResult.OK)
                {
                    Provider.ConnectionString = provider.ConnectionString;
                    // Database and server names fall back to an empty string when the chosen
                    // provider has no such property.
                    DatabaseName = provider.GetPropertyByKey(DataKey.DatabaseName) != null ? provider.GetPropertyByKey(DataKey.DatabaseName).Value : string.Empty;
                    ConnectionString = provider.ConnectionString;
                
                    ServerName = provider.GetPropertyByKey(DataKey.ServerName) != null ? provider.GetPropertyByKey(DataKey.ServerName).Value : "";
                    return true;
                }

                return (false);
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
                return false;
            }
        }

        private BaseConnectionStringProvider GetConnectionDialog(bool createDatabaseMode)
        {
            try
            {
                // Matching uses the exact runtime class name, so a type not named in the switch
                // falls to the default branch.
                var type = Provider.GetType().Name;

                BaseConnectionStringProvider newProvider;
                switch (type)
                {
                    case "FirebirdProvider":
                        newProvider = new FirebirdConnectionStringProvider();
                        // Firebird dialogs open with a user name, password and server name already
                        // filled in.
                        newProvider.SetValue(DataKey.UserName, "SYSDBA");
                        newProvider.SetValue(DataKey.Password, "masterkey");
                        newProvider.SetValue(DataKey.ServerName, "localhost");
                        break;
                    case "MsAccessProvider":
                        newProvider = new MicrosoftAccessOle12ConnectionStringProvider();
                        break;
                    case "MySqlProvider":
                        newProvider = new MySqlNetConnectionStringProvider();
                        break;
                    case "OracleManagedDataAccessProvider":
                    // Both Oracle provider names share one dialog.
                    case "OracleProvider":
                        newProvider = new OracleNetConnectionStringProvider();
                        break;
                    case "PostgreSqlProvider":
                        newProvider = new PostgreSqlDotConnectConnectionStringProvider();
                        break;
                    case "SqLiteProvider":
                        newProvider = new SqliteConnectionStringProvider();
                        break;
                    case "SqlServerProvider":
                        newProvider = new SqlServerNetConnectionStringProvider();
                        break;
                    case "VistaDb5Net40Provider":
                        newProvider = new VistaDb5ConnectionStringProvider();
                        break;
                    case "VistaDb6Provider":
                        newProvider = new VistaDb6ConnectionStringProvider();
                        break;
                    default:
                        // The thrown error is caught just below.
                        throw new Exception("Invalid Provider: " + type);
                }

                // Passes through whether the dialog should create a new database instead of
                // opening an existing one.
                newProvider.CreateDatabaseMode = createDatabaseMode;
                return newProvider;
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
                // After reporting any error, including an unknown provider name, a SQLite provider
                // is returned, so ShowConnectionDialog still receives a dialog to show.
                return new SqliteConnectionStringProvider();
            }
        }


        /// <summary>
        /// Paints the glyph for the PK, Index, or FK in the blank space on the grid
        /// </summary>
        private static void PaintImage(System.Drawing.Bitmap image,
            DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                int width = image.Width;
                int height = image.Height;
                // Centers the image and shifts it 5 pixels right; for a 40 by 22 cell at (0,0) and
                // a 16 by 16 image, x = 0 + 12 + 5 = 17 and y = 0 + 3 = 3.
                var x = e.CellBounds.Left + (e.CellBounds.Width - width) / 2 + 5;
                var y = e.CellBounds.Top + (e.CellBounds.Height - height) / 2;
                e.Graphics.DrawImage(image, new System.Drawing.Rectangle(x, y, width, height));
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }
        #endregion

        #region Button Click Events

        private void btnConnect_Click(object sender, EventArgs e)
        {
            try
            {
                // Does nothing until a connection is chosen; the presenter is given the
                // connection's display name.
                if (cboConnections.SelectedIndex >= 0)
                {
                    Presenter.Connect(cboConnections.Text);
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void btnNewConnection_Click(object sender, EventArgs e)
        {
            try
            {
                Presenter.NewConnection();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        #endregion

        #region Grid Events

        private void grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                // Rebinding can raise paint events before the rows match the new table, so
                // painting is skipped while loading.
                if (_loadingGrid || _isDeleting)
                {
                    return;
                }

                //If no data, ignore
                if (SelectedTable == null)
                {
                    return;
                }

                // Rows map by index to SelectedTable.Fields; this guards indexes outside that
                // list.
                if (e.RowIndex < 0 || e.RowIndex > SelectedTable.Fields.Count - 1)
                {
                    return;
                }

                //We only want to process the row column - it's just a blank column in the grid
                if (e.ColumnIndex < 0)
                {
                    //True if primary key
                    var isPrimary = SelectedTable.Fields[e.RowIndex].IsPrimaryKey ||
                                    SelectedTable.Fields[e.RowIndex].IsCompositeKey;

                    //Its a foreign key if we can find a table
                    var isForeign = SelectedTable.Fields[e.RowIndex].ForeignKeyTable != null;

                    //True if indexed
                    var isIndexed = SelectedTable.Fields[e.RowIndex].IsIndexed;

                    // When a field has several flags, the primary key image wins, then foreign
                    // key, then index; fields with none keep the default row header.
                    if (isPrimary || isForeign || isIndexed)
                    {
                        //Paint the background
                        e.Paint(e.CellBounds, DataGridViewPaintParts.All);

                        //Paint the key image
                        if (isPrimary)
                        {
                            PaintImage(Resources.PrimaryKey16x16, e);
                        }
                        else if (isForeign)
                        {
                            PaintImage(Resources.ForeignKey16x16, e);
                        }
                        else
                        {
                            PaintImage(Resources.Index16x16, e);
                        }

                        // Handled stops the grid's default header painting, which would otherwise
                        // draw over the image.
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Having a handler, even an empty one, stops DataGridView from showing its own error
        /// dialog for values it cannot display.
        /// </summary>
        private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            //No default handler
        }

        private void grid_RowLeave(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                //Nothing to do if we are loading the grid or deleting rows
                if (_loadingGrid || _isDeleting)
                {
                    // Rebinding also leaves rows, so the commit is skipped then.
                    return;
                }

                //Force the checkboxes to work properly
                grid.CommitEdit(DataGridViewDataErrorContexts.CurrentCellChange);
                UpdateState();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }
        #endregion

        #region Table Events
        private void frmFillFromDatabase_Load(object sender, EventArgs e)
        {
            // Runs once when the form loads; buttons start disabled because there are no tables
            // yet.
            Presenter.LoadConnections();
            UpdateState();
        }

        /// <summary>
        /// Load the columns for this table
        /// </summary>
        private void lstTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                //Ignore - changing programatically
                if (_loadingGrid)
                {
                    return;
                }

                // Index -1 comes from clearing the list and loads nothing.
                if (lstTables.SelectedIndex >= 0)
                {
                    // First throws if the name is missing from Tables; the error is reported by
                    // the catch below.
                    SelectedTable = Tables.First(o => o.TableName == (string)lstTables.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void btnSelectAllTables_Click(object sender, EventArgs e)
        {
            SelectAllTables();
            // Runs once more after the per-item updates raised by ItemCheck.
            UpdateState();
        }

        private void btnSelectNoneTables_Click(object sender, EventArgs e)
        {
            SelectNoneTables();
            UpdateState();
        }

        private void lstTables_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the checked state changes, so the new state must be taken
            // from e.NewValue and not from the list box. The list is sorted, so the presenter
            // receives the checked name's index in Tables.
            Presenter.SelectTable(Tables.FindIndex(o => o.TableName == (string)lstTables.Items[e.Index]), e.NewValue == CheckState.Checked);
            // The list box check state has not changed yet here, but UpdateState reads the Table
            // Selected flags that the presenter sets.
            UpdateState();
        }
        #endregion

        private void btnSelectAllColumns_Click(object sender, EventArgs e)
        {
            // With no table shown there are no fields to change.
            if (SelectedTable == null)
            {
                return;
            }

            foreach (var field in SelectedTable.Fields)
            {
                field.Selected = true;
            }

            // Refresh redraws the grid so the checkboxes show the values just written to the
            // fields.
            grid.Refresh();
            UpdateState();
        }

        private void btnSelectNoneColumns_Click(object sender, EventArgs e)
        {
            if (SelectedTable == null)
            {
                return;
            }

            foreach (var field in SelectedTable.Fields)
            {
                field.Selected = false;
            }

            grid.Refresh();
            // Clearing every field of the shown table can disable OK if it was the only checked
            // table with selected fields.
            UpdateState();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // DialogResult is set before Close so a caller of ShowDialog can tell Cancel from OK.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The caller reads the checked tables and selected fields after the dialog returns OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnClearSchemaCache_Click(object sender, EventArgs e)
        {
            try
            {
                // Errors while clearing are reported; the form stays open either way.
                _cacheLogic.ClearCache();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }
    }
}
