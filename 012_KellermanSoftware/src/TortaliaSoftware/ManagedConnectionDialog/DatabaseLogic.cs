/*
 * Builds a fixed catalog of databases and their connection string providers, and opens the
 * matching dialog for a chosen provider. The Databases getter fills the catalog on first use by
 * calling one private Build method per database. It caches the catalog in _databases and returns a
 * name-sorted copy on every read. GetProvidersByDatabaseName searches that sorted copy by exact
 * name and returns the cached Providers list itself. ShowForm does not use the catalog: it only
 * switches on the provider's DialogType to pick a form.
 */
using System;
using System.Collections.Generic;
using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;
using System.Windows.Forms;
using System.Linq;

namespace TortaliaSoftware.ManagedConnectionDialog
{
    public class DatabaseLogic
    {

        #region Public Members

        /// <summary>
        /// Method that displays the correct dialog based on the registered provider
        /// </summary>
        public DialogResult ShowForm(BaseConnectionStringProvider connectionStringProvider)
        {
            // A null provider fails here with a NullReferenceException before any form is created.
            switch (connectionStringProvider.DialogType)
            {
                case DialogType.Simple:
                    // Each branch passes the provider to the form's constructor and returns
                    // ShowDialog's result, so the call blocks until that form closes.
                    Simple simple = new Simple(connectionStringProvider);
                    return simple.ShowDialog();
                case DialogType.Trusted:
                    Trusted trusted = new Trusted(connectionStringProvider);
                    return trusted.ShowDialog();
                case DialogType.Oracle:
                    Oracle oracle = new Oracle(connectionStringProvider);
                    return oracle.ShowDialog();
                default:
                    {
                        // Any DialogType value other than Simple, Trusted or Oracle ends up here,
                        // and the message carries the enum value's name.
                        throw new Exception("Unknown Dialog Type: " + connectionStringProvider.DialogType.ToString());
                    }
            }
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Null until Databases is first read; after that it holds the one catalog that every later
        /// read draws from.
        /// </summary>
        private List<Database> _databases;


        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a list of databases and their respective providers
        /// </summary>
        public List<Database> Databases
        {
            // Reading this property is the only path that fills the cache, and
            // GetProvidersByDatabaseName goes through it as well.
            get
            {
                // The catalog is built once; later reads skip this block and reuse the same
                // Database and provider instances.
                if (_databases == null)
                {
                    _databases = new List<Database>();

                    // Insertion order only matters for ties, because the result is sorted by name
                    // below; Excel, added last, is still returned before FileMaker.
                    _databases.Add(BuildSqlServer());
                    _databases.Add(BuildOracle());
                    _databases.Add(BuildMySQL());
                    _databases.Add(BuildFirebird());
                    _databases.Add(BuildSqlite());
                    _databases.Add(BuildMicrosoftAccess());
                    _databases.Add(BuildPostgreSql());
                    _databases.Add(BuildIbmDb2());
                    _databases.Add(BuildSybaseAdaptive());
                    _databases.Add(BuildSybaseAdvantage());
                    _databases.Add(BuildTeradata());
                    _databases.Add(BuildFileMaker());
                    _databases.Add(BuildVistaDb());
                    _databases.Add(BuildInformix());
                    _databases.Add(BuildIngres());
                    _databases.Add(BuildWindowsAzure());
                    _databases.Add(BuildExcel());

                }

                // OrderBy with ToList makes a new list on each read. Adding or removing entries in
                // the returned list leaves the cache unchanged, but the Database objects inside
                // are the cached ones, so changes to them persist.
                return _databases.OrderBy(o => o.Name).ToList();
            }
        }





        #endregion

        #region Private Methods


        /// <summary>
        /// Each Build method creates one Database and adds its providers, and the Providers list
        /// keeps them in the order added; here that is Excel2007 first, then Excel97.
        /// </summary>
        private Database BuildExcel()
        {
            var database = new Database("Excel");

            database.Providers.Add(new Excel2007ConnectionStringProvider());
            database.Providers.Add(new Excel97ConnectionStringProvider());

            return database;
        }

        private Database BuildWindowsAzure()
        {
            var database = new Database("Windows Azure");

            database.Providers.Add(new WindowsAzureStorageConnectionStringProvider());
            database.Providers.Add(new WindowsAzureServiceBusConnectionStringProvider());

            return database;
        }

        private Database BuildIngres()
        {
            var database = new Database("Ingres");
            database.Providers.Add(new IngresConnectionStringProvider());
            return database;
        }

        private Database BuildInformix()
        {
            var database = new Database("Informix");
            database.Providers.Add(new InformixConnectionStringProvider());
            return database;
        }

        private Database BuildVistaDb()
        {
            var database = new Database("VistaDB");

            // The three providers go in descending order of the number in their names, and the
            // list presents them in that order.
            database.Providers.Add(new VistaDb6ConnectionStringProvider());
            database.Providers.Add(new VistaDb5ConnectionStringProvider());
            database.Providers.Add(new VistaDb4ConnectionStringProvider());
            return database;
        }

        private Database BuildFileMaker()
        {
            var database = new Database("FileMaker");
            database.Providers.Add(new FileMakerProOdbcConnectionStringProvider());
            return database;
        }

        private Database BuildTeradata()
        {
            var database = new Database("Teradata");

            database.Providers.Add(new TeradataConnectionStringProvider());

            return database;
        }

        private Database BuildSybaseAdvantage()
        {
            var database = new Database("Sybase Advantage");

            database.Providers.Add(new SybaseAdvantageNetConnectionStringProvider());
            database.Providers.Add(new SybaseAdvantageOleDbConnectionStringProvider());
            return database;
        }

        private Database BuildSybaseAdaptive()
        {
            var database = new Database("Sybase Adaptive");

            database.Providers.Add(new SybaseAdaptiveAseConnectionStringProvider());
            database.Providers.Add(new SybaseAdaptiveAseOleDbConnectionStringProvider());
            return database;
        }

        private Database BuildIbmDb2()
        {
            var database = new Database("IBM DB2");

            database.Providers.Add(new IbmDb2NetConnectionStringProvider());
            database.Providers.Add(new IbmDb2OleDbConnectionStringProvider());
            database.Providers.Add(new IbmDb2MicrosoftOleDbConnectionStringProvider());
            return database;
        }

        private Database BuildPostgreSql()
        {
            var database = new Database("PostgreSQL");

            database.Providers.Add(new PostgreSqlDotConnectConnectionStringProvider());
            database.Providers.Add(new PostgreSqlOleDbConnectionStringProvider());
            return database;
        }

        private Database BuildMicrosoftAccess()
        {
            var database = new Database("Microsoft Access");

            database.Providers.Add(new MicrosoftAccessOle12ConnectionStringProvider());
            database.Providers.Add(new MicrosoftAccessOle4ConnectionStringProvider());
            return database;
        }

        private Database BuildSqlServer()
        {
            var database = new Database("SQL Server");

            database.Providers.Add(new SqlServerNetConnectionStringProvider());

            return database;
        }

        private Database BuildOracle()
        {
            var database = new Database("Oracle");
            database.Providers.Add(new OracleNetConnectionStringProvider());
            return database;
        }

        private Database BuildMySQL()
        {
            var database = new Database("MySQL");
            database.Providers.Add(new MySqlNetConnectionStringProvider());
            return database;
        }

        private Database BuildFirebird()
        {
            var database = new Database("Firebird");
            database.Providers.Add(new FirebirdConnectionStringProvider());
            return database;
        }

        private Database BuildSqlite()
        {
            var database = new Database("SQLite");
            database.Providers.Add(new SqliteConnectionStringProvider());
            return database;
        }

        /// <summary>
        /// Gets a list of providers given a database name
        /// </summary>
        public List<BaseConnectionStringProvider> GetProvidersByDatabaseName(string databaseName)
        {
            // Matching uses == on strings, so it is exact and case-sensitive, and a name with no
            // match makes First throw InvalidOperationException. The returned list is the cached
            // Database's own Providers list, so changes to it show in later calls. Each call also
            // re-sorts the whole catalog through the Databases getter.
            return (Databases.First(o => o.Name == databaseName).Providers);
        }
        #endregion

    }
}
