/*
 * Drives a database search tool from one window. The user picks a stored connection and tests it,
 * checks databases, enters a search term or range with filters, and runs a search whose results
 * show as a summary grid plus one tab per matched table. Two fields carry the state: _config holds
 * the saved connections and the last form values, and _searchParms holds the inputs, results, log
 * and cancel flag of the latest search. frmMain_Load must run InitializeVariables and LoadConfig
 * before anything reads _config or the product fields. After that, Connect reveals the search
 * panels, and each search or parent/child load rebuilds _searchParms before SearchLogic fills it.
 */
using TortaliaSoftware.Common;
using TortaliaSoftware.Common.Gui;
using TortaliaSoftware.Licensing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TortaliaSoftware.NetDataAccessLayer;
using TortaliaSoftware.DatabaseSearcher.Entities;
using TortaliaSoftware.DatabaseSearcher.Logic;
using TortaliaSoftware.DatabaseSearcher.Properties;
using TortaliaSoftware.ManagedConnectionDialog;
using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;

namespace TortaliaSoftware.DatabaseSearcher
{
  public class frmMain : Form
  {
    /// <summary>
    /// Shared by LoadConfig and SaveDatabasesToConfig; SaveConfig creates its own ConfigLogic
    /// instead, so neither keeps extra state in this instance.
    /// </summary>
    readonly ConfigLogic _configLogic = new ConfigLogic();

    private string _version;
    private string _productCode;
    private string _productName;
    private string _webSite;
    private string _formCaption;
    private string _companyName;
    /// <summary>
    /// Passed as TrialDays to every LicensingLibrary this form creates: at load, in About and in
    /// registration.
    /// </summary>
    private int _trialDays;
    /// <summary>
    /// Starts true and is cleared in frmMain_Load once the licence check passes or a debugger is
    /// attached.
    /// </summary>
    private bool _trialMode = true;
    /// <summary>
    /// Replaced wholesale by ClearResults and SetupSearchParameters. Export, search log, Cancel and
    /// GetSearchResultForSelectedTab all read whichever instance is current, so they reflect only
    /// the most recent search.
    /// </summary>
    private SearchParms _searchParms = new SearchParms();
    /// <summary>
    /// Null until LoadConfig runs; SaveConfig and every connection lookup dereference it without a
    /// check.
    /// </summary>
    private Config _config;
    readonly CacheLogic _cacheLogic = new CacheLogic();
    /// <summary>
    /// Caps how many row indices GetAllRows and GetSelectedRows return for parent/child loads. For
    /// example, a 1500-row tab yields only rows 0 to 999, and the menu handlers warn before
    /// proceeding.
    /// </summary>
    private const int IN_CLAUSE_MAX = 1000;
    /// <summary>
    /// Headers of result tabs whose matching cells are already highlighted, so HighlightCellMatches
    /// runs at most once per tab; RemoveTableTabs empties it along with the tabs.
    /// </summary>
    HashSet<string> _alreadyFormattedTabs = new HashSet<string>();

    private IContainer components;
    private Panel pnlConnectionString;
    private GroupBox grpConnection;
    private Button btnConnect;
    private Label lblConnectionString;
    private ErrorProvider epValidation;
    private PictureBox picOk;
    private Panel pnlDatabases;
    private GroupBox grpDatabases;
    private CheckedListBox lstDatabases;
    private Panel pnlOptions;
    private GroupBox grpSearchOptions;
    private CheckBox chkSchemaSearch;
    private TextBox txtTo;
    private Label lblTo;
    private TextBox txtFrom;
    private Label lblFrom;
    private Button btnSearch;
    private Panel pnlSearchOptions;
    private Panel pnlAdvancedOptions;
    private CheckBox chkForceStringSearch;
    private StatusStrip statusBar;
    private ToolStripProgressBar statusProgress;
    private ToolStripStatusLabel statusLabel;
    private GroupBox grpAdvancedOptions;
    private Label lblIgnoreMaxTableRows;
    private Label lblMaxColumnLength;
    private Label lblDataType;
    private CheckBox chkPrimaryKeySearch;
    private TextBox txtExcludeTableNames;
    private Label label2;
    private TextBox txtMatchTableNames;
    private Label label1;
    private Panel pnlResults;
    private GroupBox grpResults;
    private MaskedTextBox txtMaxColumnLength;
    private MaskedTextBox txtIgnoreMaxTableRows;
    private DataGridView grdMatches;
    private Panel pnlExport;
    private Button btnExportText;
    private SaveFileDialog saveDialog;
    private Button btnClearCache;
    private TextBox txtMatchColumnNames;
    private Label label3;
    private TabControl tabResults;
    private TabPage tabMatches;
    private MaskedTextBox txtTopResult;
    private Label label4;
    private Button btnExportToExcel;
    private Button btnCancel;
    private ToolTip tip;
    private Button btnReset;
    private MenuStrip menuBar;
    private ToolStripMenuItem fileToolStripMenuItem;
    private ToolStripMenuItem helpToolStripMenuItem;
    private ToolStripMenuItem aboutToolStripMenuItem;
    private ToolStripMenuItem enterRegistrationCodeToolStripMenuItem;
    private ToolStripMenuItem helpToolStripMenuItem1;
    private ToolStripMenuItem exitToolStripMenuItem;
    private ComboBox cboConnectionName;
    private TextBox txtToDate;
    private TextBox txtFromDate;
    private Label label6;
    private Label label5;
    private Panel pnlDatabaseList;
    private Panel pnlDatabaseButtons;
    private Button btnSelectAllDatabases;
    private Button btnSelectNoneDatabases;
    private Button btnAddConnection;
    private Button btnDelete;
    private ContextMenuStrip contextMenuStrip;
    private ToolStripMenuItem loadAllParentsToolStripMenuItem;
    private ToolStripMenuItem loadParentForSelectedRowsToolStripMenuItem;
    private ToolStripMenuItem loadChildrenForAllRowsToolStripMenuItem;
    private ToolStripMenuItem loadChildrenForSelectedRowsToolStripMenuItem;
    private ToolStripMenuItem copyToolStripMenuItem;
    private Button btnOpenSearchLog;

    /// <summary>
    /// Only builds the controls; configuration, tooltips and the licence check wait for
    /// frmMain_Load, when the window handle exists for dialogs.
    /// </summary>
    public frmMain()
    {
      InitializeComponent();
    }

    private void InitializeVariables()
    {
      // Overrides the designer's "Search Database" title with the full four-part version.
      Text = "Database Searcher Version " + Assembly.GetExecutingAssembly().GetName().Version;

      _version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
      _productCode = "DBSCH-V" + _version;
      _productName = "Database Searcher";
      _webSite = "https://tortaliasoftware.example/products/search-sql-server-database";
      _formCaption = _productName + " " + _version + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor;
      _companyName = "Tortalia Software";
      _trialDays = 30;
      GuiException.ProgramName = "Database Searcher";
    }

    /// <summary>
    /// Hover help for each input; the texts describe the % wildcard and the "0 means unlimited"
    /// convention the search logic is given.
    /// </summary>
    private void InitializeTooltips()
    {
      tip.SetToolTip(cboConnectionName, ".NET SQL Server Connection String");
      tip.SetToolTip(txtFrom, "Search by a string, integer, real number, or date and time.  Use % for partial matching. Example: %hotmail.com%");
      tip.SetToolTip(txtTo, "The end of the range for an integer, real number, or date and time");
      tip.SetToolTip(txtFromDate, "Enter the from date. You can also specifiy the time");
      tip.SetToolTip(txtToDate, "Enter the to date. You can also specify the time");
      tip.SetToolTip(lstDatabases, "A list of databases on the server");
      tip.SetToolTip(chkSchemaSearch, "Search the schema instead of the data");
      tip.SetToolTip(chkPrimaryKeySearch, "When searching by an integer it will only match the primary key of a table");
      tip.SetToolTip(chkForceStringSearch, "Look for numbers or dates in varchar or char columns");
      tip.SetToolTip(txtIgnoreMaxTableRows, "Do not search tables with more than this many rows. Enter 0 for unlimited.");
      tip.SetToolTip(txtMaxColumnLength, "Do not search columns with a length greater than this. Enter 0 for unlimited.");
      tip.SetToolTip(txtMatchTableNames, "Comma delimited list of tables to search. Can use % for partial matching. Example: Cust%");
      tip.SetToolTip(txtExcludeTableNames, "Comma delimited list of tables to exclude. Can use % for partial matching. Example: Cust%");
      tip.SetToolTip(txtTopResult, "The maximum rows to match per table");
      tip.SetToolTip(txtMatchColumnNames, "Comma delimited list of columns to include. Can use % for partial matching. Example: %_id, %_uid");
      tip.SetToolTip(btnConnect, "Open and close the connection to test it");
      tip.SetToolTip(btnCancel, "Cancel the search operation");
      tip.SetToolTip(btnClearCache, "Clear the local schema cache");
      tip.SetToolTip(btnExportText, "Copy the matched SQL to the clipboard");
      tip.SetToolTip(btnExportToExcel, "Export all the results to Excel");
    }

