/*
 * Adapts the shared provider base to SQL Server by supplying the driver names used for reflection
 * or factory loading and the "@" parameter prefix. Table and database existence are answered by
 * single-value catalog queries.
 */
using System;
using System.Collections.Generic;

namespace KellermanSoftware.NetCachingLibrary.DatabaseProviders
{
    /// <summary>
    /// A database provider for SQL Server
    /// </summary>
    public class SqlServerDatabaseProvider : BaseDatabaseProvider
    {
        public SqlServerDatabaseProvider()
            : base("System.Data.SqlClient", "System.Data", "System.Data.SqlClient.SqlConnection", "System.Data.SqlClient.SqlCommand")
        {
            ParameterPrefix = "@";
        }

        public override bool TableExists(string tableName)
        {
            // The parameter is added as "TableName", and the base class prefixes it to
            // "@TableName" to match this text. Only base tables count, so a view with the given
            // name yields false.
            String sql = "SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME=@TableName";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("TableName", tableName);

            object value = ExecuteScalar(sql, parameters);

            return (value != null && value != DBNull.Value);
        }

        public override string GetTruncateSql(string tableName)
        {
            return "TRUNCATE TABLE " + tableName;
        }

        public override string ParameterPrefix { get; set; }

        public override bool DatabaseExists(string databaseName)
        {
            // Checked first because ExecuteScalar opens a connection from this string.
            if (String.IsNullOrEmpty(ConnectionString))
            {
                throw new InvalidOperationException("Connection string is empty");
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("DatabaseName", databaseName);

            object value = ExecuteScalar("SELECT db_id(@DatabaseName)", parameters);

            // db_id returns NULL for an unknown name, which arrives here as DBNull and gives
            // false.
            return (value != null && value != DBNull.Value);
        }

        public override void CreateDatabase(string databaseName)
        {

        }

        public override DateTime GetDatabaseServerDate()
        {
            return DateTime.Now;
        }

    }
}
