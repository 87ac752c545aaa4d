using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;

using TortaliaSoftware.NetDataAccessLayer;
using TortaliaSoftware.NetDataAccessLayer.Attributes;

#pragma warning disable 1591
namespace TortaliaSoftware.NetDataAccessLayer.Providers
{
    /// <summary>
    /// Supports VistaDB
    /// </summary>
    public class VistaDbProvider : BaseStoredProcedureProvider, IIdentity, ITopProvider, IPagingProvider
    {
        /// <summary>
        /// Provider
        /// </summary>
        public VistaDbProvider()
            : base(
                "VistaDB.4",
                "VistaDB.4",
                "VistaDB.Provider.VistaDBConnection",
                "VistaDB.Provider.VistaDBCommand")
        {
            // Named parameters in generated SQL are written with this prefix, for example @Id.
            ParameterPrefix = "@";
        }

        /// <summary>
        /// The token used for Parameter place holders
        /// </summary>
        public sealed override string ParameterPrefix
        {
            get; set;
        }

        /// <summary>
        /// Database name
        /// </summary>
        public override string DatabaseName
        {
            get
            {
                // The name is worked out again from the current connection string on every read,
                // so it follows later changes to ConnectionString.
                return GetDatabaseNameFromConnectionString();
            }
        }

        /// <summary>
        /// Returns the TOP clause for a SELECT statement
        /// </summary>
        /// <param name="maxRecords">Max records</param>
        /// <returns>The top clause</returns>
        public string GetTopClause(long maxRecords)
        {
            // No check is made on the value, so zero or a negative number is put into the SQL
            // exactly as given.
            return string.Format("TOP {0}", maxRecords);
        }

        /// <summary>
        /// Gets the Database Type for a given DbType
        /// </summary>
        /// <param name="dbType">The DbType</param>
        /// <returns>The Database Type</returns>
        public override string GetDatabaseTypeForDbType(DbType dbType)
        {
            // Only the DbTypes listed here can be used in generated DDL. Any other type, such as
            // UInt32 or DateTimeOffset, throws instead of falling back to a default.
            switch (dbType)
            {
                // This mapping is not the reverse of GetDbType. For example, Date becomes
                // SmallDateTime here, while GetDbType reads both datetime and smalldatetime back
                // as Date. So a type can change when a schema is read and then written again.
                case DbType.Int64:
                    return "BigInt";
                case DbType.Int32:
                    return "Int";
                case DbType.Boolean:
                    return "Bit";
                case DbType.AnsiStringFixedLength:
                    return "Char";
                case DbType.Date:
                    return "SmallDateTime";
                case DbType.Decimal:
                    return "Decimal";
                case DbType.Single:
                    return "Real";
                case DbType.Binary:
                    return "Image";
                case DbType.StringFixedLength:
                    return "NChar";
                case DbType.String:
                    return "NText";
                case DbType.AnsiString:
                    return "NVarChar";
                case DbType.Double:
                    return "Float";
                case DbType.Int16:
                    return "SmallInt";
                case DbType.Guid:
                    return "UniqueIdentifier";
                case DbType.Byte:
                    return "TinyInt";
                case DbType.DateTime:
                    return "DateTime";
                default:
                    throw new NotSupportedException(string.Format("DbType {0} is not supported by this provider.", dbType));
            }
        }

        /// <summary>
        /// Gets the Create Table SQL. Needed for derived classes
        /// </summary>
        /// <param name="table">The table</param>
        /// <returns>The SQL statement to create a table</returns>
        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            // A table with no primary key fails here, because the cast and the member reads need a
            // Field.
            var primaryKey = (Field)table.PrimaryKey;
            // Sequence keys are also written as IDENTITY, because this provider does not support
            // sequences (see GetCreateSequenceSql).
            bool isIdentity = primaryKey.KeyType == PrimaryKeyType.Identity ||
                              primaryKey.KeyType == PrimaryKeyType.Sequence;
            string databaseType = GetDatabaseTypeForDbType(primaryKey.DatabaseType);

