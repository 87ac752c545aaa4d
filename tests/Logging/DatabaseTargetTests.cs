/*
 * Checks the database log targets against a real SQLite file and against MariaDB reached through
 * ODBC. Each test logs a few rows through Log and closes the library's connections, then opens its
 * own connection and reads the table back with Query. The MariaDB tests give their tables a random
 * suffix and drop what they create, so reruns against one server don't collide.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SQLite;
using KellermanSoftware.NetLoggingLibrary;
using KellermanSoftware.NetLoggingLibrary.Targets;
using Xunit;

namespace Tests.Logging
{
    public class DatabaseTargetTests : LoggingTestBase
    {
        /// <summary>The MariaDB of .ci/setup.d/logging.sh, through unixODBC and the MariaDB ODBC driver</summary>
        private const string MariaDb = "Driver={MariaDB Unicode};Server=127.0.0.1;Port=3306;Database=logtest;Uid=logtest;Pwd=logtest;";

        /// <summary>
        /// Takes only IDbConnection, so it serves both SQLite and ODBC. It runs any statement
        /// through ExecuteReader, and for statements that return no rows the DataTable is simply
        /// empty.
        /// </summary>
        private static DataTable Query(IDbConnection connection, string sql)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                var table = new DataTable();
                using (IDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }

                return table;
            }
        }

        [Fact]
        public void SqLiteTargetCreatesTableInsertsAndRolls()
        {
            string connectionString = "Data Source=" + PathOf("log.db");
            // MaxEntries 3 with 5 inserts: once old rows are rolled off, only "row 2" to "row 4"
            // remain.
            Use(new SqLiteTarget { ConnectionString = connectionString, TableName = "AppLog", MaxEntries = 3 });

            for (int i = 0; i < 5; i++)
            {
                var response = Log.Warn("row " + i, "extra");
                // On a fresh file, LoggingId runs 1 to 5, so ids keep rising even while old rows
                // are removed.
                Assert.Equal(i + 1, response.TargetResponses[0].LoggingId);
            }
            Log.CloseAllConnections();

            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                DataTable rows = Query(connection, "select Message, Additional, LogLevel from AppLog order by LogID");
                Assert.Equal(3, rows.Rows.Count);
                Assert.Equal("row 2", rows.Rows[0]["Message"]);
                Assert.Equal("row 4", rows.Rows[2]["Message"]);
                Assert.Equal("WARN", rows.Rows[2]["LogLevel"]);
                Assert.Equal("extra", rows.Rows[2]["Additional"]);
            }

            // ClearLog empties the table but leaves it in place, so the count query below still
            // works.
            Log.ClearLog();
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                Assert.Equal(0, Query(connection, "select * from AppLog").Rows.Count);
            }
        }

        [Fact]
        public void MySqlTargetCreatesTableAndProcedureOnMariaDb()
        {
            string table = "log_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var target = Use(new MySqlTarget { ConnectionString = MariaDb, TableName = table, MaxEntries = 2 });
            // The procedure name is derived from the table: "log_ab12cd34" gives
            // "SPINSERTLOG_AB12CD34".
            Assert.Equal("SPINSERT" + table.ToUpper(), target.StoredProcedureName);

            Log.Info("first");
            Log.Info("second");
            // The apostrophe checks that Additional reaches the server as a value and does not
            // break the statement.
            var response = Log.Error("third", "o'brien");
            Assert.True(response.TargetResponses[0].LoggingId > 0);
            Log.CloseAllConnections();

            using (var connection = new OdbcConnection(MariaDb))
            {
                connection.Open();
                DataTable rows = Query(connection, "select Message, Additional, LogLevel from " + table + " order by LogID");
                // With MaxEntries 2, only the last two of the three messages remain.
                Assert.Equal(new[] { "second", "third" }, new[] { rows.Rows[0]["Message"], rows.Rows[1]["Message"] });
                Assert.Equal("o'brien", rows.Rows[1]["Additional"]);
                Assert.Equal("ERROR", rows.Rows[1]["LogLevel"]);
                Query(connection, "drop procedure " + target.StoredProcedureName);
                Query(connection, "drop table " + table);
            }
        }

        [Fact]
        public void OdbcTargetRollsButStoresNullsOnMariaDb()
        {
            // A random suffix keeps this table apart from those of other runs on the same server.
            string table = "odbc_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = new OdbcConnection(MariaDb))
            {
                connection.Open();
                // The table is made by hand before the target is set up, with the columns that the
                // target's insert names.
                Query(connection, "create table " + table + " (LogID int auto_increment primary key, LogDate datetime, Message text, Additional text, " +
                                  "ElapsedMilliseconds float, LogLevel varchar(50), MachineName varchar(100), UserName varchar(100), " +
                                  "ProcessName varchar(100), CallingMethod varchar(255), LineNumber varchar(100))");
            }

            Use(new OdbcTarget { ConnectionString = MariaDb, TableName = table, MaxEntries = 2 });
            for (int i = 0; i < 5; i++)
            {
                Log.Debug("odbc " + i, "more " + i);
            }
            // A null LoggingException shows the inserts succeeded as far as the library can tell,
            // although the values arrive as NULL.
            Assert.Null(Log.LoggingException);
            Log.CloseAllConnections();

            using (var connection = new OdbcConnection(MariaDb))
            {
                connection.Open();
                DataTable rows = Query(connection, "select Message, Additional, LogLevel from " + table + " order by LogID");
                // The ODBC target trims before the insert to the newest MaxEntries + 1 rows. Its
                // given SQL names its markers (@LogDate, ...), which the MariaDB ODBC driver does
                // not bind: the server reads them as unset session variables, so every value is NULL.
                Assert.Equal(4, rows.Rows.Count);
                foreach (DataRow row in rows.Rows)
                {
                    Assert.Equal(DBNull.Value, row["Message"]);
                    Assert.Equal(DBNull.Value, row["Additional"]);
                    Assert.Equal(DBNull.Value, row["LogLevel"]);
                }
                Query(connection, "drop table " + table);
            }
        }
    }
}
