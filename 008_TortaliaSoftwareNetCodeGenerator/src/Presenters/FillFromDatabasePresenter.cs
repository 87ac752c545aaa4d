/*
 * Connects the fill-from-database screen to a database and loads its tables for code generation. A
 * new connection goes through choosing a provider, the view's connection dialog and loading
 * tables. Only a successful load stores the connection among the recent ones. Saved connections
 * are kept in a "Connections" settings section, each encrypted with a key built from the current
 * user and machine names. Connect reopens one of them by name. View.Provider must be set, by
 * SelectProvider or Connect, before LoadTablesFromDatabase runs, because the data helper is built
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TortaliaSoftware.Common;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;
using TortaliaSoftware.NetDataAccessLayer;
using TortaliaSoftware.NetDataAccessLayer.Providers;
using TortaliaSoftware.NetEncryptionLibrary;
using Newtonsoft.Json;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Presenters
{
    public class FillFromDatabasePresenter
    {
        private readonly SettingsConfig _settingsConfig;
        private readonly SettingsLogic _settingsLogic;

        public FillFromDatabasePresenter(IFillFromDatabaseView view)
        {
            View = view;
            // The settings store is scoped by this company and project pair, so saved connections
            // are shared only with code that uses the same pair.
            _settingsConfig = new SettingsConfig{CompanyName = "TortaliaSoftware",ProjectName = "NetCodeGenerator"};
            _settingsLogic = new SettingsLogic(_settingsConfig);
        }

        public IFillFromDatabaseView View { get; set; }

        public string ProviderName { get; set; }

        public string ConnectionName { get; set; }

        public void NewConnection()
        {
            //Select the database provider
            if (!SelectProvider())
                return;

            //Show the connection dialog
            if (!View.ShowConnectionDialog(false))
                return;

            //Connect to the database
            string error = LoadTablesFromDatabase();

            //Adjust screen to fit new data from connection
            if (string.IsNullOrEmpty(error))
            {
                //Save recent for later
                AddToRecentDatabases();

                //Send good message to view
                View.ConnectionGood();
            }
            else
                //Database could not connect
                View.ConnectionBad(error);

        }


        /// <summary>
        /// Stores the current connection and refreshes the view's list with it selected. A saved
        /// entry whose ConnectionName matches only has its connection string replaced. Any other
        /// entry is added.
        /// </summary>
        private void AddToRecentDatabases()
        {
            var cxn = new ConnectionInfo {ServerName = View.ServerName, DatabaseName = View.DatabaseName, ConnectionString = View.ConnectionString, ProviderName = ProviderName};
            var connections = LoadExistingConnections();
            var existingConnection = connections.FirstOrDefault(o => o.ConnectionName == cxn.ConnectionName);
            if (existingConnection != null) existingConnection.ConnectionString = cxn.ConnectionString;
            else connections.Add(cxn);

            SaveConnections(connections);

            View.FillConnections(connections, cxn.ConnectionName);
        }

        public void LoadConnections()
        {
            var connections = LoadExistingConnections();
            string selectedConnection = string.Empty;
            if (connections.Any()) selectedConnection = connections.First().ConnectionName;

            View.FillConnections(connections, selectedConnection);
        }

        private void SaveConnections(List<ConnectionInfo> connections)
        {
            //Save the connections to the settings
            Encryption encryptor = LibraryFactory.GetEncryption();
            // The same user-plus-machine key must be used by LoadExistingConnections, so data
            // saved under one user or machine is read with a different key elsewhere.
            string encryptionKey = BuildEncryptionKey();
            foreach (ConnectionInfo cxn in connections)
            {
                string json = JsonConvert.SerializeObject(cxn);
                string encryptedData = encryptor.EncryptString(EncryptionProvider.Aes256, encryptionKey, json);
                // The setting key is the SHA-256 hex of the connection name. Saving the same name
                // again therefore overwrites the same entry, and the name itself is not used as
                // the key.
                string stringSafe = encryptor.HashStringHex(HashProvider.Sha256, cxn.ConnectionName, encryptionKey);

                // Every connection in the list is rewritten, not just the new one.
                _settingsLogic.SaveSetting("Connections", stringSafe, encryptedData);
            }
        }

        //Load the connections from the settings
        private List<ConnectionInfo> LoadExistingConnections()
        {
            Encryption encryptor = LibraryFactory.GetEncryption();
            string encryptionKey = BuildEncryptionKey();
            List<ConnectionInfo> connections = new List<ConnectionInfo>();

            // Each value in the section is decrypted, then deserialized from JSON. Entries that
            // decrypt to an empty string, or fail to deserialize, are left out without any error.
            foreach (var keyValuePair in _settingsLogic.GetSettingsForSection("Connections"))
            {
                    
                string decryptedData = encryptor.DecryptString(EncryptionProvider.Aes256, encryptionKey, keyValuePair.Value);
                if (!string.IsNullOrEmpty(decryptedData))
                {
                    try
                    {
                        ConnectionInfo cxn = JsonConvert.DeserializeObject<ConnectionInfo>(decryptedData);
                        connections.Add(cxn);
                    }
                    catch (Exception)
                    {
                    }
                } 
            }

            // Sorted by connection name, so LoadConnections preselects the alphabetically first
            // connection.
            return connections.OrderBy(o => o.ConnectionName).ToList();
        }

        private string BuildEncryptionKey()
        {
            return Environment.UserName + Environment.MachineName;
        }

        /// <summary>
        /// Returns an empty string on success or the error message on failure. A failure to open
        /// returns before the try/finally, so CloseConnection runs only after a successful open.
        /// Exceptions thrown while loading tables still reach the caller, after the connection is
        /// closed.
        /// </summary>
        public string LoadTablesFromDatabase()
        {
            var db = LibraryFactory.GetDataHelper(View.Provider);

            try
            {
                db.OpenConnection();
            }
            catch (Exception ex)
            {
                // When the message shows the Access OLE DB provider is not registered, the user is
                // warned and the engine download is launched, and the message is still returned as
                // the error.
                if (ex.Message.Contains("The 'Microsoft.ACE.OLEDB.12.0' provider is not registered on the local machine"))
                {
                    View.MessageBoxWarning("The Access Database Engine is not installed.  Please install and then reboot.","No Access Database Engine");
                    ProcessUtil.Shell("https://download.microsoft.com/download/2/4/3/24375141-E08D-4803-AB0E-10F2E3A07AAA/AccessDatabaseEngine_x64.exe", string.Empty, ProcessWindowStyle.Hidden, false);
                    return ex.Message;
                }
                
                //Return exception
                return ex.Message;
            }

            try
            {
                SchemaCacheLogic cache = new SchemaCacheLogic();
                // Expired cache entries are dropped first, so the load below only finds a
                // still-valid entry for this connection name and provider.
                cache.ExpireCache();

                List<Table> tables = cache.LoadCache(ConnectionName, View.Provider);
                // A null result means a cache miss. The tables are then read from the database,
                // sorted by table name and cached for the next load.
                if (tables == null)
                {
                    tables = (from table in db.GetDatabaseTablesWithoutIndexesOrForeignKeys() orderby table.TableName select table).ToList();
                    cache.SaveCache(ConnectionName,View.Provider,tables);
                }
      
                //Order the fields
                foreach (var table in tables)
                {
                    // Fields are ordered with primary keys first, then fields that have a
                    // foreign-key table, then by column name. For example, Name, Id (key) and
                    // CustomerId (foreign key) become Id, CustomerId, Name. Cached and fresh
                    // tables are both reordered and reselected this way.
                    table.Fields = (from f in table.Fields orderby f.IsPrimaryKey descending, f.ForeignKeyTable != null descending, f.ColumnName select f).ToList();
                    table.MappingFromDatabase = true;
                    //Default to all tables/fields selected
                    table.Selected = true;

                    foreach (var field in table.Fields)
                    {
                        field.Selected = true;
                    }
                }
        
                // The view receives the full list before the first table is selected and all
                // tables are marked in the view.
                View.Tables = tables;
            
                //Auto select the first table
                View.SelectedTable = View.Tables.FirstOrDefault();

                //Select all tables
                View.SelectAllTables();

                return string.Empty;
            }

            finally
            {
                db.CloseConnection();
            }
        }

        public bool SelectProvider()
        {
            PickListParameters parameters = new PickListParameters();
            parameters.List = GetListOfProviders();

            parameters.Caption = "Choose the database type";

            // A null or empty pick means the user cancelled, so nothing changes and false is
            // returned.
            var selectedProvider = View.ShowPickList(parameters);
            if (!string.IsNullOrEmpty(selectedProvider))
            {
                SetProvider(selectedProvider);
                ProviderName = selectedProvider;

                return true;
            }

            return false;
        }

        private void SetProvider(string providerName)
        {
            View.Provider = ProviderFactory(providerName);
        }

        /// <summary>
        /// The provider for a name of the list or a provider class name; the Database Searcher (037)
        /// makes its providers here too.
        /// </summary>
        public static BaseDatabaseProvider ProviderFactory(string providerName)
        {
            // The match is case-sensitive. Several spellings and class names map to the same
            // provider, and every name in GetListOfProviders has a case here. Any other name
            // throws NotSupportedException.
            switch (providerName)
            {
                case "Firebird":
                case "FirebirdProvider":
                    return new FirebirdProvider();
                case "MS Access":
                case "MsAccessProvider":
                case "Microsoft Access":
                    return new MsAccessProvider();
                case "MySql":
                case "MySQL":
                case "MySqlProvider":
                    return new MySqlProvider();
                case "Oracle":
                case "OracleProvider":
                case "OracleManagedDataAccessProvider":
                    return new OracleManagedDataAccessProvider();
                case "PostgreSQL":
                case "PostgreSql":
                case "PostgreSqlProvider":
                    return new PostgreSqlProvider();
                case "SqLite":
                case "SqLiteProvider":
                    return new SqLiteProvider();
                case "SQL Server":
                case "SqlServerProvider":
                    return new SqlServerProvider();
                case "VistaDB":
                case "VistaDb":
                case "VistaDb5Net40Provider":
                case "VistaDB Version 5":
                    return new VistaDb5Net40Provider();
                    case "VistaDb6Provider":
                        case "VistaDB Version 6":
                        return new VistaDb6Provider();
                default:
                    throw new System.NotSupportedException("Unknown Provider: " + providerName);
            }
        }

        public static List<string> GetListOfProviders()
        {

            return new List<string>
            {
                "Firebird",
                "MS Access",
                "MySQL",
                "Oracle",
                "PostgreSql",
                "SqLite",
                "SQL Server",
                "VistaDB Version 5",
                "VistaDB Version 6"
            };
        }

        public void Connect(string connectionName)
        {
            // Any open connection on the current provider is closed first, because SetProvider
            // replaces View.Provider with a new instance.
            if (View.Provider != null)
                if (View.Provider.IsConnectionOpen)
                    View.Provider.CloseConnection();

            //Fetch the selected connection from the saved settings
            var results = LoadExistingConnections().First(o => o.ConnectionName == connectionName);
            SetProvider(results.ProviderName);
            ConnectionName = connectionName;
            ProviderName = results.ProviderName;
            // Set after SetProvider, because setting it before would put the string on the
            // instance about to be replaced.
            View.Provider.ConnectionString = results.ConnectionString;
            View.DatabaseName = results.DatabaseName;
            View.ServerName = results.ServerName;

            // Unlike NewConnection, a successful load here does not re-save the connection to the
            // recent list.
            string error = LoadTablesFromDatabase();
            if (string.IsNullOrEmpty(error))
            {
                View.ConnectionGood();
            }
            else
                View.ConnectionBad(error);
        }

        public void SelectTable(int index,bool selected)
        {
            // The index refers to View.Tables. An index outside the list throws
            // ArgumentOutOfRangeException.
            View.Tables[index].Selected = selected;
        }

        
    }
}