            var sb = new StringBuilder();

            sb.AppendFormat("CREATE TABLE {0} ({1} {2} NOT NULL ",
                table.FullTableName,
                primaryKey.ColumnName,
                databaseType);

            if (isIdentity)
            {
                sb.Append("IDENTITY(1, 1) ");
            }

            sb.Append("PRIMARY KEY");

            // The comma goes in only when more columns follow. This works because Fields is
            // assumed to include the primary key. For a key-only table the output is "CREATE TABLE
            // T (Id Int NOT NULL PRIMARY KEY);".
            if (table.Fields.Count > 1)
            {
                sb.Append(",");
            }

            AddOtherFieldsThanPrimaryKey(sb, table);

            sb.AppendLine(");");

            // The statement is returned as a one-item list to fit the base contract, which lets
            // other providers return several statements.
            var output = new List<string>();
            output.Add(sb.ToString());
            return output;
        }

        /// <summary>
        /// Gets the column definition sql.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="outputNullClause">Output the NULL clause</param>
        /// <returns>The SQL as a string</returns>
        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            var sb = new StringBuilder();

            string databaseFieldType = GetDatabaseTypeForDbType(column.DatabaseType);

            // The type name is put in square brackets, and the column name is written as given,
            // without brackets.
            sb.AppendFormat("{0} [{1}]", column.ColumnName, databaseFieldType);

            // NText and Float get no length suffix even when Length is set. Every other type gets
            // "(n)" when a length is present, for example "Name [NVarChar](50)".
            if (column.DatabaseType != DbType.String && column.DatabaseType != DbType.Double)
            {
                if (column.Length.HasValue)
                {
                    sb.AppendFormat("({0})", column.Length);
                }
            }

