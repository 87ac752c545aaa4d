/*
 * Runs the caching library's storage providers through one shared round trip against file,
 * isolated storage, Ninja database, SQLite and MySQL stores, then checks details the round trip
 * does not reach. Each round-trip test passes a factory, so the two instances it builds point at
 * the same store, and the second can only pass by reading what the first persisted. Two nested
 * subclasses reach protected members: one sends the base provider's SQL sync path to an in-memory
 * SQLite connection, and the other records the statements the Access provider would send instead
 * of running them.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using KellermanSoftware.Caching;
using KellermanSoftware.Caching.CacheProviders;
using KellermanSoftware.NinjaDatabasePro;
using MySql.Data.MySqlClient;
using Xunit;

namespace Tests.Caching
{
    /// <summary>
    /// Job 7: each storage provider saves, loads, deletes and clears, and a second instance reads
    /// what the first one stored. SQLite and MySQL (MariaDB from .ci/setup.d) create their tables
    /// in Setup. A corrupt entry fails ValidateLoad.
    /// </summary>
    public class ProviderJobTests
    {
        /// <summary>
        /// The MySQL test creates uniquely named tables in this fixed test database and drops them
        /// at the end, so separate runs do not collide.
        /// </summary>
        internal const string MySqlConnection = "Server=127.0.0.1;Port=3306;Database=cachetest;Uid=dal;Pwd=dal;SslMode=None;AllowPublicKeyRetrieval=true";

        /// <summary>
        /// Runs the same script for every provider, and the order of steps matters. The second
        /// block asserts on state left by the first, so the factory must give instances that share
        /// one store. ClearAll comes first so the count is exact whatever an earlier run left. o1
        /// is deleted before the first instance closes, so the second instance sees a count of 1.
        /// </summary>
        private static void RoundTrip(Func<StorageProvider> make)
        {
            using (var first = make())
            {
                first.ClearAll();
                // p1 is saved with the dependency key "dep", which ClearByDependency uses later;
                // o1 is saved without one.
                first.Save("p1", Person.Make("Pia"), 30, new List<string> { "dep" });
                first.Save("o1", new Order { Number = 9, Text = "nine" });
                Assert.Equal("Pia", first.Load<Person>("p1").Name);
                Assert.Equal(2, first.CacheCount);
                // Only a positive size is asserted, not an exact value.
                Assert.True(first.CacheSize > 0);
                first.Delete("o1");
                // Loading a deleted key is expected to return null rather than throw.
                Assert.Null(first.Load<Order>("o1"));
            }

            using (var second = make())
            {
                // This is a fresh instance on the same store, so it only passes if p1 was
                // persisted by the first instance.
                var pia = second.Load<Person>("p1");
                Assert.NotNull(pia);
                // The tags are compared element by element, so the stored item must bring back its
                // list contents, not just its name.
                Assert.Equal(new List<string> { "a", "b" }, pia.Tags);
                Assert.Equal(1, second.CacheCount);
                // p1 is the only entry left and it was saved with "dep", so clearing by that key
                // must empty the store.
                second.ClearByDependency("dep");
                Assert.Equal(0, second.CacheCount);
                second.Save("p2", Person.Make("Two"));
                // ClearAll must also remove entries that this instance saved after it was created.
                second.ClearAll();
                Assert.Null(second.Load<Person>("p2"));
            }
        }

        [Fact]
        public void FileProviderKeepsItemsBetweenInstances()
        {
            string dir = CacheJobTests.TempDir();
            // Both instances get the same directory, so the second one reads the files the first
            // one wrote.
            RoundTrip(() => new FileCacheProvider { CachePath = dir });
        }

        [Fact]
        public void IsolatedStorageProviderKeepsItemsBetweenInstances()
        {
            // A new store name for each run keeps this test from reading entries that earlier runs
            // left in the isolated store.
            string path = "caching-test-" + Guid.NewGuid().ToString("N");
            RoundTrip(() => new IsolatedStorageProvider { CachePath = path });
        }

        [Fact]
        public void NinjaProviderKeepsItemsBetweenInstances()
        {
            string dir = CacheJobTests.TempDir();
            RoundTrip(() => new NinjaDbProCacheProvider { DatabaseDirectory = dir, DatabaseName = "Cache", DatabaseStorageLocation = new FileDatabase() });
        }

        [Fact]
        public void NinjaProviderHandsItsLicenceToTheDatabase()
        {
            string dir = CacheJobTests.TempDir();
            // The licence key here is not a valid key, so the first Save failing shows that the
            // provider passes its user name and key on to the database.
            var cache = new NinjaDbProCacheProvider { DatabaseDirectory = dir, DatabaseName = "Cache", DatabaseStorageLocation = new FileDatabase(), NinjaDbProUserName = "Someone", NinjaDbProLicenseKey = "not-a-key" };
            Assert.ThrowsAny<Exception>(() => cache.Save("k", Person.Make("X")));
        }

        [Fact]
        public void SqLiteProviderCreatesItsTablesAndKeepsItems()
        {
            string file = Path.Combine(CacheJobTests.TempDir(), "cache.db");
            string cs = "Data Source=" + file;
            // The database file does not exist yet, so the provider must create its own tables
            // before the round trip can pass.
            RoundTrip(() => new SqLiteCacheProvider { ConnectionString = cs });

            using (var conn = new SQLiteConnection(cs))
            {
                conn.Open();
                // A count of 2 from SQLite's schema table means both the cache table and the sync
                // table exist; Convert.ToInt64 keeps the comparison independent of the boxed type
                // that ExecuteScalar returns.
                var cmd = new SQLiteCommand("SELECT COUNT(*) FROM SQLITE_MASTER WHERE TYPE = 'table' AND NAME IN ('CacheTable', 'SyncTable')", conn);
                Assert.Equal(2L, Convert.ToInt64(cmd.ExecuteScalar()));
            }
        }

        [Fact]
        public void SqLiteProviderRefusesStoredProcedures()
        {
            // Setting the property is itself expected to throw, because SQLite has no stored
            // procedures.
            Assert.ThrowsAny<Exception>(() => new SqLiteCacheProvider { UseStoredProcedures = true });
        }

        [Fact]
        public void ACorruptEntryFailsValidateLoad()
        {
            string file = Path.Combine(CacheJobTests.TempDir(), "corrupt.db");
            string cs = "Data Source=" + file;
            // The first instance writes one valid entry and is disposed before the raw SQL edit
            // below.
            using (var cache = new SqLiteCacheProvider { ConnectionString = cs })
                cache.Save("bad", Person.Make("Bad"));

            using (var conn = new SQLiteConnection(cs))
            {
                conn.Open();
                // Nulls the stored value directly, so the entry's data no longer matches what the
                // provider recorded about it.
                new SQLiteCommand("UPDATE CacheTable SET CacheValue = NULL", conn).ExecuteNonQuery();
            }

            using (var cache = new SqLiteCacheProvider { ConnectionString = cs })
            {
                // Checking the message ties the failure to the BytesUsed check, not to just any
                // exception during load.
                var e = Assert.ThrowsAny<Exception>(() => cache.Load<Person>("bad"));
                Assert.Contains("BytesUsed", e.Message);
            }
        }

        /// <summary>
        /// Keeps the Oracle provider's plain SQL sync logic but sends every statement to a SQLite
        /// connection, so that logic runs without an Oracle server.
        /// </summary>
        private class OracleOnSqLite : OracleCacheProvider
        {
            private readonly SQLiteConnection _db;

            public OracleOnSqLite(SQLiteConnection db)
            {
                _db = db;
            }

            /// <summary>
            /// Builds a command on the shared connection and binds each dictionary entry as a named
            /// parameter, using its key as the name.
            /// </summary>
            private SQLiteCommand Command(string sql, Dictionary<string, object> parms)
            {
                var command = new SQLiteCommand(sql, _db);
                foreach (var parm in parms)
                    command.Parameters.AddWithValue(parm.Key, parm.Value);
                return command;
            }

            protected override int ExecuteNonQuery(string sql) { return Command(sql, new Dictionary<string, object>()).ExecuteNonQuery(); }
            protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms) { return Command(sql, parms).ExecuteNonQuery(); }
            protected override object ExecuteScalar(string sql, Dictionary<string, object> parms) { return Command(sql, parms).ExecuteScalar(); }
            /// <summary>
            /// The local clock serves as the server date, which keeps it comparable with the
            /// DateTime.Now values the test passes in.
            /// </summary>
            protected override DateTime GetDatabaseServerDate() { return DateTime.Now; }

            public void CreateTables() { CreateSyncTable(); }
            public void Change() { UpdateSyncBySql(); }
            /// <summary>
            /// Records when the reader last loaded, then asks the base SQL path whether the sync
            /// table shows a later change.
            /// </summary>
            public bool ChangedSince(DateTime loaded) { OtherServerDate = loaded; return IsCacheChangedBySql(); }
        }

        [Fact]
        public void AChangeByAnotherInstanceIsSeenOnThePlainSqlPath()
        {
            // the base provider's SQL path (Oracle's, no Oracle here) on a SQLite sync table
            using (var db = new SQLiteConnection("Data Source=:memory:"))
            {
                db.Open();
                // An in-memory SQLite database lives only as long as its connection, so both
                // instances must share that connection to see each other's writes.
                var reader = new OracleOnSqLite(db);
                var writer = new OracleOnSqLite(db);
                reader.CreateTables();
                // One minute in the past, so a change written now counts as later.
                DateTime loaded = DateTime.Now.AddMinutes(-1);
                // Right after the tables are created, the test expects no change to be reported.
                Assert.False(reader.ChangedSince(loaded));

                writer.Change();
                Assert.True(reader.ChangedSince(loaded));
                // A second change by the writer must keep the answer true, so repeated changes to
                // the sync table are handled.
                writer.Change();
                Assert.True(reader.ChangedSince(loaded));
                // A load time one minute ahead is later than both changes, so nothing counts as
                // changed.
                Assert.False(reader.ChangedSince(DateTime.Now.AddMinutes(1)));
            }
        }

        /// <summary>
        /// Captures the SQL that the Access provider builds instead of running it, and reports one
        /// affected row for each statement.
        /// </summary>
        private class AccessStatements : MsAccessCacheProvider
        {
            public readonly List<string> Sql = new List<string>();

            protected override int ExecuteNonQuery(string sql, Dictionary<string, object> parms)
            {
                Sql.Add(sql);
                return 1;
            }

            public void SaveList(Dictionary<string, CacheInfo> list)
            {
                // Gives the test access to the protected list save, so it can pass in a single
                // entry.
                SaveListBySql(list);
            }
        }

        [Fact]
        public void AccessProviderWritesLastUsedInAnyCulture()
        {
            // no Access here: the statement the provider sends is read instead
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under de-DE this date would print as 31.01.2024 10:05:00, so a culture-dependent
                // format would miss the expected text.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var access = new AccessStatements();
                // Day 31 cannot be a month, so a day and month written in swapped order would show
                // up in the expected text.
                var info = new CacheInfo { CacheGuid = "g", LastUsed = new DateTime(2024, 1, 31, 10, 5, 0), TimesUsed = 3, IsDirty = true };
                access.SaveList(new Dictionary<string, CacheInfo> { { "k", info } });
                // Only the first captured statement is checked: it must hold the date as
                // yyyy-MM-dd HH:mm:ss and the usage count.
                Assert.Contains("LastUsed = '2024-01-31 10:05:00', TimesUsed = 3", access.Sql[0]);
            }
            finally
            {
                // Restores the culture even when an assertion fails, so later tests on this thread
                // are not affected.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MySqlProviderCreatesItsTablesAndKeepsItems()
        {
            // Eight hex characters from a new GUID give each run its own table names, for example
            // Cache1a2b3c4d and Cache1a2b3c4dSync.
            string table = "Cache" + Guid.NewGuid().ToString("N").Substring(0, 8);
            RoundTrip(() => new MySqlProvider { ConnectionString = MySqlConnection, CacheTableName = table, SyncTableName = table + "Sync" });

            using (var conn = new MySqlConnection(MySqlConnection))
            {
                conn.Open();
                // Counts both generated names in the current database's schema, passing them as
                // parameters rather than in the SQL text.
                var cmd = new MySqlCommand("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name IN (@a, @b)", conn);
                cmd.Parameters.AddWithValue("@a", table);
                cmd.Parameters.AddWithValue("@b", table + "Sync");
                Assert.Equal(2L, Convert.ToInt64(cmd.ExecuteScalar()));
                // Table names cannot be passed as parameters, so the DROP statement is built by
                // joining the generated names.
                new MySqlCommand("DROP TABLE " + table + ", " + table + "Sync", conn).ExecuteNonQuery();
            }
        }
    }
}
