namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using KellermanSoftware.Common;
    using KellermanSoftware.NetDataAccessLayer.Attributes;

    /// <summary>
    /// Support for the MySql database
    /// </summary>
    public class MySqlProvider : BaseStoredProcedureProvider, IIdentity, ILimitProvider, IPagingProvider, IIndexProvider
    {
        /// <summary>
        /// Initializes a new instance of the MySqlProvider class.
        /// </summary>
        public MySqlProvider()
            : base("MySql.Data.MySqlClient", "MySql.Data", "MySql.Data.MySqlClient.MySqlConnection", "MySql.Data.MySqlClient.MySqlCommand")
        {
            // Parameter names in the SQL here use "@", and dictionary keys are given without it.
            ParameterPrefix = "@";
        }

        #region Provider Properties

        /// <summary>
        /// MySql needs no dirty read clause, so this returns an empty string
        /// </summary>
        public override string DirtyReadClause
        {
            get
            {
                //http://dev.MySql.com/doc/refman/5.1/en/innodb-transaction-isolation-levels.html
                //MySQL does this naturally
                return String.Empty;
            }
        }

        /// <summary>
        /// The friendly name of the provider
        /// </summary>
        public override string FriendlyProviderName
        {
            get
            {
                return "MySql";
            }
        }

        /// <summary>
        /// MySql is a server based database
        /// </summary>
        public override bool IsFileBasedDatabase
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Uniquely Identifies the parameters in a query
        /// </summary>
        public sealed override string ParameterPrefix { get; set; }

        #endregion Provider Properties

        #region Provider Methods

        /// <summary>
        /// Quick way to count all records in a table (has limited use and may not be supported by all providers).
        /// This reads the row count from the information schema
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <returns>The count of all the records</returns>
        public override long CountRecordsInTable(String tableName)
        {
            // http://stackoverflow.com/a/11926584
            var sql = "SELECT table_rows AS TableRows FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = schema() AND TABLE_NAME = @TableName;";

            var parameters = new Dictionary<string, object>();
            parameters.Add("TableName", tableName);

            var records = Load(sql, parameters);
            // A table missing from INFORMATION_SCHEMA gives no rows and a count of 0.
            if (records.Count == 0)
                return 0;

            // TABLE_ROWS can be NULL, for example for a view, so the rows are counted directly.
            if (records[0]["TableRows"] == null || records[0]["TableRows"] is DBNull)
                return Convert.ToInt64(ExecuteScalar(string.Format("SELECT COUNT(*) FROM {0};", Wrap(tableName))));

            return Convert.ToInt64(records[0]["TableRows"]);
        }

        /// <summary>
        /// Adds special characters to a name so it can be accepted as a valid name.
        /// Ex: MySql uses the grave accent ` to wrap
        /// </summary>
        /// <param name="tableNameOrFieldName">TableName or FieldName to wrap</param>
        /// <returns>The database specific wrapped name</returns>
        public override string Wrap(string tableNameOrFieldName)
        {
            // A null or empty name is returned as is.
            if (string.IsNullOrEmpty(tableNameOrFieldName))
                return tableNameOrFieldName;

            // A name that already contains a backtick is returned unchanged, so wrapping twice
            // does no harm. A name with an embedded backtick is not escaped.
            if (!tableNameOrFieldName.Contains("`"))
                return "`" + tableNameOrFieldName + "`";

            return tableNameOrFieldName;
        }

        /// <summary>
        /// Converts a generic DbType to a database specific type
        /// </summary>
        /// <returns>A database specific data type</returns>
        /// <param name="dbType">Database type</param>
        /// <param name="isLongText">True if a clob or blob</param>
        public override String GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            // A null dbType, or one with no case below, falls through to the
            // NotSupportedException.
            if (dbType != null)
            {
                switch (dbType)
                {
                    case DbType.Int16:
                        return "SMALLINT";

                    case DbType.Int32:
                        return "INT";

                    case DbType.Int64:
                        return "BIGINT";

                    case DbType.Double:
                        return "DOUBLE";

                    case DbType.Currency:
                    case DbType.Decimal:
                        return "DECIMAL";

                    case DbType.Single:
                        return "FLOAT";

                    case DbType.AnsiStringFixedLength:
                        return "CHAR";

                    case DbType.String:
                        // Long text is TEXT whether or not it is Unicode; otherwise String becomes
                        // NVARCHAR.
                        if (isLongText)
                            return "TEXT";
                    
                        return "NVARCHAR";

                    case DbType.AnsiString:
                        if (isLongText)
                            return "TEXT";

                        return "VARCHAR";

                    case DbType.Binary:
                        // LONGBLOB needs no length, so byte arrays of any size fit without
                        // choosing a limit.
                        return "LONGBLOB"; //Auto increase in size when necessary

                    case DbType.Byte:
                        return "TINYINT";

                    case DbType.StringFixedLength:
                        // Fixed-length Unicode strings map to NCHAR.
                        return "NChar";

                    case DbType.Date:
                        return "DATE";

                    case DbType.DateTime:
                        return "DATETIME";

                    case DbType.Time:
                        return "TIME";

                    case DbType.Guid:
                        return "CHAR(36)";

                    case DbType.Boolean:
                        return "Boolean";
                }
            }

            throw new NotSupportedException(string.Format("DbType {0} is not supported by this provider.", dbType));
        }

        /// <summary>
        /// Converts a Clr type to a DbType
        /// Note: strings are mapped to DbType.AnsiString rather than DbType.String
        /// </summary>
        /// <param name="type">The .NET type</param>
        /// <returns>The DbType</returns>
        public override DbType GetDbTypeForClrType(Type type)
        {
            //Get the underlying type of an enum
            if (type.IsEnum)
                type = Enum.GetUnderlyingType(type);

            // The match is on Type.Name, so Nullable<int> (named "Nullable`1") falls to the
            // default and throws. Unwrap nullables before calling.
            switch (type.Name)
            {
                case "Int64": return DbType.Int64;
                case "Char": return DbType.AnsiStringFixedLength;
                // Strings map to AnsiString, which GetDatabaseTypeForDbType turns into VARCHAR
                // rather than NVARCHAR.
                case "String": return DbType.AnsiString;
                case "Char[]": return DbType.AnsiString;
                case "DateTime": return DbType.DateTime;
                // TimeSpan is stored as TIME.
                case "TimeSpan": return DbType.Time;
                case "Decimal": return DbType.Decimal;
                case "Double": return DbType.Double;
                case "Single": return DbType.Single;
                case "Int32": return DbType.Int32;
                case "Int16": return DbType.Int16;
                case "Byte[]": return DbType.Binary;
                case "Byte": return DbType.Byte;
                case "Boolean": return DbType.Boolean;
                // Guid maps to DbType.Guid, which GetDatabaseTypeForDbType turns into CHAR(36).
                case "Guid": return DbType.Guid;
                default:
                    throw new NotSupportedException(string.Format("ClrType {0} is not supported by this provider.", type));
            }
        }

        /// <summary>
        /// Generates a valid Add Column SQL statement
        /// </summary>
        /// <param name="table">The table with the new column</param>
        /// <param name="column">The column to add</param>
        /// <returns>Sql statement</returns>
        public override String GetAddColumnSql(Table table, Field column)
        {
            // The NOT NULL clause is left out, so an added column always accepts nulls.
            return String.Format("ALTER TABLE {0} ADD COLUMN {1};", table.GetFullTableName(this), GetColumnDefinitionSql(column, false));
        }

        /// <summary>
        /// MySql has a special method for getting the primary key
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <returns>The names of the primary key columns</returns>
        protected override List<string> GetPrimaryKeyColumnsForTable(string tableName)
        {
            var sql = @"SELECT key_column_usage.COLUMN_NAME
FROM   information_schema.key_column_usage
WHERE  table_schema = schema()             
AND    constraint_name = 'PRIMARY'         
AND    table_name = @TABLENAME";

            var parameters = new Dictionary<string, object>();
            parameters.Add("TABLENAME", tableName);

            var records = Load(sql, parameters);
            var columnNames = new List<string>();

            foreach (var row in records)
            {
                // The key columns come back in server order, and one row is added for each key
                // column.
                columnNames.Add(row["COLUMN_NAME"].ToString());
            }

            return columnNames;
        }

        /// <summary>
        /// Generates the create table SQL to create a table when a primary key exists
        /// </summary>
        /// <param name="table">Table to generate</param>
        /// <returns>A valid create table SQL statement</returns>
        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            var sb = new StringBuilder();

            var primaryKey = table.PrimaryKey;

            // Both Identity and Sequence keys become AUTO_INCREMENT, since MySQL has no sequences;
            // GetCreateSequenceSql throws instead.
            var isAutoIncrement = (primaryKey.KeyType == PrimaryKeyType.Identity || primaryKey.KeyType == PrimaryKeyType.Sequence);
            var databaseType = GetDatabaseTypeForDbType(primaryKey.DatabaseType, primaryKey.IsLongText);

            string length = null;

            // Only string keys get a length. VARCHAR and NVARCHAR need one in MySQL, so a key with
            // no Length gets 255.
            if (primaryKey.DatabaseType == DbType.AnsiString || primaryKey.DatabaseType == DbType.String)
                length = string.Format("({0})", primaryKey.Length ?? 255);

            // The primary key is always written first, before the other fields added below.
            sb.AppendFormat("CREATE TABLE {0} ({1} {2}{3} NOT NULL{4},\r\n",
                            table.GetFullTableName(this),
                            primaryKey.ColumnName, databaseType, length, isAutoIncrement ? " AUTO_INCREMENT" : null);

            sb.AppendFormat("PRIMARY KEY({0})", primaryKey.ColumnName);

            // The comma is added only when other fields follow, so a table with just the key
            // column has no trailing comma.
            if (table.Fields.Count > 1) sb.AppendLine(",");

            //Add the remaining fields
            AddOtherFieldsThanPrimaryKey(sb, table);

            //Put all field constraints in the create table statement
            AddForeignKeyConstraints(sb, table);

            sb.AppendLine(");");

            return new List<string>{sb.ToString()};
        }

        /// <summary>
        /// Generate the SQL to create a table with the composite key
        /// </summary>
        /// <param name="table">The definition of the table</param>
        /// <returns>The create table SQL</returns>
        public override List<string> GetCreateTableSqlWithCompositeKey(Table table)
        {
            var alreadyAdded = new List<string>();
            var sb = new StringBuilder();

            sb.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));

            for (int i = 0; i < table.Fields.Count; i++)
            {
                // A column name seen twice is written once, so a duplicate field does not break
                // the CREATE TABLE.
                if (!alreadyAdded.Contains(table.Fields[i].ColumnName))
                {
                    // The separator goes before every column except the first, which avoids a
                    // trailing comma.
                    if (alreadyAdded.Count > 0)
                        sb.AppendLine(",");

                    alreadyAdded.Add(table.Fields[i].ColumnName);
                    sb.Append(GetColumnDefinitionSql(table.Fields[i], true));
                }
            }

            // The key columns are joined with commas, with no comma after the last one.
            if (table.HasCompositeKeys)
            {
                sb.AppendLine(",");
                // The constraint name is built from TableName without wrapping.
                sb.AppendFormat("CONSTRAINT PK_{0} PRIMARY KEY (", table.TableName);

                for (int i = 0; i < table.CompositeKeys.Count; i++)
                {
                    sb.Append(table.CompositeKeys[i].ColumnName);
                    if (i < table.CompositeKeys.Count - 1)
                        sb.Append(",");
                }

                sb.Append(")");
            }
            
            AddConstraints(sb, table);

            sb.AppendLine(");");

            return new List<string> { sb.ToString() };
        }

        /// <summary>
        /// Generates the definition of a column for the table creation
        /// </summary>
        /// <param name="column">Column to process</param>
        /// <param name="outputNullClause">True to output the NOT NULL clause</param>
        /// <returns>The clause for the table creation</returns>
        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            //Ex: FirstName varchar(50)
            var sb = new StringBuilder();
            sb.AppendFormat("{0} {1}",
                            column.ColumnName,
                            GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText));

            // Decimal always gets precision 18 and scale 2, and any Length is ignored. Example:
            // 1234.567 is stored as 1234.57. Currency also maps to DECIMAL but gets no precision
            // here.
            if (column.DatabaseType == DbType.Decimal)
                sb.Append("(18, 2)");
            else
            {
                // Length is added for any type that has one, not only strings.
                if (column.Length != null)
                    sb.AppendFormat("({0})", column.Length);
            }

            //Allow null, create constraint
            if (outputNullClause)
            {
                //Nullable columns do not need the null constraint
                if (!column.AllowDbNull || column.IsPrimaryKey || column.IsCompositeKey)
                    sb.Append(" NOT NULL");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Generates the SQL to drop a table
        /// </summary>
        /// <param name="tableName">The name of the table to drop</param>
        /// <returns>The SQL to drop the table</returns>
        public override String GetDropTableSql(String tableName)
        {
            // The name is used as given and not wrapped.
            return string.Concat("DROP TABLE ", tableName);
        }

        /// <summary>
        /// Generates SQL to truncate a table
        /// </summary>
        /// <param name="tableName">Name of the table to truncate</param>
        /// <returns>The SQL to truncate the table</returns>
        public override String GetTruncateSql(String tableName)
        {
            return string.Concat("TRUNCATE TABLE ", tableName);
        }
        #endregion Provider Methods

        #region Schema Methods
        /// <summary>
        /// Gets the real server date time (not the one on the calling computer).
        /// </summary>
        /// <returns>
        /// The server date.
        /// </returns>
        public override DateTime GetDatabaseServerDate()
        {
            // CURRENT_DATE has no time part, so the returned DateTime is midnight on the server's
            // date.
            return Util.cDate(ExecuteScalar("SELECT CURRENT_DATE;"));
        }

        /// <summary>
        /// Gets all databases on the server.
        /// </summary>
        /// <returns>
        /// List of databases
        /// </returns>
        public override List<string> GetDatabases()
        {
            // GetSchema needs an open connection.
            this.OpenConnection();

            var returnValue = new List<string>();

            var dt = ((DbConnection)Connection).GetSchema("Databases");
            foreach (DataRow row in dt.Rows)
            {
                returnValue.Add(row["database_name"].ToString());
            }

            return returnValue;
        }

        /// <summary>
        /// Gets all user tables in the current database.
        /// </summary>
        /// <returns>
        /// List of tables
        /// </returns>
        public override List<Table> GetDatabaseTables()
        {
            this.OpenConnection();

            var returnValue = new List<Table>();
            // The Connection must be a DbConnection for GetSchema to be available.
            var tables = ((DbConnection)Connection).GetSchema("Tables");

            foreach (DataRow row in tables.Rows)
            {
                var table = new Table { TableName = row["table_name"].ToString() };
                returnValue.Add(table);
            }

            var columns = ((DbConnection)Connection).GetSchema("Columns");

            // Each column is matched to its table by name, so the cost grows as tables times
            // columns.
            foreach (DataRow row in columns.Rows)
            {
                foreach (var table in returnValue)
                {
                    // Only tables returned by the Tables schema get columns. A column row with no
                    // matching table is dropped.
                    if (table.TableName == row["TABLE_NAME"].ToString())
                    {
                        var column = new Field();
                        column.ColumnName = Util.cStr(row["COLUMN_NAME"]);
                        // Util.cBool is given MySQL's "YES"/"NO" text.
                        column.AllowDbNull = Util.cBool(row["IS_NULLABLE"]);
                        column.DatabaseType = GetDbType(table.TableName, column.ColumnName, Util.cStr(row["DATA_TYPE"]));
                        column.FieldType = GetFieldType(table.TableName, column.ColumnName, Util.cStr(row["DATA_TYPE"]), column.AllowDbNull);
                        column.ProviderDataType = Util.cStr(row["DATA_TYPE"]);

                        var defaultValue = Util.cStr(row["COLUMN_DEFAULT"]);
                        // An empty default is treated as no default, so DefaultValue stays unset.
                        if (!string.IsNullOrEmpty(defaultValue))
                            column.DefaultValue = defaultValue;

                        if (column.FieldType == typeof(string))
                        {
                            // A missing or zero length is treated as unlimited, stored as
                            // int.MaxValue.
                            column.Length = Util.cInt(row["CHARACTER_MAXIMUM_LENGTH"]);
                            if (column.Length <= 0)
                                column.Length = int.MaxValue;
                        }

                        table.Fields.Add(column);

                        break;
                    }
                }
            }

            // Keys are marked after all fields are loaded, because marking them needs the complete
            // field lists.
            MarkPrimaryKeys(returnValue);
            MarkForeignKeys(returnValue);

            return returnValue;
        }

        /// <summary>
        /// Verifies a table exists in a database
        /// </summary>
        /// <param name="tableName">The table to check</param>
        /// <returns>True if the table exists</returns>
        public override bool TableExists(string tableName)
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add("TableName", tableName);

            string sqlSchema = null;
            // Without a DatabaseName, a table with the same name in any database counts as
            // existing.
            if (!string.IsNullOrEmpty(DatabaseName))
            {
                sqlSchema = " AND TABLE_SCHEMA=@DatabaseName";
                parameters.Add("DatabaseName", DatabaseName);
            }

            string sql = string.Format("SELECT 1 AS TableFound FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@TableName{0}", sqlSchema);
            var records = Load(sql, parameters);
            return records.Count > 0;
        }

        /// <summary>
        /// Determines if a table exists by querying the database
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <param name="databaseName">name of the database</param>
        /// <returns>True if the table exists</returns>
        public bool TableExists(string tableName, string databaseName)
        {
            var sql = "SELECT 1 AS TableFound FROM INFORMATION_SCHEMA.TABLES WHERE table_schema = @DatabaseName AND TABLE_NAME=@TableName";

            var parameters = new Dictionary<string, object>();
            parameters.Add("DatabaseName", databaseName);
            parameters.Add("TableName", tableName);

            var records = Load(sql, parameters);
            return records.Count > 0;
        }

        /// <summary>
        /// Verifies a stored procedure exists in a database
        /// </summary>
        /// <param name="storedProcedureName">The name of the stored procedure to lookup</param>
        /// <returns>True if the stored procedure exists</returns>
        public override bool StoredProcedureExists(string storedProcedureName)
        {
            // Routine names are not limited to the current schema, so a routine in any database
            // matches.
            string sql = "Select 1 AS ProcedureFound from INFORMATION_SCHEMA.routines where specific_name = @ProcedureName";

            var parameters = new Dictionary<string, object>();
            parameters.Add("ProcedureName", storedProcedureName);

            var records = Load(sql, parameters);
            return records.Count > 0;
        }

        /// <summary>
        /// The SQL Fragment to get the identity. NULL if none exists
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <returns>The SQL for identity fetching</returns>
        public string GetIdentitySql(string tableName)
        {
            // LAST_INSERT_ID is per connection, so this must run on the same connection as the
            // insert. tableName is ignored.
            return "SELECT LAST_INSERT_ID();";
        }

        /// <summary>
        /// Gets the last inserted identity value
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <returns>The database specific identity</returns>
        public object GetIdentity(string tableName)
        {
            return ExecuteScalar(GetIdentitySql(tableName));
        }

        /// <summary>
        /// Determines if a database exists
        /// </summary>
        /// <param name="databaseName">The name of the database to check</param>
        /// <returns>True if the database exists</returns>
        public override bool DatabaseExists(string databaseName)
        {
            // This must be captured before SwitchToMaster changes ConnectionString, so it can be
            // put back afterwards.
            var originalConnectionString = GetConnectionString();

            if (string.IsNullOrEmpty(originalConnectionString))
                throw new InvalidOperationException("Connection string is empty");

            // Connect through the mysql system database so the check works even when the target
            // database does not exist yet.
            SwitchToMaster(originalConnectionString);

            var sql = "SELECT SCHEMA_NAME AS DB FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @DatabaseName;";

            var parameters = new Dictionary<string, object>();
            parameters.Add("DatabaseName", databaseName);

            var records = Load(sql, parameters);

            // The original connection string is restored only on the normal path. If Load throws,
            // ConnectionString stays pointed at the mysql database.
            ConnectionString = originalConnectionString;

            // A missing row or a null value both mean the database does not exist.
            if (records.Count == 0 || records[0]["DB"] == null)
                return false;

            // The comparison ignores case and ignores surrounding spaces in the requested name,
            // but not in the returned one.
            return (databaseName.Trim().ToLower() == records[0]["DB"].ToString().ToLower());
        }

        /// <summary>
        /// Creates a database
        /// </summary>
        /// <param name="databaseName">The name of the database to create</param>
        public override void CreateDatabase(string databaseName)
        {
            var originalConnectionString = GetConnectionString();

            if (string.IsNullOrEmpty(originalConnectionString))
                throw new InvalidOperationException("Connection string is empty");

            // The target database cannot be used in the connection string yet, so the mysql system
            // database is used instead.
            SwitchToMaster(originalConnectionString);

            // The name goes into the statement unwrapped and unparameterised, because DDL cannot
            // take parameters. Callers must pass a valid identifier.
            var sql = String.Format("CREATE DATABASE {0}", databaseName);

            try
            {
                ExecuteNonQuery(sql);
            }
            finally
            {
                // ConnectionString is restored, also when the create fails.
                ConnectionString = originalConnectionString;
            }
        }

        /// <summary>
        /// Returns the live connection's string only when it still contains "pwd" (any case), so a
        /// string without a password part falls back to the ConnectionString property.
        /// </summary>
        private string GetConnectionString()
        {
            //MySQL clears out the connection string when the connection object has probably never been instantiated
            //This fix corrects for that
            if (Connection != null && !string.IsNullOrEmpty(Connection.ConnectionString) && Connection.ConnectionString.ToLower().Contains("pwd"))
                return Connection.ConnectionString;

            return ConnectionString;
        }

        /// <summary>
        /// Changes the current database on an open connection
        /// </summary>
        /// <param name="databaseName">The name of the database to change too</param>
        public override void ChangeDatabase(string databaseName)
        {
            this.OpenConnection();
            // The connection is opened first because ChangeDatabase needs an open connection.
            Connection.ChangeDatabase(databaseName);
        }

        /// <summary>
        /// Converts a string SQL 'CREATE TABLE' column datatype to a DbType
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <param name="fieldName">The name of the field (used in errors)</param>
        /// <param name="typeString">The type to convert</param>
        /// <returns>The converted type</returns>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            typeString = typeString.ToLower();

            switch (typeString)
            {
                case "bit":
                // bit and boolean both map to Boolean. In MySQL, BOOLEAN is reported as tinyint,
                // which maps to Int16 below.
                case "boolean": return DbType.Boolean;
                // tinyint widens to Int16, so the round trip is asymmetric: Byte creates TINYINT,
                // but TINYINT reads back as Int16.
                case "tinyint":
                case "smallint": return DbType.Int16;
                case "mediumint":
                case "int": return DbType.Int32;
                case "bigint": return DbType.Int64;
                case "float": return DbType.Single;
                case "double": return DbType.Double;
                case "decimal": return DbType.Decimal;
                // char keeps its fixed-length mapping. Every other text type, including enum and
                // set, is variable-length AnsiString.
                case "char": return DbType.AnsiStringFixedLength;

                case "varchar":
                case "tinytext":
                case "text":
                case "mediumtext":
                case "longtext":
                case "enum":
                case "set": return DbType.AnsiString;

                case "blob":
                case "longblob":
                case "mediumblob":
                case "tinyblob":
                case "varbinary": return DbType.Binary;

                // date, datetime, timestamp, time and year all map to DateTime.
                case "date":
                case "timestamp":
                case "datetime":
                case "time":
                case "year": return DbType.DateTime;

                // Any MySQL type not listed here, such as binary, throws, so reading the schema of
                // a table that uses one fails.
                default:
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// Converts a string SQL 'CREATE TABLE' column datatype to a .NET type
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <param name="fieldName">The name of the field (used in errors)</param>
        /// <param name="typeString">The type to convert</param>
        /// <param name="nullable">The datatype is a .NET value type and can be nullable (i.e. an int can be null in the database but an int in .NET cannot be assigned a null value)</param>
        /// <returns>The converted .NET type</returns>
        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            // This list must stay in step with GetDbType, so both methods accept the same set of
            // type names.
            typeString = typeString.ToLower();

            switch (typeString)
            {
                case "boolean":
                case "bit": return nullable ? typeof(Nullable<bool>) : typeof(bool);
                case "blob":
                case "longblob":
                case "mediumblob":
                case "tinyblob":
                // Byte arrays are reference types, so they are never wrapped in Nullable.
                case "varbinary": return typeof(byte[]);
                case "tinyint":
                case "smallint": return nullable ? typeof(Nullable<Int16>) : typeof(Int16);
                case "mediumint":
                case "int": return nullable ? typeof(Nullable<Int32>) : typeof(Int32);
                case "bigint": return nullable ? typeof(Nullable<Int64>) : typeof(Int64);
                case "float": return nullable ? typeof(Nullable<Single>) : typeof(Single);
                case "double": return nullable ? typeof(Nullable<Double>) : typeof(Double);
                case "decimal": return nullable ? typeof(Nullable<Decimal>) : typeof(Decimal);
                case "char":
                case "varchar":
                case "tinytext":
                case "text":
                case "mediumtext":
                case "longtext":
                case "enum":
                // Strings are reference types, so nullable is ignored for them.
                case "set": return typeof(string);
                case "date":
                case "timestamp":
                case "datetime":
                case "time":
                case "year": return nullable ? typeof(Nullable<DateTime>) : typeof(DateTime);
                default:
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// Get all foreign key references
        /// </summary>
        /// <returns>List of constraints</returns>
        public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints()
        {
            // The join uses the constraint schema and name, and only the current database is read.
            var sql = @"SELECT tb1.CONSTRAINT_NAME, 
tb1.TABLE_NAME, 
tb1.COLUMN_NAME,
tb1.REFERENCED_TABLE_NAME, 
tb1.REFERENCED_COLUMN_NAME, 
tb2.MATCH_OPTION,
tb2.UPDATE_RULE, 
tb2.DELETE_RULE
FROM information_schema.KEY_COLUMN_USAGE AS tb1
INNER JOIN information_schema.REFERENTIAL_CONSTRAINTS AS tb2 ON tb1.CONSTRAINT_SCHEMA = tb2.CONSTRAINT_SCHEMA AND tb1.CONSTRAINT_NAME = tb2.CONSTRAINT_NAME
WHERE tb1.TABLE_SCHEMA = schema()";

            var responses = Load(sql);
            var returnValue = new List<ForeignKeyConstraint>();

            foreach (var response in responses)
            {
                var constraint = new ForeignKeyConstraint();
                constraint.ConstraintName = response["CONSTRAINT_NAME"].ToString();
                constraint.TableName = response["TABLE_NAME"].ToString();
                constraint.ColumnName = response["COLUMN_NAME"].ToString();
                constraint.ParentTableName = response["REFERENCED_TABLE_NAME"].ToString();
                constraint.ParentColumnName = response["REFERENCED_COLUMN_NAME"].ToString();
                constraint.UpdateAction = GetAction(response["UPDATE_RULE"].ToString());
                constraint.DeleteAction = GetAction(response["DELETE_RULE"].ToString());

                returnValue.Add(constraint);
            }

            return returnValue;
        }

        /// <summary>
        /// Converts an action string supplied by MySQL DB to the ForeignKeyAction 
        /// </summary>
        /// <param name="actionText">The text to convert</param>
        /// <returns>ForeignKeyAction value</returns>
        private ForeignKeyAction GetAction(String actionText)
        {
            // The rule text is matched in upper case. RESTRICT and anything else unknown become
            // NoAction.
            actionText = actionText.ToUpper();

            if (actionText.Contains("CASCADE"))
                return ForeignKeyAction.Cascade;

            if (actionText.Contains("SET DEFAULT"))
                return ForeignKeyAction.SetDefault;

            if (actionText.Contains("SET NULL"))
                return ForeignKeyAction.SetNull;

            return ForeignKeyAction.NoAction;
        }

        /// <summary>
        /// Sql to create a sequence for a table (not supported by MySql)
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <returns>Never returns</returns>
        public override string GetCreateSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the Sql to create a database trigger for a table (not supported by MySql)
        /// </summary>
        /// <param name="tableName">The table with the trigger</param>
        /// <returns>Never returns</returns>
        public override string GetCreateTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sql to drop a sequence for a table (not supported by MySql)
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <returns>Never returns</returns>
        public override string GetDropSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the SQL to drop a database trigger for a table (not supported by MySql)
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <returns>Never returns</returns>
        public override string GetDropTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the MySql language to limit a result
        /// </summary>
        /// <returns>Sql for the limit clause</returns>
        public string GetLimitClause(long maxRecords)
        {
            return string.Format("LIMIT {0}", maxRecords);
        }

        /// <summary>
        /// Gets the paging Sql for this database
        /// </summary>
        /// <param name="pagingParameters">Parameters</param>
        /// <returns>The paging SQL</returns>
        public string GetPagingSql(PagingParameters pagingParameters)
        {
            if (string.IsNullOrEmpty(pagingParameters.TableName))
                throw new ArgumentException("TableName is required", "pagingParameters");

            // Both checks keep skip at zero or above and the page non-empty. PageNumber 0 would
            // give a negative offset.
            if (pagingParameters.PageNumber <= 0)
                throw new ArgumentException("PageNumber must be > 0", "pagingParameters");

            if (pagingParameters.PageSize <= 0)
                throw new ArgumentException("PageSize must be > 0", "pagingParameters");

            var sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.AppendLine(new AnsiPagingLogic().GetPagingColumns(pagingParameters));
            sb.AppendFormat("FROM {0}", pagingParameters.TableName);
            sb.AppendLine();

            // The clauses are added as given, so they must include their own WHERE and ORDER BY
            // keywords. Without an ORDER BY, the page contents are not stable between calls.
            if (!string.IsNullOrEmpty(pagingParameters.WhereClause))
                sb.AppendLine(pagingParameters.WhereClause);

            if (!string.IsNullOrEmpty(pagingParameters.OrderByClause))
                sb.AppendLine(pagingParameters.OrderByClause);

            // The offset is zero-based. Example: PageNumber 3 and PageSize 20 give skip 40, so
            // LIMIT 40, 20 returns rows 41 to 60.
            var skip = (pagingParameters.PageNumber - 1) * pagingParameters.PageSize;

            // MySQL's "LIMIT offset, count" form puts the offset first.
            sb.AppendFormat("LIMIT {0}, {1}", skip, pagingParameters.PageSize);
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Gets the SQL to start a batch operation
        /// </summary>
        /// <returns>The SQL to start a batch operation</returns>
        protected override String GetStartBatchSql()
        {
            // These statements mark the start and commit of a batch. They take effect only with a
            // transactional engine such as InnoDB.
            return "START TRANSACTION;";
        }

        /// <summary>
        /// Gets the SQL to commit a batch operation
        /// </summary>
        /// <returns>The SQL to commit a batch operation</returns>
        protected override String GetEndBatchSql()
        {
            return "COMMIT;";
        }

        /// <summary>
        /// Get the database name from the connection string if left out of the initial create command
        /// </summary>
        /// <returns>The actual full database name</returns>
        public override string GetDatabaseNameFromConnectionString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
                return null;

            // The match is case-insensitive, so "database=" and "DATABASE=" both count. Any key
            // ending in "Database=" also matches. Database= is checked before Initial Catalog=.
            var idx = ConnectionString.ToUpper().IndexOf("Database=".ToUpper());

            if (idx != -1)
            {
                // The value runs to the next semicolon or the end of the string. Split always
                // returns at least one element, so an empty value returns an empty string, not
                // null.
                var parts = ConnectionString.Substring(idx + "Database=".Length).Split(new char[] { ';' });
                if (parts.Length > 0)
                    return parts[0];
            }

            idx = ConnectionString.ToUpper().IndexOf("Initial Catalog=".ToUpper());
            if (idx != -1)
            {
                var parts = ConnectionString.Substring(idx + "Initial Catalog=".Length).Split(new char[] { ';' });
                if (parts.Length > 0)
                    return parts[0];
            }

            return null;
        }

        /// <summary>
        /// Get a database specific connection string for a different database
        /// </summary>
        /// <param name="databaseName">The other database to convert the connection string for</param>
        /// <returns>The database specific connection string</returns>
        public override string BuildDatabaseSpecificConnectionString(string databaseName)
        {
            if (string.IsNullOrEmpty(ConnectionString))
                return null;

            var currentDatabaseName = GetDatabaseNameFromConnectionString();
            string connectionStringToModify = ConnectionString.Trim();

            if (!connectionStringToModify.EndsWith(";"))
                connectionStringToModify += ";";

            if (!string.IsNullOrEmpty(currentDatabaseName))
            {
                var idx = connectionStringToModify.ToUpper().IndexOf("Database=".ToUpper());

                if (idx != -1)
                {
                    // This copies the key with the casing found in the string. Example:
                    // "DATABASE=" stays "DATABASE=" so the Replace below can match.
                    string key = connectionStringToModify.Substring(idx, "Database=".Length);
                    // The replacement needs the exact key casing and a trailing semicolon. The
                    // string was given one above, so a last pair like "Database=shop" still
                    // matches as "Database=shop;".
                    return connectionStringToModify.Replace(key + currentDatabaseName + ";", key + databaseName + ";");
                }
                else
                {
                    // This branch is reached only when a name was parsed but no Database= key
                    // exists, which in GetDatabaseNameFromConnectionString means Initial Catalog=
                    // supplied it.
                    idx = connectionStringToModify.ToUpper().IndexOf("Initial Catalog=".ToUpper());
                    string key = connectionStringToModify.Substring(idx, "Initial Catalog=".Length);
                    return connectionStringToModify.Replace(key + currentDatabaseName + ";", key + databaseName + ";");
                }
            }

            // No database name was found, so one is appended. The earlier semicolon guard keeps
            // the new pair separate.
            return connectionStringToModify + "Database=" + databaseName;
        }

        /// <summary>
        /// Get the server name from the connection string
        /// </summary>
        /// <returns>The actual full server name</returns>
        public override string GetServerNameFromConnectionString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
                return null;

            // The value runs to the next ';'. Only the Server= key is recognised, and a port or
            // other key is not parsed.
            var idx = ConnectionString.ToUpper().IndexOf("Server=".ToUpper());

            if (idx != -1)
            {
                var parts = ConnectionString.Substring(idx + "Server=".Length).Split(new char[] { ';' });
                if (parts.Length > 0)
                    return parts[0];
            }

            return null;
        }

        /// <summary>
        /// Switch to the mysql database, since connecting to a missing database would fail
        /// </summary>
        /// <param name="connectionString">The connection string to modify</param>
        private void SwitchToMaster(string connectionString)
        {
            // This reads the database name from the ConnectionString property, not from the
            // connectionString argument, so both must name the same database for the replacement
            // to hit.
            var database = GetDatabaseNameFromConnectionString();
            if (!string.IsNullOrEmpty(database))
            {
                // Only the value after Database= (or Initial Catalog=) is swapped for "mysql". The
                // caller must restore ConnectionString afterwards.
                var upper = connectionString.ToUpper();
                var key = "DATABASE=";
                var idx = upper.IndexOf(key + database.ToUpper());
                if (idx == -1)
                {
                    key = "INITIAL CATALOG=";
                    idx = upper.IndexOf(key + database.ToUpper());
                }

                ConnectionString = idx == -1
                    ? connectionString
                    : connectionString.Substring(0, idx + key.Length) + "mysql" + connectionString.Substring(idx + key.Length + database.Length);
            }
        }

        /// <summary>
        /// Gets all the indexes for a table
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <returns>List of indexes</returns>
        public List<Index> GetIndexesForTable(string tableName)
        {
           //https://dev.mysql.com/doc/refman/5.7/en/show-index.html
           //https://dev.mysql.com/doc/refman/5.7/en/statistics@table.html

            var primaryKeyName = GetPrimaryKeyName(tableName);

            var sql = @"SELECT non_unique as NonUnique,
         index_name as IndexName,
         column_name as ColumnName
FROM     information_schema.STATISTICS
WHERE    table_schema = schema()
AND      table_name   = @TableName";

            var parameters = new Dictionary<string, object>();
            parameters.Add("TableName", tableName);

            var values = Load(sql, parameters);

            var returnValue = new List<Index>();

            foreach(var row in values)
            {
                // Rows of the PRIMARY index are skipped, so the primary key is not listed as an
                // index.
                if (row["IndexName"].ToString() == "PRIMARY")
                    continue;

                var indexName = row["IndexName"].ToString();
                // STATISTICS returns one row per index column, so rows sharing an index name are
                // grouped into a single Index.
                Index index = returnValue.FirstOrDefault(o => o.IndexName == indexName);

                if (index == null)
                {
                    index  = new Index();
                    index.IndexName = indexName;
                    // NON_UNIQUE is 0 for unique indexes. Anything other than "1" is treated as
                    // unique.
                    index.IsUnique = row["NonUnique"].ToString() != "1";
                    returnValue.Add(index);
                }

                IndexColumn column = new IndexColumn();
                column.ColumnName = row["ColumnName"].ToString();
                // The sort direction is not read from STATISTICS, so every column is reported as
                // ascending.
                column.IsAscending = true;
                index.IndexColumns.Add(column);
            }

            foreach(var index in returnValue)
            {
                // An index over exactly one column is marked as a column index. Example: an index
                // on (Email) gets the flag, but one on (LastName, FirstName) does not.
                if (index.IndexColumns.Count == 1)
                    index.IsColumnIndex = true;
            }

            return returnValue;
        }
        
        /// <summary>
        /// Finds the name of the primary key column for the specified table
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <returns>The name of the primary key column</returns>
        private string GetPrimaryKeyName(string tableName)
        {
            // There is no filter on schema, so a table with the same name in another database can
            // supply the key column. Only the first row is used.
            var sql = @"SELECT C.COLUMN_NAME AS ColumnName
FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS T
INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE C ON T.CONSTRAINT_NAME = C.CONSTRAINT_NAME
WHERE T.CONSTRAINT_TYPE = 'PRIMARY KEY' 
AND T.TABLE_NAME = @TableName";

            var parameters = new Dictionary<string, object>();
            parameters.Add("TableName", tableName);

            var records = Load(sql, parameters);
            // When the table has no primary key this returns an empty string, which never equals a
            // column name, so no index row gets skipped.
            if (records.Count == 0)
                return string.Empty;

            return records[0]["ColumnName"].ToString();
        }

        /// <summary>
        /// Check to see if an index exists
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <param name="indexName">The name of the index</param>
        /// <returns>True if the index exists, false if it does not exist</returns>
        public bool IndexExists(string tableName, string indexName)
        {
            // The table name is formatted into the statement as given, because SHOW INDEX cannot
            // take a table parameter. Only the index name is bound.
            var sql = string.Format("SHOW INDEX FROM {0} WHERE Key_name = @IndexName", tableName);

            var parameters = new Dictionary<string, object>();
            parameters.Add("IndexName", indexName);

            return Load(sql, parameters).Count > 0;
        }

        /// <summary>
        /// Creates the SQL to create an index
        /// </summary>
        /// <param name="tableName">The name of the table</param>
        /// <param name="index">The index to create</param>
        /// <returns>The SQL to create the index</returns>
        public string GetCreateIndexSql(string tableName, Index index)
        {
            return IndexHelper.GetDefaultIndexSql(this, tableName, index);
        }

        #endregion
    }
}