            // NOT NULL is written only when the caller asks for the null clause. A nullable column
            // never gets an explicit NULL.
            if (outputNullClause && !column.AllowDbNull)
            {
                sb.Append(" NOT NULL");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the sql to drop an existing table
        /// </summary>
        /// <param name="tableName">Name of table</param>
        /// <returns>Sql String</returns>
        public override string GetDropTableSql(string tableName)
        {
            // The table name is joined into the SQL as given, with no quoting or escaping.
            return "DROP TABLE " + tableName;
        }

        /// <summary>
        /// Gets the Truncate SQL. Needed for derived classes
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <returns>The SQL statement to truncate a table</returns>
        public override string GetTruncateSql(string tableName)
        {
            return "TRUNCATE TABLE " + tableName;
        }

        /// <summary>
        /// Returns the database server date
        /// </summary>
        /// <returns>The date</returns>
        public override DateTime GetDatabaseServerDate()
        {
            // The connection is opened first so the scalar query runs against an open connection.
            OpenConnection();

            object output = ExecuteScalar("SELECT GETDATE()");

            return Convert.ToDateTime(output);
        }

        /// <summary>
        /// Checks to see if a table exists in the database
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <returns>True if it exists</returns>
        public override bool TableExists(string tableName)
        {
            // Single quotes in the name are doubled, so the name can only end the string literal
            // at its real end.
            var sql = string.Format("select 1 from [database schema] where typeid = 1 and name='{0}'", EscapeSqlLiteral(tableName));
            object output = ExecuteScalar(sql);

            // If no row matches, the result is null. Both null and DBNull are treated as "not
            // found".
            return output != null && output != DBNull.Value;
        }

        /// <summary>
        /// Checks to see if a stored procedure exists in the database
        /// </summary>
        /// <param name="storedProcedureName">The name of the stored procedure</param>
        /// <returns>True if it exists</returns>
        public override bool StoredProcedureExists(string storedProcedureName)
        {
            // This is the same lookup as TableExists, but with a different typeid filter.
            var sql = string.Format("select 1 from [database schema] where typeid = 14 and name='{0}'",
                EscapeSqlLiteral(storedProcedureName));

            object output = ExecuteScalar(sql);

            return output != null && output != DBNull.Value;
        }

        /// <summary>
        /// Gets a list of databases
        /// </summary>
        /// <returns>List of Database names</returns>
        public override List<string> GetDatabases()
        {
            var databases = new List<string>();
            // This always returns an empty list, since a database here is a single file and there
            // is no server to list.
            return databases;
        }

        /// <summary>
        /// Returns the SQL Identity clause
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <returns>The SQL identity clause</returns>
        public string GetIdentitySql(string tableName)
        {
            // tableName is not used. The statement returns the last identity value on the
            // connection, whichever table created it.
            return "SELECT @@IDENTITY";
        }

        /// <summary>
        /// Gets the identity using SQL
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <returns>The identity of the row</returns>
        public object GetIdentity(string tableName)
        {
            // The identity has to be read on the same connection that ran the insert.
            return ExecuteScalar(GetIdentitySql(tableName));
        }

        /// <summary>
        /// Gets a list of all Tables, Field Names, and Field Types
        /// </summary>
        /// <returns>List of DatabaseTables</returns>
        public override List<Table> GetDatabaseTables()
        {
            OpenConnection();

            var tables = new List<Table>();

            // Table names come from the database schema view. Column details come from ADO.NET
            // GetSchema("COLUMNS") further down.
            var tableSchema = "select * from [database schema] where typeid = 1";
            var table = new System.Data.DataTable();
            FillDataTable(table, tableSchema);

            foreach (DataRow row in table.Rows)
            {
                var newTable = new Table();
                // The name is trimmed here. Column rows are matched against this trimmed name
                // using exact, case-sensitive equality.
                newTable.TableName = row["name"].ToString().Trim();
                tables.Add(newTable);
            }

            // The cast to DbConnection is needed because GetSchema is defined on DbConnection, not
            // on IDbConnection.
            DataTable columnRows = ((DbConnection)Connection).GetSchema("COLUMNS");

            foreach (DataRow row in columnRows.Rows)
            {
                foreach (var t in tables)
                {
                    // Column rows whose TABLE_NAME matches no listed table are skipped without any
                    // error.
                    if (t.TableName == row["TABLE_NAME"].ToString())
                    {
                        var field = new Field();
                        field.ColumnName = Convert.ToString(row["COLUMN_NAME"]);
                        field.AllowDbNull = Convert.ToBoolean(row["IS_NULLABLE"]);
                        field.Caption = Convert.ToString(row["COLUMN_CAPTION"]);
                        field.DatabaseType = GetDbType(t.TableName, field.ColumnName, Convert.ToString(row["DATA_TYPE"]));
                        field.FieldType = GetFieldType(t.TableName, field.ColumnName, Convert.ToString(row["DATA_TYPE"]), field.AllowDbNull);
                        field.ProviderDataType = Convert.ToString(row["DATA_TYPE"]);

                        string defaultValue = Convert.ToString(row["COLUMN_DEFAULT"]);
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            field.DefaultValue = defaultValue;
                        }

                        if (field.FieldType == typeof (string))
                        {
                            // A DBNull length, as for ntext, is taken as 0, which the next check
                            // then handles.
                            field.Length = row.IsNull("CHARACTER_MAXIMUM_LENGTH") ? 0 : Convert.ToInt32(row["CHARACTER_MAXIMUM_LENGTH"]);

                            int? length = field.Length;
                            // This is true only when the length has a value that is zero or
                            // negative. Such lengths become int.MaxValue, meaning no fixed limit.
                            // For example, 0 becomes 2147483647 and 50 stays 50.
                            if (length.GetValueOrDefault() > 0 ? false : length.HasValue)
                            {
                                field.Length = int.MaxValue;
                            }
                        }

                        field.IsPrimaryKey = Convert.ToBoolean(row["PRIMARY_KEY"]);

                        t.Fields.Add(field);
                        // Once a column row has been added to its table, the search stops, so each
                        // column is attached to at most one table.
                        break;
                    }
                }
            }

            // The primary and foreign keys are marked only after every table has all its fields.
            MarkPrimaryKeys(tables);
            MarkForeignKeys(tables);

            return tables;
        }

