/*
 * Adapts the shared provider base to SQLite, where a database is a single file. Existence and
 * creation work on the file system and take a path as the argument, while table existence is read
 * from the connection's schema metadata.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.IO;

namespace KellermanSoftware.NetCachingLibrary.DatabaseProviders
{
    /// <summary>
    /// A database provider for Sqlite
    /// </summary>
    public class SqliteDatabaseProvider : BaseDatabaseProvider
    {
        public SqliteDatabaseProvider() : base("System.Data.SQLite", "System.Data.SQLite", "System.Data.SQLite.SQLiteConnection", "System.Data.SQLite.SQLiteCommand")
        {
            ParameterPrefix = "@";
        }

        public override DateTime GetDatabaseServerDate()
        {
            return DateTime.Now;
        }

        public sealed override string ParameterPrefix { get; set; }

        public override string GetTruncateSql(string tableName)
        {
            // SQLite has no TRUNCATE statement, so the table is cleared with an unfiltered DELETE.
            return "DELETE FROM " + tableName;
        }

        public override bool DatabaseExists(string filePath)
        {
            // Double quotes are stripped so that a quoted path such as "\"cache.db\"" is tested as
            // cache.db.
            filePath = filePath.Replace("\"", String.Empty);
            return File.Exists(filePath);
        }

        public override void CreateDatabase(string filePath)
        {
            filePath = filePath.Replace("\"", String.Empty);

            string directory = Path.GetDirectoryName(filePath);
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The using block only closes the new zero-length file at once; SQLite opens an empty
            // file as an empty database.
            using (File.Create(filePath)) { };
        }

        public override bool TableExists(string tableName)
        {
            OpenConnection();

            String[] restrictions = { null, null, tableName, null };

            // A table counts as existing when the Columns schema, filtered on the name in the
            // third restriction slot, returns at least one row.
            return ((DbConnection)Connection).GetSchema("Columns", restrictions).Rows.Count > 0;
        }

        /// <summary>
        /// Pulls the path from the connection string or null if not found
        /// </summary>
        public string GetDatabasePathFromConnectionString()
        {
            if (String.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            // The match ignores case but not spacing. "data source=cache.db;Version=3" yields
            // "cache.db", and the original casing of the path is kept. "Data Source = cache.db" is
            // not found and gives null.
            int idx = ConnectionString.ToUpper().IndexOf("Data Source=".ToUpper());
            if (idx != -1)
            {
                string[] tokens = ConnectionString.Substring(idx + "Data Source=".Length).Split(';');
                if (tokens.Length > 0)
                {
                    return tokens[0];
                }
            }
            return null;
        }
    }
}
