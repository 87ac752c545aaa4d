/*
 * Runs the searcher's connect, database-list and text-search logic against live MariaDB and
 * PostgreSQL servers. The abstract base, built on SearcherTestBase, creates a uniquely named table
 * with two rows in its constructor and drops it in Dispose before the base cleanup. The two
 * subclasses supply only the provider type, a working connection string and one with a wrong
 * password. A second class in the same collection builds a connection string through the window's
 * connection dialog and checks that it connects.
 */
using System;
using System.Linq;
using KellermanSoftware.DatabaseSearcher.Logic;
using TortaliaSoftware.DatabaseSearcher.Entities;
using Xunit;

namespace Tests.DatabaseSearcher
{
    /// <summary>
    /// Connect, list the databases and search on the servers .ci/setup.d/dal.sh starts (database
    /// daltest, user dal); each test fills a table of its own.
    /// </summary>
    [Collection("DatabaseSearcher")]
    public abstract class ServerSearchTests : SearcherTestBase
    {
        /// <summary>
        /// 12 hex characters of a GUID keep the name short but distinct, so concurrent runs sharing
        /// the server database do not clash.
        /// </summary>
        private readonly string _table = "dbs" + Guid.NewGuid().ToString("N").Substring(0, 12);

        protected ServerSearchTests(string providerType, string connectionString)
            : base(providerType, connectionString)
        {
            // The table name is concatenated because identifiers cannot be bound as parameters; it
            // comes only from the GUID.
            Db.ExecuteNonQuery("CREATE TABLE " + _table + " (Id INT PRIMARY KEY, Email VARCHAR(100))");
            Db.ExecuteNonQuery("INSERT INTO " + _table + " VALUES (1, 'ann@hotmail.com')");
            Db.ExecuteNonQuery("INSERT INTO " + _table + " VALUES (2, 'bob@example.com')");
        }

        protected override string Database
        {
            get { return "daltest"; }
        }

        protected abstract string WrongPasswordConnectionString { get; }

        public override void Dispose()
        {
            // The table is dropped while Db is still usable, then the base cleanup runs.
            Db.ExecuteNonQuery("DROP TABLE " + _table);
            base.Dispose();
        }

        // Job 2: connect, and list the server's databases
        [Fact]
        public void ConnectsAndListsTheDatabases()
        {
            // ConnectTest returns an empty string on success and error text otherwise, as the
            // wrong-password case shows.
            Assert.Equal(string.Empty, DatabaseCommon.ConnectTest(Connection));
            Assert.Contains("daltest", DatabaseCommon.GetDatabaseList(Connection));

            ConnectionEntity wrong = new ConnectionEntity { ConnectionName = "wrong", ProviderType = Connection.ProviderType, ConnectionString = WrongPasswordConnectionString };
            Assert.NotEqual(string.Empty, DatabaseCommon.ConnectTest(wrong));
        }

        // Job 3: a text search in the server's database
        [Fact]
        public void TextSearchFindsTheRow()
        {
            SearchParms parms = NewParms("%hotmail.com%");
            // The include filter limits the search to this test's table, so tables from other
            // tests add no results.
            parms.TableIncludeFilter.Add(_table);
            new SearchLogic().SearchDatabases(parms);

            SearchResult result = parms.Results.Single();
            // Case is ignored because the server may report the table name in a different case.
            Assert.Equal(_table, result.TableName, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(1, result.Matches);
            // The matched row is the first one inserted, Id 1.
            Assert.Equal(1, Convert.ToInt32(result.TableResult.Rows[0]["Id"]));
        }
    }

    public class MariaDbSearchTests : ServerSearchTests
    {
        public MariaDbSearchTests()
            : base("MySQL", "Server=127.0.0.1;Port=3306;Database=daltest;Uid=dal;Pwd=dal;SslMode=None;AllowPublicKeyRetrieval=true")
        {
        }

        /// <summary>
        /// Identical to the working string except the password, so only authentication fails.
        /// </summary>
        protected override string WrongPasswordConnectionString
        {
            get { return "Server=127.0.0.1;Port=3306;Database=daltest;Uid=dal;Pwd=wrong;SslMode=None;AllowPublicKeyRetrieval=true"; }
        }
    }

    public class PostgreSqlSearchTests : ServerSearchTests
    {
        public PostgreSqlSearchTests()
            : base("PostgreSql", "Host=127.0.0.1;Port=5432;Database=daltest;Username=dal;Password=dal")
        {
        }

        protected override string WrongPasswordConnectionString
        {
            get { return "Host=127.0.0.1;Port=5432;Database=daltest;Username=dal;Password=wrong"; }
        }
    }
}

namespace Tests.DatabaseSearcher
{
    using System.Reflection;
    using TortaliaSoftware.DatabaseSearcher;
    using TortaliaSoftware.ManagedConnectionDialog;
    using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;

    /// <summary>
    /// Job 1: the connection dialog the main window opens for a database type builds a connection
    /// string that the program's data helper connects with.
    /// </summary>
    [Collection("DatabaseSearcher")]
    public class ConnectionDialogTests
    {
        [Theory]
        [InlineData("MySQL")]
        [InlineData("PostgreSql")]
        public void DialogConnectionStringConnects(string databaseType)
        {
            using (frmMain form = new frmMain())
            {
                // The private GetConnectionDialog, given a database type, returns that type's
                // connection string provider.
                BaseConnectionStringProvider csp = (BaseConnectionStringProvider)typeof(frmMain)
                    .GetMethod("GetConnectionDialog", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { databaseType });
                csp.SetValue(DataKey.ServerName, "127.0.0.1");
                csp.SetValue(DataKey.DatabaseName, "daltest");
                csp.SetValue(DataKey.UserName, "dal");
                csp.SetValue(DataKey.Password, "dal");

                // The built string is wrapped in a ConnectionEntity of the same provider type so
                // ConnectTest can use it.
                ConnectionEntity entity = new ConnectionEntity { ConnectionName = "dialog", ProviderType = databaseType, ConnectionString = csp.BuildConnectionString() };
                Assert.Equal(string.Empty, KellermanSoftware.DatabaseSearcher.Logic.DatabaseCommon.ConnectTest(entity));
            }
        }
    }
}