    /// <summary>
    /// Rebuilds the connection list and restores the last form values from the saved configuration;
    /// any failure is shown through GuiException and leaves the form partly filled.
    /// </summary>
    private void LoadConfig()
    {
      try
      {
        _config = _configLogic.LoadConfig();

        // Names are sorted here, and the combo box also has Sorted set, so the order is
        // alphabetical either way.
        var connections = (from o in _config.Connections
                           select o.ConnectionName).OrderBy(o => o).ToArray();

        // Cleared so no stale data-type text remains before the restored search term recomputes
        // it.
        lblDataType.Text = string.Empty;
        cboConnectionName.Items.Clear();
        if (connections.Any())
          cboConnectionName.Items.AddRange(connections);


        // Assigning Text on this drop-down-list combo selects the matching item, which fires
        // SelectedIndexChanged and so NoConnection; panels stay hidden until Connect is pressed.
        if (!string.IsNullOrEmpty(_config.selectedConnectionName))
        {
          cboConnectionName.Text = _config.selectedConnectionName;
        }

        // Setting txtFrom first fires TextChanged and SetupSearchOptions, which may copy From into
        // To; txtTo is assigned afterwards, so the saved To value wins.
        txtFrom.Text = _config.txtFrom;
        txtTo.Text = _config.txtTo;
        txtFromDate.Text = _config.txtFromDate;
        txtToDate.Text = _config.txtToDate;
        txtExcludeTableNames.Text = _config.txtExcludeTableNames;
        txtMatchTableNames.Text = _config.txtMatchTableNames;
        txtMatchColumnNames.Text = _config.txtMatchColumnNames;
        txtMaxColumnLength.Text = _config.txtMaxColumnLength;
        txtIgnoreMaxTableRows.Text = _config.txtIgnoreMaxTableRows;
        txtTopResult.Text = _config.txtTopResult;
        chkForceStringSearch.Checked = _config.chkForceStringSearch;
        chkPrimaryKeySearch.Checked = _config.chkPrimaryKeySearch;
        chkSchemaSearch.Checked = _config.chkSchemaSearch;
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }

    /// <summary>
    /// Copies every input back into _config and writes it. It runs after a good connection, before
    /// each search, after adding or deleting a connection, and on close.
    /// </summary>
    private void SaveConfig()
    {
      try
      {
        ConfigLogic logic = new ConfigLogic();
        _config.selectedConnectionName = cboConnectionName.Text;
        _config.txtFrom = txtFrom.Text;
        _config.txtTo = txtTo.Text;
        _config.txtFromDate = txtFromDate.Text;
        _config.txtToDate = txtToDate.Text;
        _config.txtExcludeTableNames = txtExcludeTableNames.Text;
        _config.txtMatchTableNames = txtMatchTableNames.Text;
        _config.txtMatchColumnNames = txtMatchColumnNames.Text;
        _config.txtMaxColumnLength = txtMaxColumnLength.Text;
        _config.txtIgnoreMaxTableRows = txtIgnoreMaxTableRows.Text;
        _config.txtTopResult = txtTopResult.Text;
        _config.chkForceStringSearch = chkForceStringSearch.Checked;
        _config.chkPrimaryKeySearch = chkPrimaryKeySearch.Checked;
        _config.chkSchemaSearch = chkSchemaSearch.Checked;


        // The stored database selection is replaced only when something is checked. NoConnection
        // empties the list, so closing or saving while disconnected keeps the last saved choice
        // instead of wiping it.
        if (lstDatabases.CheckedItems.Count > 0)
        {
          var selectedConnection = GetCurrentlySelectedConnectionEntity();
          if (selectedConnection != null)
          {
            selectedConnection.SelectedDatabases.Clear();
            foreach (var db in lstDatabases.CheckedItems)
            {
              selectedConnection.SelectedDatabases.Add(db.ToString());
            }
          }
        }
        // Writes the whole configuration, including connections added or removed in memory since
        // the last save.
        logic.SaveConfig(_config);
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }

    /// <summary>
    /// Tests the selected connection; an empty error string means success and leads to
    /// ConnectionGood, anything else hides the panels and shows the message beside the combo box.
    /// </summary>
    private void btnConnect_Click(object sender, EventArgs e)
    {
      ClearResults();
      ConnectionEntity entity = GetCurrentlySelectedConnectionEntity();
      if (entity == null)
      {
        GuiUtility.MessageBoxOk("Please select a connection", "No connection");
        return;
      }

      string error = DatabaseCommon.ConnectTest(entity);

      if (string.IsNullOrEmpty(error))
      {
        ConnectionGood();
      }
      else
      {
        NoConnection();
        epValidation.SetError(cboConnectionName, error);
      }
    }

    /// <summary>
    /// Looks up the connection whose name exactly matches the combo text (case-sensitive ==);
    /// returns null when nothing is selected or no entry has that name.
    /// </summary>
    private ConnectionEntity GetCurrentlySelectedConnectionEntity()
    {
      if (string.IsNullOrEmpty(cboConnectionName.Text))
        return null;

      return _config.Connections.FirstOrDefault(o => o.ConnectionName == cboConnectionName.Text);
    }

    /// <summary>
    /// Drops every earlier result: a fresh SearchParms, an empty Matches grid, zero progress and
    /// only the Matches tab left.
    /// </summary>
    private void ClearResults()
    {
      _searchParms = new SearchParms();
      grdMatches.DataSource = new List<SearchResult>();
      statusProgress.Value = 0;
      RemoveTableTabs();
      statusLabel.Text = "Ready";

    }

    private void RemoveTableTabs()
    {
      // Counts down to index 1, so tab 0 ("Matches") always stays, and each removal never shifts a
      // tab still to be visited.
      for (int i = tabResults.TabCount - 1; i > 0; i--)
      {
        tabResults.TabPages.RemoveAt(i);
      }
      _alreadyFormattedTabs.Clear();
    }

    /// <summary>
    /// Fills the database list for the chosen connection, restores or infers which ones are
    /// checked, saves the choice and reveals the search panels.
    /// </summary>
    private void ConnectionGood()
    {
      try
      {
        Cursor.Current = Cursors.WaitCursor;
        epValidation.SetError(cboConnectionName, string.Empty);
        var currentConnection = GetCurrentlySelectedConnectionEntity();

        List<string> databases = DatabaseCommon.GetDatabaseList(currentConnection).OrderBy(o => o).ToList();

        DataHelper db = DatabaseCommon.DataHelperFactory(currentConnection);

        // Some providers list no databases, such as a file-based connection; the list then holds
        // the single database named in the connection string.
        if (!databases.Any())
          databases.Add(db.Provider.GetDatabaseNameFromConnectionString());

        lstDatabases.DataSource = databases;
        // Saved checks come first; the connection-string database is checked only when none of the
        // saved names exist in the new list.
        LoadDatabasesFromConfig();

        if (lstDatabases.CheckedItems.Count == 0)
        {
          //If they changed databases in the connection string, 
          //then check that database based on the connection
          string databaseName = db.Provider.GetDatabaseNameFromConnectionString();
          if (!string.IsNullOrEmpty(databaseName))
          {
            var i = lstDatabases.FindStringExact(databaseName);
            if (i >= 0)
              lstDatabases.SetItemChecked(i, true);

          }
        }

        //Scroll to the first checked database
        if (lstDatabases.CheckedItems.Count > 0)
        {
          // Scrolls so the first checked database is visible in a long list.
          lstDatabases.TopIndex = lstDatabases.FindStringExact(lstDatabases.CheckedItems[0].ToString());
        }

        // Persists the now-valid connection as the selected one.
        SaveConfig();

        picOk.Visible = true;
        pnlDatabases.Visible = true;
        pnlOptions.Visible = true;
        pnlResults.Visible = true;
        EnableDisableControls(false);
        Cursor.Current = Cursors.Default;
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }



    /// <summary>
    /// Locks the form during a search so only Cancel responds. Otherwise it re-enables everything,
    /// with both export buttons active only when the current SearchParms holds results.
    /// </summary>
    private void EnableDisableControls(bool isSearching)
    {
      btnExportText.Enabled = _searchParms.Results.Count > 0;
      btnExportToExcel.Enabled = _searchParms.Results.Count > 0;

      if (isSearching)
      {
        btnSearch.Enabled = false;
        btnCancel.Enabled = true;
        btnExportText.Enabled = false;
        btnExportToExcel.Enabled = false;
        btnConnect.Enabled = false;
        btnClearCache.Enabled = false;
        btnReset.Enabled = false;
        cboConnectionName.Enabled = false;
      }
      else
      {
        btnSearch.Enabled = true;
        btnCancel.Enabled = false;
        btnConnect.Enabled = true;
        btnClearCache.Enabled = true;
        btnReset.Enabled = true;
        cboConnectionName.Enabled = true;
        btnExportText.Enabled = (_searchParms.Results.Count > 0);
        btnExportToExcel.Enabled = (_searchParms.Results.Count > 0);
      }


    }

    /// <summary>
    /// Re-checks the databases stored for the selected connection; stored names no longer on the
    /// server have no index (-1) and are skipped.
    /// </summary>
    private void LoadDatabasesFromConfig()
    {
      try
      {
        var entity = GetCurrentlySelectedConnectionEntity();

        if (entity != null)
        {
          foreach (var db in entity.SelectedDatabases)
          {
            int i = lstDatabases.FindStringExact(db);
            if (i >= 0)
            {
              lstDatabases.SetItemChecked(i, true);
            }
          }
        }
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }

    /// <summary>
    /// Returns to the pre-connect state. Binding an empty list also empties CheckedItems, which
    /// SaveConfig relies on to leave the stored selection alone.
    /// </summary>
    private void NoConnection()
    {
      picOk.Visible = false;
      lstDatabases.DataSource = new List<string>();
      pnlDatabases.Visible = false;
      pnlOptions.Visible = false;
      pnlResults.Visible = false;
      EnableDisableControls(false);
    }

    /// <summary>
    /// Adds a connection in four steps: name, duplicate check, provider, connection-string dialog.
    /// Cancelling or leaving the input empty at any step returns without touching the
    /// configuration.
    /// </summary>
    private void btnAddConnection_Click(object sender, EventArgs e)
    {
      NoConnection();
      var connectionName = GuiUtility.InputBox("Enter the name of the connection", "Enter Connection Name", string.Empty);

      if (string.IsNullOrEmpty(connectionName))
        return;

      // Keeps prompting while the name matches an existing connection exactly; the comparison is
      // case-sensitive, so names differing only by case are accepted.
      while (_config.Connections.Any(o => o.ConnectionName == connectionName))
      {
        GuiUtility.MessageBoxExclamation("Connection name already exists, please enter a different name", "Conection Name Exists");
        connectionName = GuiUtility.InputBox("Enter the name of the connection", "Enter Connection Name", string.Empty);

        if (string.IsNullOrEmpty(connectionName))
          return;
      }

      string provider = SelectProvider();

      if (!string.IsNullOrEmpty(provider))
      {
        var connectionString = ShowConnectionDialog(provider);

        if (!string.IsNullOrEmpty(connectionString))
        {
          ConnectionEntity e1 = new ConnectionEntity();
          e1.ConnectionString = connectionString;
          e1.ConnectionName = connectionName;
          e1.ProviderType = provider;

          _config.Connections.Add(e1);
          // Adding to the combo and setting Text selects the new entry, which fires NoConnection;
          // the user still has to press Connect.
          cboConnectionName.Items.Add(connectionName);
          cboConnectionName.Text = connectionName;

          SaveConfig();
        }
      }
    }

    /// <summary>
    /// Offers the provider names from DatabaseCommon; returns null if the pick list is cancelled.
    /// </summary>
    private string SelectProvider()
    {
      PickListParameters parms = new PickListParameters();
      parms.List = DatabaseCommon.GetListOfProviders();
      parms.Caption = "Choose the database type";
      return ShowPickList(parms);
    }

    /// <summary>
    /// Shows the pick list modally; returns the chosen item on OK and null on any other result.
    /// </summary>
    public string ShowPickList(PickListParameters parms)
    {
      frmPickList dialog = new frmPickList(parms);
      DialogResult diaResult = dialog.ShowDialog(this);

      if (diaResult == DialogResult.OK)
      {
        return dialog.SelectedItem;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Runs the connection dialog for the chosen provider and returns the built connection string,
    /// or null if the dialog is not confirmed with OK.
    /// </summary>
    public string ShowConnectionDialog(string provider)
    {
      DatabaseLogic logic = new DatabaseLogic();
      var connectionStringProvider = GetConnectionDialog(provider);
      DialogResult result = logic.ShowForm(connectionStringProvider);

      if (result == DialogResult.OK)
      {
        return connectionStringProvider.ConnectionString;
      }

      return null;
    }

    /// <summary>
    /// Maps a provider name from the pick list to its connection-string builder. The names must
    /// match the case labels exactly, and any other name throws.
    /// </summary>
    private BaseConnectionStringProvider GetConnectionDialog(string databaseType)
    {
      BaseConnectionStringProvider csp;

      switch (databaseType)
      {
        // This provider's builder is opened with its user name, password and server fields already
        // filled in.
        case "Firebird":
          csp = new FirebirdConnectionStringProvider();
          csp.SetValue(DataKey.UserName, "SYSDBA");
          csp.SetValue(DataKey.Password, "masterkey");
          csp.SetValue(DataKey.ServerName, "localhost");
          break;
        case "MS Access":
          csp = new MicrosoftAccessOle12ConnectionStringProvider();
          break;
        case "MySQL":
          csp = new MySqlNetConnectionStringProvider();
          break;
        case "Oracle":
          csp = new OracleNetConnectionStringProvider();
          break;
        case "PostgreSql":
          csp = new PostgreSqlDotConnectConnectionStringProvider();
          break;
        case "SqLite":
          csp = new SqliteConnectionStringProvider();
          break;
        case "SQL Server":
          csp = new SqlServerNetConnectionStringProvider();
          break;
        case "VistaDB Version 5":
          csp = new VistaDb5ConnectionStringProvider();
          break;
        case "VistaDB Version 6":
          csp = new VistaDb6ConnectionStringProvider();
          break;

        default:
          throw new Exception("Invalid Provider: " + databaseType);

      }
      // Applied to every provider before the dialog is shown.
      csp.CreateDatabaseMode = false;
      return csp;
    }


    /// <summary>
    /// Any change of connection hides the database, option and result panels until the new one is
    /// tested with Connect.
    /// </summary>
    private void cboConnectionName_SelectedIndexChanged(object sender, EventArgs e)
    {
      NoConnection();
    }

    /// <summary>
    /// Removes the selected connection after confirmation, then saves and reloads so the combo box
    /// is rebuilt from the remaining connections.
    /// </summary>
    private void btnDelete_Click(object sender, EventArgs e)
    {

      if (GuiUtility.MessageBoxYesNo("Delete this connection?", "Delete connection?") == DialogResult.Yes)
      {
        ConnectionEntity entity = GetCurrentlySelectedConnectionEntity();
        if (entity != null)
        {

          NoConnection();

          _config.Connections.Remove(entity);
          // Cleared before SaveConfig, which then copies the combo text into the same field.
          _config.selectedConnectionName = "";

          SaveConfig();
          LoadConfig();

        }
      }
    }

    /// <summary>
    /// Runs a search in a fixed order: validate, clear old results, lock the form, save settings,
    /// build SearchParms, search, then bind the summary grid and build one tab per table. The
    /// finally block always unchecks databases that failed and unlocks the form.
    /// </summary>
    private void btnSearch_Click(object sender, EventArgs e)
    {
      try
      {
        if (!ValidateForm())
          return;

        Cursor.Current = Cursors.WaitCursor;
        ClearResults();

        EnableDisableControls(true);
        SaveConfig();
        SetupSearchParameters();

        SearchLogic logic = new SearchLogic();
        logic.SearchDatabases(_searchParms);

        // Rebinding through an empty list makes the grid rebuild its rows from Results, even if
        // the search had already bound that same list through the Grid it was given.
        grdMatches.DataSource = new List<SearchResult>();
        grdMatches.DataSource = _searchParms.Results;

        HighlightErrors();
        PopulateTableTabs();

        // Cancelled is set by btnCancel_Click on the same SearchParms instance; the status bar
        // then shows "Cancelled" and the progress resets.
        if (_searchParms.Cancelled)
        {
          statusLabel.Text = "Cancelled";
          statusProgress.ProgressBar.Value = 0;
        }
      }
      catch (SqlException ex)
      {
        GuiException.HandleException(ex, ex.Sql);
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
      finally
      {
        UncheckInvalidDatabases();
        EnableDisableControls(false);
        Cursor.Current = Cursors.Default;
      }

    }

    /// <summary>
    /// Warns once, listing every database the last operation could not connect to, and unchecks
    /// each one so the next search skips it.
    /// </summary>
    private void UncheckInvalidDatabases()
    {
      if (_searchParms.InvalidDatabases.Count > 0)
      {
        var s = "These databases could not be connected to and were unchecked: " + string.Join(",", _searchParms.InvalidDatabases.ToArray());

        MessageBox.Show(this, s, "Problem connecting", MessageBoxButtons.OK, MessageBoxIcon.Warning);

        foreach (var db in _searchParms.InvalidDatabases)
        {
          int i = lstDatabases.FindStringExact(db);
          lstDatabases.SetItemChecked(i, false);
        }
      }
    }

    /// <summary>
    /// Checks every rule and collects all errors on the ErrorProvider before returning, so the user
    /// sees every problem at once; returns true only when none failed.
    /// </summary>
    private bool ValidateForm()
    {
      epValidation.Clear();
      bool success = true;

      if (lstDatabases.CheckedItems.Count <= 0)
      {
        success = false;
        epValidation.SetError(lstDatabases, "Choose at least one database");
      }

      if (string.IsNullOrEmpty(txtFrom.Text))
      {
        success = false;
        epValidation.SetError(txtFrom, "Please enter a search term");
      }

      // From and To must resolve to the same data type. For example, From "10" and To "abc" give
      // Integer and a different type, so To is flagged.
      if (!string.IsNullOrEmpty(txtTo.Text) && DatabaseCommon.DetermineSearchDataType(chkForceStringSearch.Checked, txtFrom.Text) != DatabaseCommon.DetermineSearchDataType(chkForceStringSearch.Checked, txtTo.Text))
      {
        success = false;
        epValidation.SetError(txtTo, "The data type for the To Search Term must match the From Search");
      }
      else if (!string.IsNullOrEmpty(txtTo.Text))
      {
        // Reached only when both terms share a type; String and GUID ranges have no order check.
        // For example, From "10" and To "5" are both Integer, and since 5 < 10 the To field is
        // flagged.
        switch (DatabaseCommon.DetermineSearchDataType(chkForceStringSearch.Checked, txtFrom.Text))
        {

          case SearchDataType.Date:
            if (Convert.ToDateTime(txtTo.Text) < Convert.ToDateTime(txtFrom.Text))
            {
              success = false;
              epValidation.SetError(txtTo, "The To Search Term must be after the From Search Term");
            }
            break;
          case SearchDataType.Integer:
            if (Convert.ToInt64(txtTo.Text) < Convert.ToInt64(txtFrom.Text))
            {
              success = false;
              epValidation.SetError(txtTo, "The To Search Term must be after the From Search Term");
            }
            break;
          case SearchDataType.Real:
            if (Convert.ToDecimal(txtTo.Text) < Convert.ToDecimal(txtFrom.Text))
            {
              success = false;
              epValidation.SetError(txtTo, "The To Search Term must be after the From Search Term");
            }
            break;
        }


      }

      // The optional date filters are checked separately from the search term; an empty field is
      // allowed.
      if (!string.IsNullOrEmpty(txtFromDate.Text) && !StringUtil.IsDate(txtFromDate.Text))
      {
        success = false;
        epValidation.SetError(txtFromDate, "Invalid Date");
      }

      if (!string.IsNullOrEmpty(txtToDate.Text) && !StringUtil.IsDate(txtToDate.Text))
      {
        success = false;
        epValidation.SetError(txtToDate, "Invalid Date");
      }

      // IsDate guards both conversions, so an empty or invalid date skips the ordering check
      // instead of throwing.
      if (StringUtil.IsDate(txtFromDate.Text) && StringUtil.IsDate(txtToDate.Text) && Convert.ToDateTime(txtToDate.Text) < Convert.ToDateTime(txtFromDate.Text))
      {
        success = false;
        epValidation.SetError(txtToDate, "The To Date must be after the From Date");
      }
      return success;
    }

    /// <summary>
    /// Adds one tab with its own grid per result of a data search. Tabs follow the order of
    /// Results, which GetSearchResultForSelectedTab relies on when mapping a tab back to its
    /// result.
    /// </summary>
    private void PopulateTableTabs()
    {
      try
      {

        // Schema searches and empty result sets get no per-table tabs.
        if (_searchParms.Results.Count == 0 || _searchParms.SchemaSearch)
          return;

        foreach (var result in _searchParms.Results)
        {
          // The tab key drops spaces, while the header keeps them. For database "Sales" and table
          // "Order Items" the key is "SalesOrderItems" and the header is "Order Items", or
          // "Sales.Order Items" when more than one database is checked.
          var tabName = (result.DatabaseName + result.TableName).Replace(" ", "");

          var header = string.Empty;
          if (lstDatabases.CheckedItems.Count > 1)
          {
            header = result.DatabaseName + "." + result.TableName;
          }
          else
          {
            header = result.TableName;
          }
          tabResults.TabPages.Add(tabName, header);

          var gridView = new DataGridView();
          // New grids take their display settings from the Matches grid, so every tab looks the
          // same.
          CopyGridViewAttributes(grdMatches, gridView);
          tabResults.TabPages[tabName].Controls.Add(gridView);

          gridView.DataSource = result.TableResult;
          // Gives each table tab the parent/child/copy context menu; the Matches grid does not get
          // it.
          gridView.ContextMenuStrip = contextMenuStrip;
        }
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }

    }

    /// <summary>
    /// Copies only the designer's display settings (row editing, sizing, colours, read-only,
    /// docking) from the summary grid to a per-table grid.
    /// </summary>
    private void CopyGridViewAttributes(DataGridView fromGrid, DataGridView toGrid)
    {
      toGrid.AllowUserToAddRows = fromGrid.AllowUserToAddRows;
      toGrid.AllowUserToDeleteRows = fromGrid.AllowUserToDeleteRows;
      toGrid.AutoSizeColumnsMode = fromGrid.AutoSizeColumnsMode;
      toGrid.AutoSizeRowsMode = fromGrid.AutoSizeRowsMode;
      toGrid.BackgroundColor = fromGrid.BackgroundColor;
      toGrid.AlternatingRowsDefaultCellStyle = fromGrid.AlternatingRowsDefaultCellStyle;
      toGrid.ReadOnly = fromGrid.ReadOnly;
      toGrid.Dock = fromGrid.Dock;
    }

    /// <summary>
    /// Colours the last column of the summary grid red with white text when its value mentions
    /// "Timeout", so those rows stand out from the completed ones.
    /// </summary>
    private void HighlightErrors()
    {
      for (int r = 0; r < grdMatches.RowCount; r++)
      {
        DataGridViewCell c = grdMatches.Rows[r].Cells[grdMatches.ColumnCount - 1];
        if (c.Value.ToString().Contains("Timeout"))
        {
          c.Style.BackColor = Color.Red;
          c.Style.ForeColor = Color.White;

        }

      }
    }

    /// <summary>
    /// Builds a fresh SearchParms from the current controls and the selected connection. The status
    /// label, progress bar and grid are handed over so the search logic can report progress while
    /// it runs.
    /// </summary>
    private void SetupSearchParameters()
    {
      try
      {
        _searchParms = new SearchParms();
        _searchParms.Status = statusLabel;
        _searchParms.Progress = statusProgress;
        _searchParms.Grid = grdMatches;

        var entity = GetCurrentlySelectedConnectionEntity();

        _searchParms.Db = DatabaseCommon.DataHelperFactory(entity);
        _searchParms.ConnectionName = entity.ConnectionName;

        foreach (object item in lstDatabases.CheckedItems)
        {
          _searchParms.Databases.Add(item.ToString());
        }

        // Must follow the loop above, because SaveDatabasesToConfig copies _searchParms.Databases
        // into the stored connection.
        SaveDatabasesToConfig();

        _searchParms.FromSearchTerm = txtFrom.Text;
        _searchParms.ToSearchTerm = txtTo.Text;
        // The date filters are used only while their fields are enabled, so they are ignored for
        // schema and date searches, and only when they parse as dates.
        if (txtFromDate.Enabled && StringUtil.IsDate(txtFromDate.Text))
          _searchParms.FromDate = Convert.ToDateTime(txtFromDate.Text);
        if (txtToDate.Enabled && StringUtil.IsDate(txtToDate.Text))
          _searchParms.ToDate = Convert.ToDateTime(txtToDate.Text);
        _searchParms.ForceStringSearch = chkForceStringSearch.Checked;
        _searchParms.SchemaSearch = chkSchemaSearch.Checked;
        _searchParms.PrimaryKeysOnly = chkPrimaryKeySearch.Checked;

        // Numeric limits are copied only when the text is numeric; otherwise the SearchParms
        // defaults stay.
        if (StringUtil.IsNumeric(txtMaxColumnLength.Text))
          _searchParms.MaxColumnLength = Convert.ToInt32(txtMaxColumnLength.Text);

        if (StringUtil.IsNumeric(txtIgnoreMaxTableRows.Text))
          _searchParms.IgnoreMaxRows = Convert.ToInt32(txtIgnoreMaxTableRows.Text);


        if (StringUtil.IsNumeric(txtTopResult.Text))
          _searchParms.TopRows = Convert.ToInt32(txtTopResult.Text);

        // Filters split on commas and on spaces, with empty entries dropped. For example, "Cust%,
        // Order" becomes ["Cust%", "Order"], so a space also separates entries.
        _searchParms.TableIncludeFilter.AddRange((txtMatchTableNames.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToList());
        _searchParms.TableExcludeFilter.AddRange((txtExcludeTableNames.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToList());

        _searchParms.ColumnIncludeFilter.AddRange((txtMatchColumnNames.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToList());

      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }

    /// <summary>
    /// Makes the databases of the current search the stored selection for the selected connection,
    /// then writes the whole configuration.
    /// </summary>
    private void SaveDatabasesToConfig()
    {
      try
      {
        var entity = GetCurrentlySelectedConnectionEntity();

        if (entity != null)
        {
          entity.SelectedDatabases.Clear();

          foreach (string db in _searchParms.Databases)
          {
            entity.SelectedDatabases.Add(db);
          }
        }

        _configLogic.SaveConfig(_config);
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }

    /// <summary>
    /// Re-evaluates the search data type on every keystroke so the To and date fields follow what
    /// is typed.
    /// </summary>
    private void txtFrom_TextChanged(object sender, EventArgs e)
    {
      SetupSearchOptions();
    }

    /// <summary>
    /// Puts the search terms, then each result's row count as an SQL comment followed by its SQL,
    /// on the clipboard. Matches of 1 gives "-- 1 Row"; 3 gives "-- 3 Rows".
    /// </summary>
    private void btnExportText_Click(object sender, EventArgs e)
    {
      StringBuilder sb = new StringBuilder();

      sb.AppendLine("FromSearchTerm=" + _searchParms.FromSearchTerm);
      if (!string.IsNullOrEmpty(_searchParms.ToSearchTerm))
        sb.AppendLine("ToSearchTerm=" + _searchParms.ToSearchTerm);

      // The date lines are written only when the search actually applied a date filter, which
      // SetupSearchParameters decides.
      if (_searchParms.FromDate != null)
        sb.AppendLine($"FromDate={_searchParms.FromDate}");

      if (_searchParms.ToDate != null)
        sb.AppendLine($"ToDate={_searchParms.ToDate}");


      foreach (var result in _searchParms.Results)
      {
        if (result.Matches == 1)
        {
          sb.AppendFormat("-- {0} Row{1}", result.Matches, Environment.NewLine);
        }
        else
        {
          sb.AppendFormat("-- {0} Rows{1}", result.Matches, Environment.NewLine);
        }

        sb.AppendLine(result.SQL);
        sb.AppendLine();
      }

      if (sb.ToString().Length > 0)
      {
        Clipboard.SetText(sb.ToString());
      }
    }

    /// <summary>
    /// Empties the local schema cache, then clears results and reloads saved settings so the form
    /// matches the stored configuration.
    /// </summary>
    private void btnClearCache_Click(object sender, EventArgs e)
    {
      try
      {
        _cacheLogic.ClearCache();
        ClearResults();
        LoadConfig();
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }

    /// <summary>
    /// Switching schema search on or off changes which range fields apply.
    /// </summary>
    private void chkSchemaSearch_CheckedChanged(object sender, EventArgs e)
    {
      SetupSearchOptions();
    }

    /// <summary>
    /// Enables only the inputs that fit the current search. A schema search disables To and both
    /// dates. Otherwise the type of the From term decides: for example "42" is Integer, so To is
    /// enabled and set to "42" (a one-value range), the date filters are enabled, and the label
    /// reads "Search data types of Integer".
    /// </summary>
    private void SetupSearchOptions()
    {
      if (chkSchemaSearch.Checked)
      {
        lblDataType.Text = @"Schema Search";
        txtTo.Enabled = false;
        txtTo.Text = string.Empty;
        txtFromDate.Enabled = false;
        txtToDate.Enabled = false;
        return;
      }
      // Both date fields are disabled first, so a type outside the cases below still leaves them
      // in a known state until the check that follows.
      txtFromDate.Enabled = false;
      txtToDate.Enabled = false;

      var searchDataType = DatabaseCommon.DetermineSearchDataType(chkForceStringSearch.Checked, txtFrom.Text);
      switch (searchDataType)
      {
        case SearchDataType.Date:
        case SearchDataType.Integer:
        case SearchDataType.Real:
          txtTo.Enabled = true;
          txtTo.Text = txtFrom.Text;
          break;
        case SearchDataType.String:
        case SearchDataType.GUID:
          txtTo.Enabled = false;
          txtTo.Text = string.Empty;
          break;
      }

      // A date term is already a date range, so the separate date filters are turned off for it.
      if (searchDataType == SearchDataType.Date)
      {
        txtFromDate.Enabled = false;
        txtToDate.Enabled = false;
      }
      else
      {
        txtFromDate.Enabled = true;
        txtToDate.Enabled = true;
      }

      lblDataType.Text = @"Search data types of " + searchDataType;
    }

    /// <summary>
    /// Writes the current SearchParms to the .xlsx file chosen in the save dialog; cancelling the
    /// dialog does nothing.
    /// </summary>
    private void btnExportToExcel_Click(object sender, EventArgs e)
    {
      if (saveDialog.ShowDialog(this) == DialogResult.OK)
      {
        ExcelExportLogic logic = new ExcelExportLogic();
        logic.ExportToExcel(_searchParms, saveDialog.FileName);
      }
    }

    /// <summary>
    /// Only sets the flag on the current SearchParms; the running search reads it, and the caller
    /// reports "Cancelled" when it returns.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
      _searchParms.Cancelled = true;
    }

    /// <summary>
    /// Resets through CacheLogic, then clears results and reloads the configuration into the form.
    /// </summary>
    private void btnReset_Click(object sender, EventArgs e)
    {
      try
      {
        _cacheLogic.Reset();
        ClearResults();
        LoadConfig();
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }

    private void exitToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Runs a licence check before showing the About box, so its additional info reflects the
    /// current licence state.
    /// </summary>
    private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
      LicensingLibrary li = new LicensingLibrary(_productCode, _productName, _webSite, string.Empty, string.Empty);
      li.TrialDays = _trialDays;
      li.CheckLicense();
      TortaliaSoftware.Common.Gui.frmAbout form = new TortaliaSoftware.Common.Gui.frmAbout(_productName, _formCaption, _companyName, _webSite, "sales@altavik.example", "support@altavik.example", li.AdditionalInfo);
      form.ShowDialog(this);
    }

    /// <summary>
    /// Opens the registration dialog with a licensing object built from the same product fields as
    /// at startup.
    /// </summary>
    private void enterRegistrationCodeToolStripMenuItem_Click(object sender, EventArgs e)
    {
      LicensingLibrary li = new LicensingLibrary(_productCode, _productName, _webSite, string.Empty, string.Empty);
      li.TrialDays = _trialDays;
      frmRegistration reg = new TortaliaSoftware.Common.Gui.frmRegistration((ILicenseInterface)li);
      reg.ShowDialog(this);
    }

    /// <summary>
    /// Looks for the help file next to the executable, then in the current directory, then in the
    /// executable's parent directory, and opens the first one found. If none exist, all three paths
    /// are listed in a warning.
    /// </summary>
    private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
    {
      try
      {
        //Help in the folder of the executable
        string helpFile = FileUtil.PathSlash(FileUtil.ExtractPath(Assembly.GetExecutingAssembly().Location)) + "DatabaseSearcher-Help.chm";

        //Help in the current directory
        string currentDirectoryHelpFile = FileUtil.PathSlash(FileUtil.GetCurrentDirectory()) + "DatabaseSearcher-Help.chm";

        //Help in the parent directory of the executable
        string parentDirectoryHelpFile = FileUtil.PathSlash(FileUtil.GetParentDirectory(helpFile)) + "DatabaseSearcher-Help.chm";

        if (File.Exists(helpFile))
        {
          ProcessUtil.Shell(helpFile, string.Empty, ProcessWindowStyle.Maximized, false);
        }
        else if (File.Exists(currentDirectoryHelpFile))
        {
          ProcessUtil.Shell(currentDirectoryHelpFile, string.Empty, ProcessWindowStyle.Maximized, false);
        }
        else if (File.Exists(parentDirectoryHelpFile))
        {
          ProcessUtil.Shell(parentDirectoryHelpFile, string.Empty, ProcessWindowStyle.Maximized, false);
        }
        else
        {
          MessageBox.Show("Unable to find help file in any of these paths: " + helpFile + " or " + currentDirectoryHelpFile + " or " + parentDirectoryHelpFile,
          "Unable to find help file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }

    /// <summary>
    /// Startup order matters: the product fields and config must exist before tooltips, the
    /// hidden-panel state and the licence check. Expired cache entries are dropped before any
    /// connection is used.
    /// </summary>
    private void frmMain_Load(object sender, EventArgs e)
    {
      try
      {
        InitializeVariables();
        LoadConfig();
        InitializeTooltips();
        NoConnection();
        _cacheLogic.ExpireCache();

        // With a debugger attached, the licence check is skipped and trial mode is cleared.
        if (Debugger.IsAttached)
        {
          _trialMode = false;
          return;
        }

        LicensingLibrary lib = new LicensingLibrary(_productCode, _productName, _webSite, string.Empty, string.Empty);
        lib.TrialDays = _trialDays;
        lib.CheckLicense();

        // An unlicensed user sees the nag dialog; if the licence still does not check out
        // afterwards, the application is asked to exit.
        if (!lib.LicensedUser)
        {
          frmNag frm = new TortaliaSoftware.Common.Gui.frmNag((ILicenseInterface)lib, "https://tortaliasoftware.example/products/search-sql-server-database");
          frm.ShowDialog(this);
          if (!lib.CheckLicense())
          {
            Application.Exit();
          }

          if (lib.LicensedUser)
          {
            _trialMode = false;
          }
        }
        else
        {
          _trialMode = false;
        }
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
    }

    /// <summary>
    /// Saves the form values on close; the database selection is kept only if something is still
    /// checked.
    /// </summary>
    private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
    {
      SaveConfig();
    }

    private void cboConnectionString_Leave(object sender, EventArgs e)
    {
      if (cboConnectionName.FindStringExact(cboConnectionName.Text) < 0)
      {
        cboConnectionName.Items.Add(cboConnectionName.Text);
      }
    }

    private void cboConnectionString_SelectedIndexChanged(object sender, EventArgs e)
    {
      NoConnection();
    }

    private void cboConnectionString_TextChanged(object sender, EventArgs e)
    {
      NoConnection();
    }

    /// <summary>
    /// During a search the form shows a wait cursor; over an enabled Cancel button the normal
    /// cursor is shown so the button looks clickable.
    /// </summary>
    private void btnCancel_MouseHover(object sender, EventArgs e)
    {
      if (btnCancel.Enabled)
        Cursor.Current = Cursors.Default;

    }

    /// <summary>
    /// Restores the wait cursor when the pointer leaves the enabled Cancel button.
    /// </summary>
    private void btnCancel_MouseLeave(object sender, EventArgs e)
    {
      if (btnCancel.Enabled)
        Cursor.Current = Cursors.WaitCursor;
    }

    /// <summary>
    /// Forcing string search changes how the From term is typed, so the range fields are
    /// recomputed.
    /// </summary>
    private void chkForceStringSearch_CheckedChanged(object sender, EventArgs e)
    {
      SetupSearchOptions();
    }

    private void btnSelectAllDatabases_Click(object sender, EventArgs e)
    {
      for (int i = 0; i < lstDatabases.Items.Count; i++)
      {
        lstDatabases.SetItemChecked(i, true);
      }
    }

    private void btnSelectNoneDatabases_Click(object sender, EventArgs e)
    {
      for (int i = 0; i < lstDatabases.Items.Count; i++)
      {
        lstDatabases.SetItemChecked(i, false);
      }
    }

    /// <summary>
    /// Highlights matches the first time a table tab is opened while no search is running. The
    /// Matches tab and tabs already in _alreadyFormattedTabs are skipped.
    /// </summary>
    private void tabResults_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (!btnSearch.Enabled)
        return;

      var header = tabResults.TabPages[tabResults.SelectedIndex].Text;

      if (header == "Matches" || _alreadyFormattedTabs.Contains(header))
        return;

      HighlightCellMatches();

      if (_alreadyFormattedTabs.Contains(header))
        return;

      _alreadyFormattedTabs.Add(header);
    }

    /// <summary>
    /// Paints yellow every cell on the selected tab's grid that CellSearchMatch accepts; a tab
    /// without a grid is ignored.
    /// </summary>
    private void HighlightCellMatches()
    {
      //Get the DataGridView on the selected tab
      var gridView = tabResults.TabPages[tabResults.SelectedIndex].Controls.OfType<DataGridView>().FirstOrDefault();

      if (gridView == null)
        return;

      for (int r = 0; r < gridView.RowCount; r++)
      {
        for (int c = 0; c < gridView.ColumnCount; c++)
        {
          var cell = gridView.Rows[r].Cells[c];
          if (CellSearchMatch(cell))
            cell.Style.BackColor = Color.Yellow;
        }
      }
    }

    /// <summary>
    /// Decides whether one cell value matches the current search, using the same type rules as the
    /// search. Matching is case-insensitive, and a null or empty cell never matches.
    /// </summary>
    private bool CellSearchMatch(DataGridViewCell cell)
    {
      string stringValue = (cell.Value ?? string.Empty).ToString().ToLower();
      string fromSearch = txtFrom.Text.ToLower();
      // With no To term, the range collapses to the From value.
      string toSearch = string.IsNullOrEmpty(txtTo.Text) ? fromSearch : txtTo.Text;

      if (string.IsNullOrEmpty(stringValue))
        return false;

      var dataType = DatabaseCommon.DetermineSearchDataType(chkForceStringSearch.Checked, txtFrom.Text);

      switch (dataType)
      {
        case SearchDataType.String:
          if (fromSearch.StartsWith("%") && fromSearch.EndsWith("%"))
            return stringValue.Contains(fromSearch.Replace("%", string.Empty));
          if (fromSearch.StartsWith("%"))
            return stringValue.EndsWith(fromSearch.Replace("%", string.Empty));
          if (fromSearch.EndsWith("%"))
            return stringValue.StartsWith(fromSearch.Replace("%", string.Empty));

          return stringValue == fromSearch;

        case SearchDataType.Integer:
          if (!StringUtil.IsNumeric(stringValue))
            return false;
          // Without a range, integers compare as text; with one, the bounds are inclusive. From 10
          // and To 20 accept "15" and "20" and reject "21".
          if (fromSearch == toSearch)
            return (stringValue == fromSearch);

          var fromNumber = (long)ConvertUtil.ChangeType(fromSearch, typeof(long));
          var toNumber = (long)ConvertUtil.ChangeType(toSearch, typeof(long));
          var valueNumber = (long)ConvertUtil.ChangeType(stringValue, typeof(long));

          return (valueNumber >= fromNumber && valueNumber <= toNumber);

        // Same as integers but parsed as decimal, so From 1.5 and To 2.5 accept "2.25".
        case SearchDataType.Real:
          if (!StringUtil.IsDecimal(stringValue))
            return false;

          if (fromSearch == toSearch)
            return (stringValue == fromSearch);

          var fromDecimal = (decimal)ConvertUtil.ChangeType(fromSearch, typeof(decimal));
          var toDecimal = (decimal)ConvertUtil.ChangeType(toSearch, typeof(decimal));
          var valueDecimal = (decimal)ConvertUtil.ChangeType(stringValue, typeof(decimal));

          return (valueDecimal >= fromDecimal && valueDecimal <= toDecimal);

        // Dates always compare as an inclusive range; with no To term both bounds equal the From
        // value.
        case SearchDataType.Date:
          if (!StringUtil.IsDate(stringValue))
            return false;

          DateTime fromDate = (DateTime)ConvertUtil.ChangeType(fromSearch, typeof(DateTime));
          DateTime toDate = (DateTime)ConvertUtil.ChangeType(toSearch, typeof(DateTime));
          DateTime valueDate = (DateTime)ConvertUtil.ChangeType(stringValue, typeof(DateTime));
          return (valueDate >= fromDate && valueDate <= toDate);
      }
      return false;
    }

    /// <summary>
    /// Loads the parent rows of every row on the current table tab, up to IN_CLAUSE_MAX, through
    /// the same steps as btnSearch_Click. The selection is captured before ClearResults, because
    /// clearing replaces _searchParms and removes the tab whose grid is read.
    /// </summary>
    private void loadAllParentsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        if (!ValidateForm())
          return;

        var grid = GetCurrentDataGridView();
        var result = GetSearchResultForSelectedTab();

        // Only a warning: the load continues with the first IN_CLAUSE_MAX rows that GetAllRows
        // returns.
        if (grid.RowCount > IN_CLAUSE_MAX)
        {
          var message = string.Format("A maximum of {0} parents will be loaded", IN_CLAUSE_MAX);
          GuiUtility.MessageBoxExclamation(message, "Over maximum");
        }

        var rows = GetAllRows(grid);

        Cursor.Current = Cursors.WaitCursor;
        ClearResults();

        EnableDisableControls(true);
        SaveConfig();
        SetupSearchParameters();
        // Attached after SetupSearchParameters, because that call creates a new SearchParms and
        // would discard anything set earlier.
        _searchParms.SelectedDatabase = result.DatabaseName;
        _searchParms.SelectedTable = result.Table;
        _searchParms.SelectedRows = rows;
        _searchParms.SelectedSearchResult = result;

        SearchLogic logic = new SearchLogic();
        logic.LoadParents(_searchParms);

        grdMatches.DataSource = new List<SearchResult>();
        grdMatches.DataSource = _searchParms.Results;

        HighlightErrors();
        PopulateTableTabs();

        if (_searchParms.Cancelled)
        {
          // Recorded in the process log as well, so the search log opened later shows the load was
          // cancelled.
          _searchParms.ProcessLog.AppendLine("The database search was cancelled.");
          statusLabel.Text = @"Cancelled";
          statusProgress.ProgressBar.Value = 0;
        }
      }
      catch (SqlException ex)
      {
        GuiException.HandleException(ex, ex.Sql);
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
      finally
      {
        UncheckInvalidDatabases();
        EnableDisableControls(false);
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>
    /// Loads the child rows for every row on the current table tab, using the same
    /// capture-then-clear order as the parent load.
    /// </summary>
    private void loadChildrenForAllRowsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        if (!ValidateForm())
          return;

        var grid = GetCurrentDataGridView();
        var result = GetSearchResultForSelectedTab();

        if (grid.RowCount > IN_CLAUSE_MAX)
        {
          var message = string.Format("A maximum of {0} children will be loaded", IN_CLAUSE_MAX);
          GuiUtility.MessageBoxExclamation(message, "Over maximum");
        }

        var rows = GetAllRows(grid);

        Cursor.Current = Cursors.WaitCursor;
        ClearResults();

        EnableDisableControls(true);
        SaveConfig();
        SetupSearchParameters();
        _searchParms.SelectedDatabase = result.DatabaseName;
        _searchParms.SelectedTable = result.Table;
        _searchParms.SelectedRows = rows;
        _searchParms.SelectedSearchResult = result;

        SearchLogic logic = new SearchLogic();
        logic.LoadChildrenByParents(_searchParms);

        grdMatches.DataSource = new List<SearchResult>();
        grdMatches.DataSource = _searchParms.Results;

        HighlightErrors();
        PopulateTableTabs();

        if (_searchParms.Cancelled)
        {
          _searchParms.ProcessLog.AppendLine("The database search was cancelled.");
          statusLabel.Text = @"Cancelled";
          statusProgress.ProgressBar.Value = 0;
        }
      }
      catch (SqlException ex)
      {
        GuiException.HandleException(ex, ex.Sql);
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
      finally
      {
        UncheckInvalidDatabases();
        EnableDisableControls(false);
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>
    /// Loads the child rows for the selected rows only. With nothing selected, it stops before
    /// clearing the current results.
    /// </summary>
    private void loadChildrenForSelectedRowsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        if (!ValidateForm())
          return;

        var grid = GetCurrentDataGridView();
        var result = GetSearchResultForSelectedTab();

        if (grid.SelectedRows.Count > IN_CLAUSE_MAX)
        {
          var message = string.Format("A maximum of {0} children will be loaded", IN_CLAUSE_MAX);
          GuiUtility.MessageBoxExclamation(message, "Over maximum");
        }

        var rows = GetSelectedRows(grid);

        if (rows.Count == 0)
        {
          GuiUtility.MessageBoxOk("Please select at least one row", "Please select row(s)");
          return;
        }

        Cursor.Current = Cursors.WaitCursor;
        ClearResults();

        EnableDisableControls(true);
        SaveConfig();
        SetupSearchParameters();
        _searchParms.SelectedDatabase = result.DatabaseName;
        _searchParms.SelectedTable = result.Table;
        _searchParms.SelectedRows = rows;
        _searchParms.SelectedSearchResult = result;

        SearchLogic logic = new SearchLogic();
        logic.LoadChildrenByParents(_searchParms);

        grdMatches.DataSource = new List<SearchResult>();
        grdMatches.DataSource = _searchParms.Results;

        HighlightErrors();
        PopulateTableTabs();

        if (_searchParms.Cancelled)
        {
          _searchParms.ProcessLog.AppendLine("The database search was cancelled.");
          statusLabel.Text = @"Cancelled";
          statusProgress.ProgressBar.Value = 0;
        }
      }
      catch (SqlException ex)
      {
        GuiException.HandleException(ex, ex.Sql);
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
      finally
      {
        UncheckInvalidDatabases();
        EnableDisableControls(false);
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>
    /// Returns the row indices 0, 1, 2 … of the grid, capped at IN_CLAUSE_MAX. For example, 1500
    /// rows give 0 to 999.
    /// </summary>
    private List<int> GetAllRows(DataGridView dataGridView)
    {
      List<int> list = new List<int>();

      for (int r = 0; r < dataGridView.Rows.Count; r++)
      {
        list.Add(r);
        if (list.Count >= IN_CLAUSE_MAX)
          break;
      }
      return list;
    }

    /// <summary>
    /// Prefers whole selected rows; if none exist, it takes every row containing at least one
    /// selected cell. Each row is counted once, and both paths stop at IN_CLAUSE_MAX.
    /// </summary>
    public List<int> GetSelectedRows(DataGridView dataGridView)
    {
      List<int> list = new List<int>();
      //Check for selected rows
      if (dataGridView.SelectedRows.Count > 0)
      {
        for (int r = 0; r < dataGridView.Rows.Count; r++)
        {
          if (dataGridView.Rows[r].Selected)
          {
            list.Add(r);
          }

          if (list.Count >= IN_CLAUSE_MAX)
            break;
        }
      }

      if (list.Count > 0)
        return list;

      //Check for cells that are selected and use the rows
      for (int r = 0; r < dataGridView.Rows.Count; r++)
      {
        for (int c = 0; c < dataGridView.Rows[r].Cells.Count; c++)
        {
          if (dataGridView.Rows[r].Cells[c].Selected)
          {
            list.Add(r);
            // One selected cell is enough to include the row, so the rest of its cells are
            // skipped.
            break;
          }


        }

        if (list.Count >= IN_CLAUSE_MAX)
          break;
      }

      return list;
    }

    /// <summary>
    /// Tab 0 is the Matches tab, so table tab i maps to Results[i - 1]. This holds because
    /// PopulateTableTabs adds exactly one tab per result, in order.
    /// </summary>
    public SearchResult GetSearchResultForSelectedTab()
    {
      return _searchParms.Results[tabResults.SelectedIndex - 1];
    }

    /// <summary>
    /// Returns the grid hosted on the selected tab; a tab without one is treated as an error.
    /// </summary>
    private DataGridView GetCurrentDataGridView()
    {
      var grid = tabResults.SelectedTab.Controls.OfType<DataGridView>().FirstOrDefault();

      if (grid == null)
      {
        throw new ApplicationException("Cannot find DataGridView for SelectedTab");
      }
      return grid;
    }

    /// <summary>
    /// Loads the parent rows of the selected rows only. An empty selection shows a prompt and
    /// leaves the current results in place.
    /// </summary>
    private void loadParentForSelectedRowsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        if (!ValidateForm())
          return;


        var grid = GetCurrentDataGridView();
        var result = GetSearchResultForSelectedTab();
        if (grid.SelectedRows.Count > IN_CLAUSE_MAX)
        {
          var message = string.Format("A maximum of {0} parents will be loaded", IN_CLAUSE_MAX);
          GuiUtility.MessageBoxExclamation(message, "Over maximum");
        }
        var rows = GetSelectedRows(grid);

        if (rows.Count == 0)
        {
          GuiUtility.MessageBoxOk("Please select at least one row", "Please select row(s)");
          return;
        }

        Cursor.Current = Cursors.WaitCursor;
        ClearResults();

        EnableDisableControls(true);
        SaveConfig();
        SetupSearchParameters();
        _searchParms.SelectedDatabase = result.DatabaseName;
        _searchParms.SelectedTable = result.Table;
        _searchParms.SelectedRows = rows;
        _searchParms.SelectedSearchResult = result;

        SearchLogic logic = new SearchLogic();
        logic.LoadParents(_searchParms);

        grdMatches.DataSource = new List<SearchResult>();
        grdMatches.DataSource = _searchParms.Results;

        HighlightErrors();
        PopulateTableTabs();

        if (_searchParms.Cancelled)
        {
          _searchParms.ProcessLog.AppendLine("The database search was cancelled.");
          statusLabel.Text = @"Cancelled";
          statusProgress.ProgressBar.Value = 0;
        }
      }
      catch (SqlException ex)
      {
        GuiException.HandleException(ex, ex.Sql);
      }
      catch (Exception ex)
      {
        GuiException.HandleException(ex);
      }
      finally
      {
        UncheckInvalidDatabases();
        EnableDisableControls(false);
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>
    /// Copies the values of the selected cells, one per line in SelectedCells order, and leaves the
    /// clipboard untouched when nothing is selected.
    /// </summary>
    private void copyToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var grid = GetCurrentDataGridView();
      var clipboardText = string.Empty;
      for (int i = 0; i < grid.SelectedCells.Count; i++)
      {
        if (!string.IsNullOrEmpty(clipboardText))
          clipboardText += Environment.NewLine;

        clipboardText += grid.SelectedCells[i].Value.ToString();
      }
      if (!string.IsNullOrEmpty(clipboardText))
        Clipboard.SetText(clipboardText);
    }

    /// <summary>
    /// A DataError handler on the Matches grid stops it from showing its default error dialog for
    /// values it cannot display.
    /// </summary>
    private void grdMatches_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
      e.Cancel = true;
    }

    /// <summary>
    /// Writes the search terms and the accumulated ProcessLog to a new temporary .txt file and
    /// opens it with the shell's default program for that file type.
    /// </summary>
    private void btnOpenSearchLog_Click(object sender, EventArgs e)
    {
      StringBuilder sb = new StringBuilder();

      sb.AppendLine("FromSearchTerm=" + _searchParms.FromSearchTerm);
      if (!string.IsNullOrEmpty(_searchParms.ToSearchTerm))
        sb.AppendLine("ToSearchTerm=" + _searchParms.ToSearchTerm);

      if (_searchParms.FromDate != null)
        sb.AppendLine($"FromDate={_searchParms.FromDate}");

      if (_searchParms.ToDate != null)
        sb.AppendLine($"ToDate={_searchParms.ToDate}");

      sb.AppendLine();
      sb.AppendLine(_searchParms.ProcessLog.ToString());
      string fn = FileUtil.GetTempFileName(".txt");

      File.WriteAllText(fn, sb.ToString());
      ProcessUtil.Shell(fn, string.Empty, ProcessWindowStyle.Maximized, false);

    }

    /// <summary>
    /// Disposes the designer container, which owns the ErrorProvider, ToolTip and context menu,
    /// before the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout. Panels docked Top are placed in reverse order of Controls.Add, so the
    /// connection panel (added last) sits at the top, followed by databases and options. The status
    /// bar docks at the bottom, and results fill the rest. The database and options panels start
    /// hidden, and the numeric boxes use digit masks: up to four digits for Top Result and nine for
    /// the two size limits.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      DataGridViewCellStyle alternatingCellStyle = new DataGridViewCellStyle();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(frmMain));
      pnlConnectionString = new Panel();
      grpConnection = new GroupBox();
      cboConnectionName = new ComboBox();
      lblConnectionString = new Label();
      menuBar = new MenuStrip();
      fileToolStripMenuItem = new ToolStripMenuItem();
      exitToolStripMenuItem = new ToolStripMenuItem();
      helpToolStripMenuItem = new ToolStripMenuItem();
      aboutToolStripMenuItem = new ToolStripMenuItem();
      enterRegistrationCodeToolStripMenuItem = new ToolStripMenuItem();
      helpToolStripMenuItem1 = new ToolStripMenuItem();
      epValidation = new ErrorProvider(components);
      pnlDatabases = new Panel();
      grpDatabases = new GroupBox();
      pnlDatabaseList = new Panel();
      lstDatabases = new CheckedListBox();
      pnlDatabaseButtons = new Panel();
      pnlOptions = new Panel();
      pnlSearchOptions = new Panel();
      grpSearchOptions = new GroupBox();
      txtToDate = new TextBox();
      txtFromDate = new TextBox();
      label6 = new Label();
      label5 = new Label();
      lblDataType = new Label();
      chkSchemaSearch = new CheckBox();
      txtTo = new TextBox();
      chkPrimaryKeySearch = new CheckBox();
      lblTo = new Label();
      chkForceStringSearch = new CheckBox();
      txtFrom = new TextBox();
      lblFrom = new Label();
      pnlAdvancedOptions = new Panel();
      grpAdvancedOptions = new GroupBox();
      txtTopResult = new MaskedTextBox();
      label4 = new Label();
      txtMatchColumnNames = new TextBox();
      label3 = new Label();
      txtMaxColumnLength = new MaskedTextBox();
      txtIgnoreMaxTableRows = new MaskedTextBox();
      txtExcludeTableNames = new TextBox();
      label2 = new Label();
      txtMatchTableNames = new TextBox();
      label1 = new Label();
      lblMaxColumnLength = new Label();
      lblIgnoreMaxTableRows = new Label();
      statusBar = new StatusStrip();
      statusProgress = new ToolStripProgressBar();
      statusLabel = new ToolStripStatusLabel();
      pnlResults = new Panel();
      grpResults = new GroupBox();
      tabResults = new TabControl();
      tabMatches = new TabPage();
      grdMatches = new DataGridView();
      pnlExport = new Panel();
      contextMenuStrip = new ContextMenuStrip(components);
      saveDialog = new SaveFileDialog();
      tip = new ToolTip(components);
      btnOpenSearchLog = new Button();
      btnReset = new Button();
      btnCancel = new Button();
      btnExportToExcel = new Button();
      btnExportText = new Button();
      btnClearCache = new Button();
      btnSearch = new Button();
      btnSelectNoneDatabases = new Button();
      btnSelectAllDatabases = new Button();
      btnDelete = new Button();
      btnAddConnection = new Button();
      picOk = new PictureBox();
      btnConnect = new Button();
      loadAllParentsToolStripMenuItem = new ToolStripMenuItem();
      loadParentForSelectedRowsToolStripMenuItem = new ToolStripMenuItem();
      loadChildrenForAllRowsToolStripMenuItem = new ToolStripMenuItem();
      loadChildrenForSelectedRowsToolStripMenuItem = new ToolStripMenuItem();
      copyToolStripMenuItem = new ToolStripMenuItem();
      pnlConnectionString.SuspendLayout();
      grpConnection.SuspendLayout();
      menuBar.SuspendLayout();
      ((ISupportInitialize)epValidation).BeginInit();
      pnlDatabases.SuspendLayout();
      grpDatabases.SuspendLayout();
      pnlDatabaseList.SuspendLayout();
      pnlDatabaseButtons.SuspendLayout();
      pnlOptions.SuspendLayout();
      pnlSearchOptions.SuspendLayout();
      grpSearchOptions.SuspendLayout();
      pnlAdvancedOptions.SuspendLayout();
      grpAdvancedOptions.SuspendLayout();
      statusBar.SuspendLayout();
      pnlResults.SuspendLayout();
      grpResults.SuspendLayout();
      tabResults.SuspendLayout();
      tabMatches.SuspendLayout();
      ((ISupportInitialize)grdMatches).BeginInit();
      pnlExport.SuspendLayout();
      contextMenuStrip.SuspendLayout();
      ((ISupportInitialize)picOk).BeginInit();
      SuspendLayout();
      //
      // pnlConnectionString
      //
      pnlConnectionString.Controls.Add(grpConnection);
      pnlConnectionString.Controls.Add(menuBar);
      pnlConnectionString.Dock = DockStyle.Top;
      pnlConnectionString.Location = new Point(0, 0);
      pnlConnectionString.Name = "pnlConnectionString";
      pnlConnectionString.Padding = new Padding(8, 0, 8, 8);
      pnlConnectionString.Size = new Size(971, 103);
      pnlConnectionString.TabIndex = 0;
      //
      // grpConnection
      //
      grpConnection.Controls.Add(btnDelete);
      grpConnection.Controls.Add(btnAddConnection);
      grpConnection.Controls.Add(cboConnectionName);
      grpConnection.Controls.Add(picOk);
      grpConnection.Controls.Add(btnConnect);
      grpConnection.Controls.Add(lblConnectionString);
      grpConnection.Dock = DockStyle.Fill;
      grpConnection.Location = new Point(8, 37);
      grpConnection.Margin = new Padding(3, 24, 3, 3);
      grpConnection.Name = "grpConnection";
      grpConnection.Size = new Size(955, 58);
      grpConnection.TabIndex = 0;
      grpConnection.TabStop = false;
      grpConnection.Text = "Connection";
      //
      // cboConnectionName
      //
      cboConnectionName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      cboConnectionName.DropDownStyle = ComboBoxStyle.DropDownList;
      cboConnectionName.FormattingEnabled = true;
      cboConnectionName.Location = new Point(104, 25);
      cboConnectionName.Name = "cboConnectionName";
      cboConnectionName.Size = new Size(657, 21);
      cboConnectionName.Sorted = true;
      cboConnectionName.TabIndex = 4;
      cboConnectionName.SelectedIndexChanged += new EventHandler(cboConnectionName_SelectedIndexChanged);
      //
      // lblConnectionString
      //
      lblConnectionString.AutoSize = true;
      lblConnectionString.Location = new Point(6, 28);
      lblConnectionString.Name = "lblConnectionString";
      lblConnectionString.Size = new Size(92, 13);
      lblConnectionString.TabIndex = 0;
      lblConnectionString.Text = "Connection Name";
      //
      // menuBar
      //
      menuBar.ImageScalingSize = new Size(20, 20);
      menuBar.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, helpToolStripMenuItem });
      menuBar.Location = new Point(8, 0);
      menuBar.Margin = new Padding(0, 0, 0, 8);
      menuBar.Name = "menuBar";
      menuBar.Padding = new Padding(4, 2, 0, 16);
      menuBar.Size = new Size(955, 37);
      menuBar.AutoSize = false; // Mono grows an auto-sized strip by its padding on every layout pass
      menuBar.TabIndex = 1;
      menuBar.Text = "menuStrip1";
      //
      // fileToolStripMenuItem
      //
      fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { exitToolStripMenuItem });
      fileToolStripMenuItem.Name = "fileToolStripMenuItem";
      fileToolStripMenuItem.Size = new Size(37, 19);
      fileToolStripMenuItem.Text = "&File";
      //
      // exitToolStripMenuItem
      //
      exitToolStripMenuItem.Name = "exitToolStripMenuItem";
      exitToolStripMenuItem.Size = new Size(93, 22);
      exitToolStripMenuItem.Text = "&Exit";
      exitToolStripMenuItem.Click += new EventHandler(exitToolStripMenuItem_Click);
      //
      // helpToolStripMenuItem
      //
      helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { aboutToolStripMenuItem, enterRegistrationCodeToolStripMenuItem, helpToolStripMenuItem1 });
      helpToolStripMenuItem.Name = "helpToolStripMenuItem";
      helpToolStripMenuItem.Size = new Size(44, 19);
      helpToolStripMenuItem.Text = "&Help";
      //
      // aboutToolStripMenuItem
      //
      aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
      aboutToolStripMenuItem.Size = new Size(198, 22);
      aboutToolStripMenuItem.Text = "&About";
      aboutToolStripMenuItem.Click += new EventHandler(aboutToolStripMenuItem_Click);
      //
      // enterRegistrationCodeToolStripMenuItem
      //
      enterRegistrationCodeToolStripMenuItem.Name = "enterRegistrationCodeToolStripMenuItem";
      enterRegistrationCodeToolStripMenuItem.Size = new Size(198, 22);
      enterRegistrationCodeToolStripMenuItem.Text = "&Enter Registration Code";
      enterRegistrationCodeToolStripMenuItem.Click += new EventHandler(enterRegistrationCodeToolStripMenuItem_Click);
      //
      // helpToolStripMenuItem1
      //
      helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
      helpToolStripMenuItem1.Size = new Size(198, 22);
      helpToolStripMenuItem1.Text = "&Help";
      helpToolStripMenuItem1.Click += new EventHandler(helpToolStripMenuItem1_Click);
      //
      // epValidation
      //
      epValidation.ContainerControl = this;
      //
      // pnlDatabases
      //
      pnlDatabases.Controls.Add(grpDatabases);
      pnlDatabases.Dock = DockStyle.Top;
      pnlDatabases.Location = new Point(0, 103);
      pnlDatabases.Name = "pnlDatabases";
      pnlDatabases.Padding = new Padding(10);
      pnlDatabases.Size = new Size(971, 152);
      pnlDatabases.TabIndex = 1;
      pnlDatabases.Visible = false;
      //
      // grpDatabases
      //
      grpDatabases.Controls.Add(pnlDatabaseList);
      grpDatabases.Controls.Add(pnlDatabaseButtons);
      grpDatabases.Dock = DockStyle.Fill;
      grpDatabases.Location = new Point(10, 10);
      grpDatabases.Name = "grpDatabases";
      grpDatabases.Padding = new Padding(10, 10, 20, 10);
      grpDatabases.Size = new Size(951, 132);
      grpDatabases.TabIndex = 0;
      grpDatabases.TabStop = false;
      grpDatabases.Text = "Databases";
      //
      // pnlDatabaseList
      //
      pnlDatabaseList.Controls.Add(lstDatabases);
      pnlDatabaseList.Dock = DockStyle.Fill;
      pnlDatabaseList.Location = new Point(10, 23);
      pnlDatabaseList.Name = "pnlDatabaseList";
      pnlDatabaseList.Size = new Size(819, 99);
      pnlDatabaseList.TabIndex = 3;
      //
      // lstDatabases
      //
      lstDatabases.CheckOnClick = true;
      lstDatabases.Dock = DockStyle.Fill;
      lstDatabases.FormattingEnabled = true;
      lstDatabases.Location = new Point(0, 0);
      lstDatabases.Name = "lstDatabases";
      lstDatabases.ScrollAlwaysVisible = true;
      lstDatabases.Size = new Size(819, 99);
      lstDatabases.TabIndex = 1;
      //
      // pnlDatabaseButtons
      //
      pnlDatabaseButtons.Controls.Add(btnSelectNoneDatabases);
      pnlDatabaseButtons.Controls.Add(btnSelectAllDatabases);
      pnlDatabaseButtons.Dock = DockStyle.Right;
      pnlDatabaseButtons.Location = new Point(829, 23);
      pnlDatabaseButtons.Name = "pnlDatabaseButtons";
      pnlDatabaseButtons.Size = new Size(102, 99);
      pnlDatabaseButtons.TabIndex = 2;
      //
      // pnlOptions
      //
      pnlOptions.Controls.Add(pnlSearchOptions);
      pnlOptions.Controls.Add(pnlAdvancedOptions);
      pnlOptions.Dock = DockStyle.Top;
      pnlOptions.Location = new Point(0, 255);
      pnlOptions.Name = "pnlOptions";
      pnlOptions.Size = new Size(971, 167);
      pnlOptions.TabIndex = 2;
      //
      // pnlSearchOptions
      //
      pnlSearchOptions.Controls.Add(grpSearchOptions);
      pnlSearchOptions.Dock = DockStyle.Fill;
      pnlSearchOptions.Location = new Point(0, 0);
      pnlSearchOptions.Name = "pnlSearchOptions";
      pnlSearchOptions.Padding = new Padding(10);
      pnlSearchOptions.Size = new Size(503, 167);
      pnlSearchOptions.TabIndex = 1;
      //
      // grpSearchOptions
      //
      grpSearchOptions.Controls.Add(txtToDate);
      grpSearchOptions.Controls.Add(txtFromDate);
      grpSearchOptions.Controls.Add(label6);
      grpSearchOptions.Controls.Add(label5);
      grpSearchOptions.Controls.Add(lblDataType);
      grpSearchOptions.Controls.Add(chkSchemaSearch);
      grpSearchOptions.Controls.Add(txtTo);
      grpSearchOptions.Controls.Add(chkPrimaryKeySearch);
      grpSearchOptions.Controls.Add(lblTo);
      grpSearchOptions.Controls.Add(chkForceStringSearch);
      grpSearchOptions.Controls.Add(txtFrom);
      grpSearchOptions.Controls.Add(lblFrom);
      grpSearchOptions.Controls.Add(btnSearch);
      grpSearchOptions.Dock = DockStyle.Fill;
      grpSearchOptions.Location = new Point(10, 10);
      grpSearchOptions.Name = "grpSearchOptions";
      grpSearchOptions.Size = new Size(483, 147);
      grpSearchOptions.TabIndex = 3;
      grpSearchOptions.TabStop = false;
      grpSearchOptions.Text = "Search Options";
      //
      // txtToDate
      //
      txtToDate.Location = new Point(106, 97);
      txtToDate.Name = "txtToDate";
      txtToDate.Size = new Size(208, 20);
      txtToDate.TabIndex = 12;
      //
      // txtFromDate
      //
      txtFromDate.Location = new Point(105, 73);
      txtFromDate.Name = "txtFromDate";
      txtFromDate.Size = new Size(208, 20);
      txtFromDate.TabIndex = 11;
      //
      // label6
      //
      label6.AutoSize = true;
      label6.Location = new Point(8, 100);
      label6.Name = "label6";
      label6.Size = new Size(46, 13);
      label6.TabIndex = 10;
      label6.Text = "To Date";
      //
      // label5
      //
      label5.AutoSize = true;
      label5.Location = new Point(8, 79);
      label5.Name = "label5";
      label5.Size = new Size(56, 13);
      label5.TabIndex = 9;
      label5.Text = "From Date";
      //
      // lblDataType
      //
      lblDataType.AutoSize = true;
      lblDataType.Location = new Point(102, 123);
      lblDataType.Name = "lblDataType";
      lblDataType.Size = new Size(64, 13);
      lblDataType.TabIndex = 8;
      lblDataType.Text = "lblDataType";
      //
      // chkSchemaSearch
      //
      chkSchemaSearch.AutoSize = true;
      chkSchemaSearch.Location = new Point(357, 71);
      chkSchemaSearch.Name = "chkSchemaSearch";
      chkSchemaSearch.Size = new Size(102, 17);
      chkSchemaSearch.TabIndex = 5;
      chkSchemaSearch.Text = "Schema Search";
      chkSchemaSearch.UseVisualStyleBackColor = true;
      chkSchemaSearch.CheckedChanged += new EventHandler(chkSchemaSearch_CheckedChanged);
      //
      // txtTo
      //
      txtTo.Location = new Point(105, 50);
      txtTo.Name = "txtTo";
      txtTo.Size = new Size(208, 20);
      txtTo.TabIndex = 4;
      //
      // chkPrimaryKeySearch
      //
      chkPrimaryKeySearch.AutoSize = true;
      chkPrimaryKeySearch.Location = new Point(357, 28);
      chkPrimaryKeySearch.Name = "chkPrimaryKeySearch";
      chkPrimaryKeySearch.Size = new Size(118, 17);
      chkPrimaryKeySearch.TabIndex = 8;
      chkPrimaryKeySearch.Text = "Primary Key Search";
      chkPrimaryKeySearch.UseVisualStyleBackColor = true;
      //
      // lblTo
      //
      lblTo.AutoSize = true;
      lblTo.Location = new Point(8, 53);
      lblTo.Name = "lblTo";
      lblTo.Size = new Size(84, 13);
      lblTo.TabIndex = 3;
      lblTo.Text = "To Search Term";
      //
      // chkForceStringSearch
      //
      chkForceStringSearch.AutoSize = true;
      chkForceStringSearch.Location = new Point(357, 48);
      chkForceStringSearch.Name = "chkForceStringSearch";
      chkForceStringSearch.Size = new Size(120, 17);
      chkForceStringSearch.TabIndex = 6;
      chkForceStringSearch.Text = "Force String Search";
      chkForceStringSearch.UseVisualStyleBackColor = true;
      chkForceStringSearch.CheckedChanged += new EventHandler(chkForceStringSearch_CheckedChanged);
      //
      // txtFrom
      //
      txtFrom.Location = new Point(106, 25);
      txtFrom.Name = "txtFrom";
      txtFrom.Size = new Size(208, 20);
      txtFrom.TabIndex = 2;
      txtFrom.TextChanged += new EventHandler(txtFrom_TextChanged);
      //
      // lblFrom
      //
      lblFrom.AutoSize = true;
      lblFrom.Location = new Point(11, 29);
      lblFrom.Name = "lblFrom";
      lblFrom.Size = new Size(68, 13);
      lblFrom.TabIndex = 1;
      lblFrom.Text = "Search Term";
      //
      // pnlAdvancedOptions
      //
      pnlAdvancedOptions.Controls.Add(grpAdvancedOptions);
      pnlAdvancedOptions.Dock = DockStyle.Right;
      pnlAdvancedOptions.Location = new Point(503, 0);
      pnlAdvancedOptions.Name = "pnlAdvancedOptions";
      pnlAdvancedOptions.Padding = new Padding(10);
      pnlAdvancedOptions.Size = new Size(468, 167);
      pnlAdvancedOptions.TabIndex = 0;
      //
      // grpAdvancedOptions
      //
      grpAdvancedOptions.Controls.Add(txtTopResult);
      grpAdvancedOptions.Controls.Add(label4);
      grpAdvancedOptions.Controls.Add(txtMatchColumnNames);
      grpAdvancedOptions.Controls.Add(label3);
      grpAdvancedOptions.Controls.Add(txtMaxColumnLength);
      grpAdvancedOptions.Controls.Add(txtIgnoreMaxTableRows);
      grpAdvancedOptions.Controls.Add(txtExcludeTableNames);
      grpAdvancedOptions.Controls.Add(label2);
      grpAdvancedOptions.Controls.Add(txtMatchTableNames);
      grpAdvancedOptions.Controls.Add(label1);
      grpAdvancedOptions.Controls.Add(lblMaxColumnLength);
      grpAdvancedOptions.Controls.Add(lblIgnoreMaxTableRows);
      grpAdvancedOptions.Dock = DockStyle.Fill;
      grpAdvancedOptions.Location = new Point(10, 10);
      grpAdvancedOptions.Name = "grpAdvancedOptions";
      grpAdvancedOptions.Size = new Size(448, 147);
      grpAdvancedOptions.TabIndex = 0;
      grpAdvancedOptions.TabStop = false;
      grpAdvancedOptions.Text = "Advanced Options";
      //
      // txtTopResult
      //
      txtTopResult.Location = new Point(326, 27);
      txtTopResult.Mask = "9999";
      txtTopResult.Name = "txtTopResult";
      txtTopResult.Size = new Size(82, 20);
      txtTopResult.TabIndex = 18;
      //
      // label4
      //
      label4.AutoSize = true;
      label4.Location = new Point(262, 29);
      label4.Name = "label4";
      label4.Size = new Size(59, 13);
      label4.TabIndex = 17;
      label4.Text = "Top Result";
      //
      // txtMatchColumnNames
      //
      txtMatchColumnNames.Location = new Point(132, 120);
      txtMatchColumnNames.Name = "txtMatchColumnNames";
      txtMatchColumnNames.Size = new Size(276, 20);
      txtMatchColumnNames.TabIndex = 16;
      //
      // label3
      //
      label3.AutoSize = true;
      label3.Location = new Point(6, 123);
      label3.Name = "label3";
      label3.Size = new Size(111, 13);
      label3.TabIndex = 15;
      label3.Text = "Match Column Names";
      //
      // txtMaxColumnLength
      //
      txtMaxColumnLength.Location = new Point(132, 50);
      txtMaxColumnLength.Mask = "999999999";
      txtMaxColumnLength.Name = "txtMaxColumnLength";
      txtMaxColumnLength.Size = new Size(82, 20);
      txtMaxColumnLength.TabIndex = 14;
      //
      // txtIgnoreMaxTableRows
      //
      txtIgnoreMaxTableRows.Location = new Point(132, 26);
      txtIgnoreMaxTableRows.Mask = "999999999";
      txtIgnoreMaxTableRows.Name = "txtIgnoreMaxTableRows";
      txtIgnoreMaxTableRows.Size = new Size(82, 20);
      txtIgnoreMaxTableRows.TabIndex = 13;
      //
      // txtExcludeTableNames
      //
      txtExcludeTableNames.Location = new Point(132, 97);
      txtExcludeTableNames.Name = "txtExcludeTableNames";
      txtExcludeTableNames.Size = new Size(276, 20);
      txtExcludeTableNames.TabIndex = 12;
      //
      // label2
      //
      label2.AutoSize = true;
      label2.Location = new Point(6, 99);
      label2.Name = "label2";
      label2.Size = new Size(111, 13);
      label2.TabIndex = 11;
      label2.Text = "Exclude Table Names";
      //
      // txtMatchTableNames
      //
      txtMatchTableNames.Location = new Point(132, 73);
      txtMatchTableNames.Name = "txtMatchTableNames";
      txtMatchTableNames.Size = new Size(276, 20);
      txtMatchTableNames.TabIndex = 10;
      //
      // label1
      //
      label1.AutoSize = true;
      label1.Location = new Point(6, 76);
      label1.Name = "label1";
      label1.Size = new Size(103, 13);
      label1.TabIndex = 9;
      label1.Text = "Match Table Names";
      //
      // lblMaxColumnLength
      //
      lblMaxColumnLength.AutoSize = true;
      lblMaxColumnLength.Location = new Point(6, 52);
      lblMaxColumnLength.Name = "lblMaxColumnLength";
      lblMaxColumnLength.Size = new Size(101, 13);
      lblMaxColumnLength.TabIndex = 2;
      lblMaxColumnLength.Text = "Max Column Length";
      //
      // lblIgnoreMaxTableRows
      //
      lblIgnoreMaxTableRows.AutoSize = true;
      lblIgnoreMaxTableRows.Location = new Point(6, 28);
      lblIgnoreMaxTableRows.Name = "lblIgnoreMaxTableRows";
      lblIgnoreMaxTableRows.Size = new Size(120, 13);
      lblIgnoreMaxTableRows.TabIndex = 0;
      lblIgnoreMaxTableRows.Text = "Ignore Max Table Rows";
      //
      // statusBar
      //
      statusBar.ImageScalingSize = new Size(20, 20);
      statusBar.Items.AddRange(new ToolStripItem[] { statusProgress, statusLabel });
      statusBar.Location = new Point(0, 764);
      statusBar.Name = "statusBar";
      statusBar.Size = new Size(971, 22);
      statusBar.TabIndex = 3;
      statusBar.Text = "statusStrip1";
      //
      // statusProgress
      //
      statusProgress.Name = "statusProgress";
      statusProgress.Size = new Size(100, 16);
      //
      // statusLabel
      //
      statusLabel.Name = "statusLabel";
      statusLabel.Size = new Size(39, 17);
      statusLabel.Text = "Ready";
      //
      // pnlResults
      //
      pnlResults.Controls.Add(grpResults);
      pnlResults.Dock = DockStyle.Fill;
      pnlResults.Location = new Point(0, 422);
      pnlResults.Name = "pnlResults";
      pnlResults.Padding = new Padding(10);
      pnlResults.Size = new Size(971, 342);
      pnlResults.TabIndex = 4;
      //
      // grpResults
      //
      grpResults.Controls.Add(tabResults);
      grpResults.Controls.Add(pnlExport);
      grpResults.Dock = DockStyle.Fill;
      grpResults.Location = new Point(10, 10);
      grpResults.Name = "grpResults";
      grpResults.Padding = new Padding(10);
      grpResults.Size = new Size(951, 322);
      grpResults.TabIndex = 0;
      grpResults.TabStop = false;
      grpResults.Text = "Results";
      //
      // tabResults
      //
      tabResults.Controls.Add(tabMatches);
      tabResults.Dock = DockStyle.Fill;
      tabResults.Location = new Point(10, 23);
      tabResults.Name = "tabResults";
      tabResults.SelectedIndex = 0;
      tabResults.Size = new Size(931, 252);
      tabResults.TabIndex = 3;
      tabResults.SelectedIndexChanged += new EventHandler(tabResults_SelectedIndexChanged);
      //
      // tabMatches
      //
      tabMatches.Controls.Add(grdMatches);
      tabMatches.Location = new Point(4, 22);
      tabMatches.Name = "tabMatches";
      tabMatches.Padding = new Padding(3);
      tabMatches.Size = new Size(923, 226);
      tabMatches.TabIndex = 0;
      tabMatches.Text = "Matches";
      tabMatches.UseVisualStyleBackColor = true;
      //
      // grdMatches
      //
      grdMatches.AllowUserToAddRows = false;
      grdMatches.AllowUserToDeleteRows = false;
      alternatingCellStyle.BackColor = Color.FromArgb(224, 224, 224);
      grdMatches.AlternatingRowsDefaultCellStyle = alternatingCellStyle;
      grdMatches.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
      grdMatches.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
      grdMatches.BackgroundColor = SystemColors.ControlLightLight;
      grdMatches.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      grdMatches.Dock = DockStyle.Fill;
      grdMatches.Location = new Point(3, 3);
      grdMatches.Name = "grdMatches";
      grdMatches.ReadOnly = true;
      grdMatches.Size = new Size(917, 220);
      grdMatches.TabIndex = 2;
      grdMatches.DataError += new DataGridViewDataErrorEventHandler(grdMatches_DataError);
      //
      // pnlExport
      //
      pnlExport.Controls.Add(btnOpenSearchLog);
      pnlExport.Controls.Add(btnReset);
      pnlExport.Controls.Add(btnCancel);
      pnlExport.Controls.Add(btnExportToExcel);
      pnlExport.Controls.Add(btnExportText);
      pnlExport.Controls.Add(btnClearCache);
      pnlExport.Dock = DockStyle.Bottom;
      pnlExport.Location = new Point(10, 275);
      pnlExport.Name = "pnlExport";
      pnlExport.Size = new Size(931, 37);
      pnlExport.TabIndex = 1;
      //
      // contextMenuStrip
      //
      contextMenuStrip.Items.AddRange(new ToolStripItem[] { loadAllParentsToolStripMenuItem, loadParentForSelectedRowsToolStripMenuItem, loadChildrenForAllRowsToolStripMenuItem, loadChildrenForSelectedRowsToolStripMenuItem, copyToolStripMenuItem });
      contextMenuStrip.Name = "contextMenuStrip";
      contextMenuStrip.Size = new Size(247, 114);
      //
      // saveDialog
      //
      saveDialog.DefaultExt = "xlsx";
      saveDialog.Filter = "Excel Files|*.xlsx";
      saveDialog.Title = "Export to Excel";
      //
      // tip
      //
      tip.AutoPopDelay = 7000;
      tip.InitialDelay = 100;
      tip.ReshowDelay = 100;
      tip.ShowAlways = true;
      //
      // btnOpenSearchLog
      //
      btnOpenSearchLog.Image = Resources.text;
      btnOpenSearchLog.ImageAlign = ContentAlignment.MiddleLeft;
      btnOpenSearchLog.Location = new Point(539, 7);
      btnOpenSearchLog.Name = "btnOpenSearchLog";
      btnOpenSearchLog.Size = new Size(117, 27);
      btnOpenSearchLog.TabIndex = 5;
      btnOpenSearchLog.Text = "Open Search Log";
      btnOpenSearchLog.TextAlign = ContentAlignment.MiddleRight;
      btnOpenSearchLog.UseVisualStyleBackColor = true;
      btnOpenSearchLog.Click += new EventHandler(btnOpenSearchLog_Click);
      //
      // btnReset
      //
      btnReset.Image = Resources.reset;
      btnReset.ImageAlign = ContentAlignment.MiddleLeft;
      btnReset.Location = new Point(420, 6);
      btnReset.Name = "btnReset";
      btnReset.Size = new Size(113, 27);
      btnReset.TabIndex = 4;
      btnReset.Text = "Reset to Defaults";
      btnReset.TextAlign = ContentAlignment.MiddleRight;
      btnReset.UseVisualStyleBackColor = true;
      btnReset.Click += new EventHandler(btnReset_Click);
      //
      // btnCancel
      //
      btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnCancel.Image = Resources.Cancel;
      btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
      btnCancel.Location = new Point(858, 7);
      btnCancel.Name = "btnCancel";
      btnCancel.Size = new Size(64, 27);
      btnCancel.TabIndex = 3;
      btnCancel.Text = "Cancel";
      btnCancel.TextAlign = ContentAlignment.MiddleRight;
      btnCancel.UseVisualStyleBackColor = true;
      btnCancel.Click += new EventHandler(btnCancel_Click);
      btnCancel.MouseLeave += new EventHandler(btnCancel_MouseLeave);
      btnCancel.MouseHover += new EventHandler(btnCancel_MouseHover);
      //
      // btnExportToExcel
      //
      btnExportToExcel.Image = Resources.excel_icon;
      btnExportToExcel.ImageAlign = ContentAlignment.MiddleLeft;
      btnExportToExcel.Location = new Point(160, 6);
      btnExportToExcel.Name = "btnExportToExcel";
      btnExportToExcel.Size = new Size(116, 28);
      btnExportToExcel.TabIndex = 2;
      btnExportToExcel.Text = "Export to Excel...";
      btnExportToExcel.TextAlign = ContentAlignment.MiddleRight;
      btnExportToExcel.UseVisualStyleBackColor = true;
      btnExportToExcel.Click += new EventHandler(btnExportToExcel_Click);
      //
      // btnExportText
      //
      btnExportText.Image = Resources.Clipboard;
      btnExportText.ImageAlign = ContentAlignment.MiddleLeft;
      btnExportText.Location = new Point(13, 7);
      btnExportText.Name = "btnExportText";
      btnExportText.Size = new Size(141, 27);
      btnExportText.TabIndex = 0;
      btnExportText.Text = "Copy SQL to Clipboard";
      btnExportText.TextAlign = ContentAlignment.MiddleRight;
      btnExportText.UseVisualStyleBackColor = true;
      btnExportText.Click += new EventHandler(btnExportText_Click);
      //
      // btnClearCache
      //
      btnClearCache.Image = Resources.clear;
      btnClearCache.ImageAlign = ContentAlignment.MiddleLeft;
      btnClearCache.Location = new Point(282, 7);
      btnClearCache.Name = "btnClearCache";
      btnClearCache.Size = new Size(132, 27);
      btnClearCache.TabIndex = 1;
      btnClearCache.Text = "Clear Schema Cache";
      btnClearCache.TextAlign = ContentAlignment.MiddleRight;
      btnClearCache.UseVisualStyleBackColor = true;
      btnClearCache.Click += new EventHandler(btnClearCache_Click);
      //
      // btnSearch
      //
      btnSearch.Image = Resources.Search;
      btnSearch.ImageAlign = ContentAlignment.MiddleLeft;
      btnSearch.Location = new Point(357, 97);
      btnSearch.Name = "btnSearch";
      btnSearch.Size = new Size(118, 32);
      btnSearch.TabIndex = 0;
      btnSearch.Text = "Search";
      btnSearch.UseVisualStyleBackColor = true;
      btnSearch.Click += new EventHandler(btnSearch_Click);
      //
      // btnSelectNoneDatabases
      //
      btnSelectNoneDatabases.Image = Resources.SelectNone;
      btnSelectNoneDatabases.ImageAlign = ContentAlignment.MiddleLeft;
      btnSelectNoneDatabases.Location = new Point(6, 36);
      btnSelectNoneDatabases.Name = "btnSelectNoneDatabases";
      btnSelectNoneDatabases.Size = new Size(95, 27);
      btnSelectNoneDatabases.TabIndex = 2;
      btnSelectNoneDatabases.Text = "Select None";
      btnSelectNoneDatabases.TextAlign = ContentAlignment.MiddleRight;
      btnSelectNoneDatabases.UseVisualStyleBackColor = true;
      btnSelectNoneDatabases.Click += new EventHandler(btnSelectNoneDatabases_Click);
      //
      // btnSelectAllDatabases
      //
      btnSelectAllDatabases.Image = Resources.SelectAll;
      btnSelectAllDatabases.ImageAlign = ContentAlignment.MiddleLeft;
      btnSelectAllDatabases.Location = new Point(6, 3);
      btnSelectAllDatabases.Name = "btnSelectAllDatabases";
      btnSelectAllDatabases.Size = new Size(95, 27);
      btnSelectAllDatabases.TabIndex = 1;
      btnSelectAllDatabases.Text = "Select All";
      btnSelectAllDatabases.TextAlign = ContentAlignment.MiddleRight;
      btnSelectAllDatabases.UseVisualStyleBackColor = true;
      btnSelectAllDatabases.Click += new EventHandler(btnSelectAllDatabases_Click);
      //
      // btnDelete
      //
      btnDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnDelete.Image = Resources.delete;
      btnDelete.ImageAlign = ContentAlignment.MiddleLeft;
      btnDelete.Location = new Point(812, 21);
      btnDelete.Name = "btnDelete";
      btnDelete.Size = new Size(26, 27);
      btnDelete.TabIndex = 6;
      btnDelete.TextAlign = ContentAlignment.MiddleRight;
      btnDelete.UseVisualStyleBackColor = true;
      btnDelete.Click += new EventHandler(btnDelete_Click);
      //
      // btnAddConnection
      //
      btnAddConnection.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnAddConnection.Image = Resources.Add16x16;
      btnAddConnection.ImageAlign = ContentAlignment.MiddleLeft;
      btnAddConnection.Location = new Point(784, 21);
      btnAddConnection.Name = "btnAddConnection";
      btnAddConnection.Size = new Size(26, 27);
      btnAddConnection.TabIndex = 5;
      btnAddConnection.TextAlign = ContentAlignment.MiddleRight;
      btnAddConnection.UseVisualStyleBackColor = true;
      btnAddConnection.Click += new EventHandler(btnAddConnection_Click);
      //
      // picOk
      //
      picOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      picOk.Image = Resources.button_ok;
      picOk.Location = new Point(844, 23);
      picOk.Name = "picOk";
      picOk.Size = new Size(21, 23);
      picOk.TabIndex = 3;
      picOk.TabStop = false;
      picOk.Visible = false;
      //
      // btnConnect
      //
      btnConnect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnConnect.Image = Resources.database_connect;
      btnConnect.ImageAlign = ContentAlignment.MiddleLeft;
      btnConnect.Location = new Point(871, 18);
      btnConnect.Name = "btnConnect";
      btnConnect.Size = new Size(75, 32);
      btnConnect.TabIndex = 2;
      btnConnect.Text = "Connect";
      btnConnect.TextAlign = ContentAlignment.MiddleRight;
      btnConnect.UseVisualStyleBackColor = true;
      btnConnect.Click += new EventHandler(btnConnect_Click);
      //
      // loadAllParentsToolStripMenuItem
      //
      loadAllParentsToolStripMenuItem.Image = Resources.users;
      loadAllParentsToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
      loadAllParentsToolStripMenuItem.Name = "loadAllParentsToolStripMenuItem";
      loadAllParentsToolStripMenuItem.Size = new Size(246, 22);
      loadAllParentsToolStripMenuItem.Text = "Load Parents For All Rows";
      loadAllParentsToolStripMenuItem.Click += new EventHandler(loadAllParentsToolStripMenuItem_Click);
      //
      // loadParentForSelectedRowsToolStripMenuItem
      //
      loadParentForSelectedRowsToolStripMenuItem.Image = Resources.user;
      loadParentForSelectedRowsToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
      loadParentForSelectedRowsToolStripMenuItem.Name = "loadParentForSelectedRowsToolStripMenuItem";
      loadParentForSelectedRowsToolStripMenuItem.Size = new Size(246, 22);
      loadParentForSelectedRowsToolStripMenuItem.Text = "Load Parent For Selected Rows";
      loadParentForSelectedRowsToolStripMenuItem.Click += new EventHandler(loadParentForSelectedRowsToolStripMenuItem_Click);
      //
      // loadChildrenForAllRowsToolStripMenuItem
      //
      loadChildrenForAllRowsToolStripMenuItem.Image = Resources.users_family;
      loadChildrenForAllRowsToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
      loadChildrenForAllRowsToolStripMenuItem.Name = "loadChildrenForAllRowsToolStripMenuItem";
      loadChildrenForAllRowsToolStripMenuItem.Size = new Size(246, 22);
      loadChildrenForAllRowsToolStripMenuItem.Text = "Load Children For All Rows";
      loadChildrenForAllRowsToolStripMenuItem.Click += new EventHandler(loadChildrenForAllRowsToolStripMenuItem_Click);
      //
      // loadChildrenForSelectedRowsToolStripMenuItem
      //
      loadChildrenForSelectedRowsToolStripMenuItem.Image = Resources.schoolboy;
      loadChildrenForSelectedRowsToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
      loadChildrenForSelectedRowsToolStripMenuItem.Name = "loadChildrenForSelectedRowsToolStripMenuItem";
      loadChildrenForSelectedRowsToolStripMenuItem.Size = new Size(246, 22);
      loadChildrenForSelectedRowsToolStripMenuItem.Text = "Load Children For Selected Rows";
      loadChildrenForSelectedRowsToolStripMenuItem.Click += new EventHandler(loadChildrenForSelectedRowsToolStripMenuItem_Click);
      //
      // copyToolStripMenuItem
      //
      copyToolStripMenuItem.Image = Resources.copy;
      copyToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
      copyToolStripMenuItem.Name = "copyToolStripMenuItem";
      copyToolStripMenuItem.Size = new Size(246, 22);
      copyToolStripMenuItem.Text = "Copy";
      copyToolStripMenuItem.Click += new EventHandler(copyToolStripMenuItem_Click);
      //
      // frmMain
      //
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(971, 786);
      Controls.Add(pnlResults);
      Controls.Add(statusBar);
      Controls.Add(pnlOptions);
      Controls.Add(pnlDatabases);
      Controls.Add(pnlConnectionString);
      Icon = (Icon)resources.GetObject("$this.Icon");
      MainMenuStrip = menuBar;
      Name = "frmMain";
      Text = "Search Database";
      FormClosing += new FormClosingEventHandler(frmMain_FormClosing);
      Load += new EventHandler(frmMain_Load);
      pnlConnectionString.ResumeLayout(false);
      pnlConnectionString.PerformLayout();
      grpConnection.ResumeLayout(false);
      grpConnection.PerformLayout();
      menuBar.ResumeLayout(false);
      menuBar.PerformLayout();
      ((ISupportInitialize)epValidation).EndInit();
      pnlDatabases.ResumeLayout(false);
      grpDatabases.ResumeLayout(false);
      pnlDatabaseList.ResumeLayout(false);
      pnlDatabaseButtons.ResumeLayout(false);
      pnlOptions.ResumeLayout(false);
      pnlSearchOptions.ResumeLayout(false);
      grpSearchOptions.ResumeLayout(false);
      grpSearchOptions.PerformLayout();
      pnlAdvancedOptions.ResumeLayout(false);
      grpAdvancedOptions.ResumeLayout(false);
      grpAdvancedOptions.PerformLayout();
      statusBar.ResumeLayout(false);
      statusBar.PerformLayout();
      pnlResults.ResumeLayout(false);
      grpResults.ResumeLayout(false);
      tabResults.ResumeLayout(false);
      tabMatches.ResumeLayout(false);
      ((ISupportInitialize)grdMatches).EndInit();
      pnlExport.ResumeLayout(false);
      contextMenuStrip.ResumeLayout(false);
      ((ISupportInitialize)picOk).EndInit();
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
