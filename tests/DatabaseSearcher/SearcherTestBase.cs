using System;
using System.IO;
using KellermanSoftware.DatabaseSearcher.Logic;
using KellermanSoftware.NetDataAccessLayer;
using TortaliaSoftware.DatabaseSearcher.Entities;

namespace Tests.DatabaseSearcher
{
    /// <summary>
    /// A saved connection as the program keeps it (name, provider name of the pick list, connection
    /// string), its data helper made by DatabaseCommon, and the search parameters frmMain builds.
    /// Connection names are new for each test, so the schema cache files of tests do not meet.
    /// </summary>
    public abstract class SearcherTestBase : IDisposable
    {
        protected readonly ConnectionEntity Connection;
        protected readonly DataHelper Db;

        protected SearcherTestBase(string providerType, string connectionString)
        {
            Connection = new ConnectionEntity
            {
                ConnectionName = "test" + Guid.NewGuid().ToString("N"),
                ProviderType = providerType,
                ConnectionString = connectionString
            };
            Db = DatabaseCommon.DataHelperFactory(Connection);
        }

        /// <summary>
        /// The database the search looks in.
        /// </summary>
        protected abstract string Database { get; }

        protected SearchParms NewParms(string from)
        {
            SearchParms parms = new SearchParms();
            parms.Db = DatabaseCommon.DataHelperFactory(Connection);
            parms.ConnectionName = Connection.ConnectionName;
            parms.Databases.Add(Database);
            parms.FromSearchTerm = from;
            parms.ToSearchTerm = string.Empty;
            parms.MaxColumnLength = 8000;
            parms.IgnoreMaxRows = 10000000;
            parms.TopRows = 100;
            return parms;
        }

        public virtual void Dispose()
        {
            Db.Dispose();
            string dir = TortaliaSoftware.DatabaseSearcher.Logic.Util.GetAppDataDirectory();
            foreach (string file in Directory.GetFiles(dir, Connection.ConnectionName + "*.bin"))
                File.Delete(file);
        }
    }
}