        /// <summary>
        /// Checks to see if a database exists
        /// </summary>
        /// <param name="filePath">The path to the .vdb file</param>
        /// <returns>True if exists</returns>
        public override bool DatabaseExists(string filePath)
        {
            // This only checks that the file is there, not that it holds a valid database.
            return File.Exists(filePath);
        }

        /// <summary>
        /// Creates a database
        /// </summary>
        /// <param name="filePath">The path to the .vdb file to create</param>
        public override void CreateDatabase(string filePath)
        {
            // The command and connection are released in finally blocks, so they are disposed even
            // if CREATE DATABASE throws.
            var conn = (IDbConnection)CreateConnection();
            try
            {
                IDbCommand cmd = conn.CreateCommand();
                try
                {
                    // The file path is used as a quoted SQL literal, so any single quotes in it
                    // are doubled first.
                    cmd.CommandText = string.Format(
                        "CREATE DATABASE '{0}', PAGE SIZE 4, LCID 1033, CASE SENSITIVE FALSE;", EscapeSqlLiteral(filePath));

                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="databaseName"></param>
        public override void ChangeDatabase(string databaseName)
        {
            // A connection here points at one database file, so there is no other database on it
            // to switch to.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the dbtype based on the string type
        /// From http://msdn.microsoft.com/en-us/library/cc716726
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <param name="fieldName">The name of the field</param>
        /// <param name="typeString">The string representation of the type</param>
        /// <returns>The dbtype</returns>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            // The type name is lowercased so the match is case-insensitive, for example "NVarChar"
            // or "nvarchar". A null typeString throws here.
            typeString = typeString.ToLower();

            switch (typeString)
            {
                case "bit":
                    return DbType.Boolean;
                // nvarchar and text both map to AnsiString, and only ntext maps to String.
                // GetDatabaseTypeForDbType then writes AnsiString back as NVarChar.
                case "varchar":
                    return DbType.AnsiString;
                case "nvarchar":
                    return DbType.AnsiString;
                case "text":
                    return DbType.AnsiString;
                case "char":
                    return DbType.AnsiStringFixedLength;
                case "ntext":
                    return DbType.String;
                case "nchar":
                    return DbType.StringFixedLength;
                case "datetime":
                    return DbType.Date;
                case "smalldatetime":
                    return DbType.Date;
                case "decimal":
                    return DbType.Decimal;
                case "money":
                    return DbType.Decimal;
                case "smallmoney":
                    return DbType.Decimal;
                case "float":
                    return DbType.Double;
                case "real":
                    return DbType.Single;
                case "image":
                    return DbType.Binary;
                case "varbinary":
                    return DbType.Binary;
                case "smallint":
                    return DbType.Int16;
                case "tinyint":
                    return DbType.Int16;
                case "int":
                    return DbType.Int32;
                case "bigint":
                    return DbType.Int64;
                case "timestamp":
                    return DbType.Int64;
                case "uniqueidentifier":
                    return DbType.Guid;
                default:
                    // Unknown type names throw rather than guessing, so that reading the schema
                    // stops at a column it cannot map.
                    throw new Exception(
                        string.Format(
                            "Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// Gets the System Type
        /// Reference http://msdn.microsoft.com/en-us/library/ms131092.aspx
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <param name="fieldName">The name of the field</param>
        /// <param name="typeString">The type as a string</param>
        /// <param name="nullable">True means nullable</param>
        /// <returns>System Type</returns>
        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            // This must use the same lowercasing and type names as GetDbType, or the two methods
            // will disagree about a column.
            typeString = typeString.ToLower();

            switch (typeString)
            {
                case "smalldatetime":
                    return nullable ? typeof(DateTime?) : typeof(DateTime);
                case "smallint":
                    return nullable ? typeof(short?) : typeof(short);
                case "int":
                    return nullable ? typeof(int?) : typeof(int);
                case "bigint":
                    return nullable ? typeof(Int64?) : typeof(Int64);
                case "timestamp":
                    return nullable ? typeof(Int64?) : typeof(Int64);
                case "bit":
                    return nullable ? typeof(bool?) : typeof(bool);
                case "char":
                    return typeof(string);
                case "nchar":
                    return typeof(string);
                case "ntext":
                    return typeof(string);
                case "nvarchar":
                    return typeof(string);
                case "real":
                    return nullable ? typeof(double?) : typeof(double);
                case "text":
                    return typeof(string);
                case "varchar":
                    return typeof(string);
                case "datetime":
                    return nullable ? typeof(DateTime?) : typeof(DateTime);
                case "decimal":
                    return nullable ? typeof(decimal?) : typeof(decimal);
                case "money":
                    return nullable ? typeof(decimal?) : typeof(decimal);
                case "smallmoney":
                    return nullable ? typeof(decimal?) : typeof(decimal);
                case "float":
                    return nullable ? typeof(double?) : typeof(double);
                case "tinyint":
                    return nullable ? typeof(byte?) : typeof(byte);
                case "image":
                    return typeof(byte[]);
                case "varbinary":
                    return typeof(byte[]);
                case "uniqueidentifier":
                    return nullable ? typeof(Guid?) : typeof(Guid);
                default:
                    throw new Exception(
                        string.Format(
                            "Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));

            }
        }

        /// <summary>
        /// Returns the CREATE SEQUENCE SQL statement
        /// </summary>
        /// <param name="tableName">Name of the Table</param>
        /// <returns>SQL statement</returns>
        public override string GetCreateSequenceSql(string tableName)
        {
            // Sequences are not supported. Sequence keys are created as IDENTITY in
            // GetCreateTableSqlWithPrimaryKey instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the CREATE TRIGGER SQL statement
        /// </summary>
        /// <param name="tableName">Name of the Table</param>
        /// <returns>SQL statement</returns>
        public override string GetCreateTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the DROP SEQUENCE SQL statement
        /// </summary>
        /// <param name="tableName">Name of the Table</param>
        /// <returns>SQL statement</returns>
        public override string GetDropSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the DROP TRIGGER SQL statement
        /// </summary>
        /// <param name="tableName">Name of the Table</param>
        /// <returns>SQL statement</returns>
        public override string GetDropTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the SQL to paginate
        /// http://msdn.microsoft.com/en-us/library/ms175921.aspx
        /// </summary>
        /// <param name="pagingParameters">The paging parameters</param>
        /// <returns>Sql String</returns>
        public string GetPagingSql(PagingParameters pagingParameters)
        {
            return new VistaDbPagingSqlBuilder().GetPagingSql(pagingParameters);
        }

        /// <summary>
        /// Gets the database name (the data source) from the connection string
        /// </summary>
        /// <returns>The database name or null</returns>
        protected override string GetDatabaseNameFromConnectionString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            // The key is searched for case-insensitively in a lowercased copy. Lowercasing keeps
            // the length for these characters, so the index still fits the original string, and
            // the value keeps its own casing.
            int start = ConnectionString.ToLower().IndexOf("Data Source=".ToLower());
            if (start != -1)
            {
                var dataSource = ConnectionString.Substring(start + "Data Source=".Length);
                // The value runs up to the next ';'. For example, "Data Source=C:\db\app.vdb;Open
                // Mode=x" gives "C:\db\app.vdb". If there is no ';', the rest of the string is
                // returned.
                string[] result = dataSource.Split(new[] { ';' });
                if (result.Length > 0)
                {
                    return result[0];
                }
            }
            return null;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling each single quote keeps the value inside a '...' literal. For example,
            // O'Brien becomes O''Brien. A null value stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        internal sealed class bt
        {
            internal string Text;

            internal bool IsSet;
        }
    }
}
