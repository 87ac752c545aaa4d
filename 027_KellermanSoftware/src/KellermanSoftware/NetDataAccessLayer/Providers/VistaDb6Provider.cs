namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Attributes;
    using KellermanSoftware.Common;

    /// <summary>
    /// VistaDb 6 Provider
    /// </summary>
    public class VistaDb6Provider : BaseStoredProcedureProvider, IIdentity, ITopProvider, IPagingProvider, IIndexProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VistaDb6Provider" /> class.
        /// </summary>
        /// <remarks>
        /// You can override if missing file causes connection issues
        /// </remarks>
        /// <seealso cref="BaseProvider.BuildConnectionString" />
        public VistaDb6Provider()
            : base("VistaDB.6", "VistaDB.6", "VistaDB.Provider.VistaDBConnection", "VistaDB.Provider.VistaDBCommand")
        {
            ParameterPrefix = "@";
        }

        /// <summary>
        /// Dirty read string to append to end of each query
        /// </summary>
        /// <returns>SQL Clause</returns>
        public override string DirtyReadClause
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Friendly name for the provider.  Short descriptive name without spaces.
        /// A lookup is made for the connection string/property provider by Type and Name
        /// </summary>
        public override string FriendlyProviderName
        {
            get
            {
                return "VistaDb";
            }
        }

        /// <summary>
        /// Does the database have to be loaded from the file system, or do you need to supply
        /// a connection string?
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is a file based database; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// VistaDb databases are files
        /// </remarks>
        public override bool IsFileBasedDatabase
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Allows different providers to use different prefixes for parameters
        /// </summary>
        /// <value>The parameter prefix.</value>
        public sealed override string ParameterPrefix { get; set; }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public override string DatabaseName
        {
            get
            {
                return GetDatabaseNameFromConnectionString();
            }
        }

        /// <summary>
        /// Returns the server name from connection string
        /// </summary>
        /// <returns>Server Name</returns>
        public override string GetServerNameFromConnectionString()
        {
            // A file database has no server, so null is returned rather than a name.
            return null;
        }

        /// <summary>
        /// Gets the top clause
        /// </summary>
        /// <param name="maxRecords">The max records.</param>
        /// <returns>Select TOP X type string</returns>
        public string GetTopClause(long maxRecords)
        {
            return string.Format("TOP {0}", maxRecords);
        }

        /// <summary>
        /// When overridden in a derived class, returns the database type for the specific provider (NVARCHAR,VARCHAR2,etc.)
        /// </summary>
        /// <param name="dbType">Database type enumeration</param>
        /// <param name="isLongText">if set to <c>true</c> [is long text].</param>
        /// <returns>The database type for the specified DbType</returns>
        public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            // A null dbType falls through to the NotSupportedException, just like an unmapped
            // value.
            if (dbType.HasValue)
            {
                switch (dbType.Value)
                {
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
                    case DbType.Currency:
                    case DbType.Decimal:
                        return "Decimal";
                    case DbType.Single:
                        return "Real";
                    case DbType.Binary:
                        return "Image";
                    case DbType.StringFixedLength:
                        return "NChar";
                    case DbType.String:
                        // The long-text flag chooses between the unbounded type and the
                        // length-limited type.
                        return isLongText ? "NText" : "NVarChar";
                    case DbType.AnsiString:
                        return isLongText ? "TEXT" : "VarChar";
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
                }
            }
            throw new NotSupportedException(string.Format("DbType {0} is not supported by this provider.", dbType));
        }

        /// <summary>
        /// Allows a provider to override the create SQL table script with a primary key
        /// </summary>
        /// <param name="table">Table object instance which should be used as a template for the SQL statement</param>
        /// <returns>Create table sql statement</returns>
        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            Field primaryKeyField = table.PrimaryKey;
            // Both Identity and Sequence keys become an IDENTITY column, because this provider
            // cannot create sequences or triggers.
            bool mustBeIdentityColumn = primaryKeyField.KeyType == PrimaryKeyType.Identity || primaryKeyField.KeyType == PrimaryKeyType.Sequence;
            string fieldDataType = GetDatabaseTypeForDbType(primaryKeyField.DatabaseType, primaryKeyField.IsLongText);
            string customLength = null;

            //Append length
            if (primaryKeyField.DatabaseType == DbType.AnsiString || primaryKeyField.DatabaseType == DbType.String)
            {
                customLength = string.Format("({0})", primaryKeyField.Length ?? 255);
            }

            StringBuilder sql = new StringBuilder();
            // Produces, for example, "CREATE TABLE Orders (Id Int NOT NULL IDENTITY(1, 1) PRIMARY
            // KEY,". The key column is always written first, ahead of the other fields.
            sql.AppendFormat("CREATE TABLE {0} ({1} {2}{3} NOT NULL ", table.GetFullTableName(this), primaryKeyField.ColumnName, fieldDataType, customLength);
            if (mustBeIdentityColumn)
            {
                sql.Append("IDENTITY(1, 1) ");
            }

            sql.Append("PRIMARY KEY");
            // The comma is added only when other fields follow, so a table holding just the key
            // does not leave a dangling comma before ");".
            if (table.Fields.Count > 1)
            {
                sql.AppendLine(",");
            }

            AddOtherFieldsThanPrimaryKey(sql, table);
            AddForeignKeyConstraints(sql, table);

            sql.AppendLine(");");

            return new List<string> { sql.ToString() };
        }

        /// <summary>
        /// When overridden in a derived class, returns the create table SQL string for a composite key.
        /// </summary>
        /// <param name="table">A table object.</param>
        /// <returns>The SQL to create the table</returns>
        public override List<string> GetCreateTableSqlWithCompositeKey(Table table)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));
            AddOtherFieldsThanPrimaryKey(sql, table);
            // The other fields are written before the constraint clause, so the composite key
            // columns must already be among the table's fields. Only their names are repeated in
            // the PRIMARY KEY list.
            AddConstraints(sql, table);
            sql.AppendLine(",");
            // The constraint is named PK_ plus the bare table name, even when the table itself is
            // created under a qualified full name.
            sql.AppendFormat("CONSTRAINT [PK_{0}] ", table.TableName);
            sql.AppendLine("PRIMARY KEY (");

            for (int i = 0; i < table.CompositeKeys.Count; i++)
            {
                sql.AppendFormat("[{0}] ASC", table.CompositeKeys[i].ColumnName);

                // A comma goes between columns but not after the last one. For two keys A and B,
                // the output is "[A] ASC," then "[B] ASC".
                if (i < table.CompositeKeys.Count - 1)
                {
                    sql.Append(",");
                }
                sql.AppendLine();
            }

            // The first parenthesis closes the key column list and the second closes the CREATE
            // TABLE column list.
            sql.AppendLine("))");

            return new List<string> { sql.ToString() };
        }

        /// <summary>
        /// When overridden in a derived class, returns a column definition for SQL
        /// </summary>
        /// <param name="column">Field object</param>
        /// <param name="outputNullClause">Default is true.  Set to false to omit "NOT NULL" (SQLite)</param>
        /// <returns>A column definition for SQL</returns>
        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            StringBuilder sql = new StringBuilder();
            // The type name is bracketed, and any length is appended after the bracket, for
            // example "Name [NVarChar](100) NOT NULL".
            sql.AppendFormat("{0} [{1}]", column.ColumnName, GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText));
            // Any field that has a length gets it, not only string types. This differs from the
            // key column in GetCreateTableSqlWithPrimaryKey.
            if (column.Length.HasValue)
            {
                sql.AppendFormat("({0})", column.Length);
            }

            if (outputNullClause)
            {
                // Key columns are always NOT NULL, even when AllowDbNull is true.
                if (!column.AllowDbNull || column.IsPrimaryKey || column.IsCompositeKey)
                {
                    sql.Append(" NOT NULL");
                }
            }

            return sql.ToString();
        }

        /// <summary>
        /// When overridden in a derived class, returns the drop table SQL string for the specified table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>Drop table SQL for the current provider</returns>
        public override string GetDropTableSql(string tableName)
        {
            return string.Format("DROP TABLE {0}", tableName);
        }

        /// <summary>
        /// When overridden in a derived class, gets the truncate SQL.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>Truncate Table SQL for the current provider</returns>
        public override string GetTruncateSql(string tableName)
        {
            return string.Format("TRUNCATE TABLE {0}", tableName);
        }

        /// <summary>
        /// Gets the database server date.
        /// </summary>
        /// <returns>The Current Date/Time on the database server</returns>
        /// <example>
        /// SELECT GETDATE()
        /// </example>
        public override DateTime GetDatabaseServerDate()
        {
            OpenConnection();
            // The connection is opened first because ExecuteScalar here relies on an open
            // connection.
            return Util.cDate(ExecuteScalar("SELECT GETDATE()"));
        }

        /// <summary>
        /// Determines whether the specified table exists.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>
        /// 	<c>true</c> if if table exists in database; otherwise, <c>false</c>.
        /// </returns>
        public override bool TableExists(string tableName)
        {
            // The name is embedded as a string literal, so single quotes are doubled first. Any
            // non-null result counts as found.
            string sql = string.Format("select 1 from [database schema] where typeid = 1 and name='{0}'", EscapeSqlLiteral(tableName));
            object val = ExecuteScalar(sql);
            return val != null && val != DBNull.Value;
        }

        /// <summary>
        /// Determines whether the specified stored procedure exists.
        /// </summary>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <returns>
        /// 	<c>true</c> if stored procedure exists in database; otherwise, <c>false</c>.
        /// </returns>
        public override bool StoredProcedureExists(string storedProcedureName)
        {
            string sql = string.Format("select 1 from [database schema] where typeid = 14 and name='{0}'", EscapeSqlLiteral(storedProcedureName));
            object val = ExecuteScalar(sql);
            return val != null && val != DBNull.Value;
        }

        /// <summary>
        /// Contains all databases available on a server.  VistaDb has only 1 database
        /// so it will return an empty list.
        /// </summary>
        /// <returns>List of databases</returns>
        public override List<string> GetDatabases()
        {
            // One file is one database, so there is nothing to list.
            return new List<string>();
        }

        /// <summary>
        /// Gets the Identity SQL query
        /// </summary>
        /// <param name="tableName">Name of the table to get the last Identity value</param>
        /// <returns>Identity SQL to execute</returns>
        public string GetIdentitySql(string tableName)
        {
            // The table name is ignored. The value returned is the last identity generated on this
            // connection, whatever table received it.
            return "SELECT @@IDENTITY";
        }

        /// <summary>
        /// Gets the last Identity for the current connection
        /// </summary>
        /// <param name="tableName">Name of the table to get the Identity value from</param>
        /// <returns>Identity value</returns>
        public object GetIdentity(string tableName)
        {
            return ExecuteScalar(GetIdentitySql(tableName));
        }

        /// <summary>
        /// Gets a list of tables from the database.
        /// </summary>
        /// <returns>List of Table objects</returns>
        public override List<Table> GetDatabaseTables()
        {
            OpenConnection();
            List<Table> tables = new List<Table>();

            string sql = "select * from [database schema] where typeid = 1";
            DataTable dt = new DataTable();
            FillDataTable(dt, sql);

            foreach (DataRow dr in dt.Rows)
            {
                Table table = new Table();
                table.TableName = dr["name"].ToString().Trim();

                tables.Add(table);
            }

            // Columns come from the ADO.NET GetSchema("COLUMNS") collection, not from the schema
            // table queried above. Each column row is then matched to a table by exact,
            // case-sensitive name comparison.
            DataTable dtFields = ((DbConnection)Connection).GetSchema("COLUMNS");

            foreach (DataRow dr in dtFields.Rows)
            {
                foreach (Table table in tables)
                {
                    // The earlier table names were trimmed but TABLE_NAME is not, so a name with
                    // trailing spaces in the schema will not match and its columns are dropped.
                    if (table.TableName == dr["TABLE_NAME"].ToString())
                    {
                        Field field = new Field();
                        field.ColumnName = Util.cStr(dr["COLUMN_NAME"]);
                        field.AllowDbNull = Util.cBool(dr["IS_NULLABLE"]);
                        field.Caption = Util.cStr(dr["COLUMN_CAPTION"]);
                        field.DatabaseType = GetDbType(table.TableName, field.ColumnName, Util.cStr(dr["DATA_TYPE"]));
                        field.FieldType = GetFieldType(table.TableName, field.ColumnName, Util.cStr(dr["DATA_TYPE"]), field.AllowDbNull);
                        field.ProviderDataType = Util.cStr(dr["DATA_TYPE"]);
                        string colDefault = Util.cStr(dr["COLUMN_DEFAULT"]);
                        if (!string.IsNullOrEmpty(colDefault))
                        {
                            field.DefaultValue = colDefault;
                        }

                        if (field.FieldType == typeof(string))
                        {
                            field.Length = Util.cInt(dr["CHARACTER_MAXIMUM_LENGTH"]);
                            // A zero or negative CHARACTER_MAXIMUM_LENGTH is treated as unbounded
                            // text and stored as Int32.MaxValue, 2147483647. This keeps later
                            // length checks from treating it as a zero-length column.
                            if (field.Length <= 0)
                            {
                                //32 bit integer that represents 2,147,483,647
                                field.Length = Int32.MaxValue;
                            }
                        }

                        field.IsPrimaryKey = Util.cBool(dr["PRIMARY_KEY"]);
                        table.Fields.Add(field);

                        // Table names in one file are unique, so once the owning table is found
                        // the inner search can stop.
                        break;
                    }
                }
            }

            // The order matters. Composite keys must be detected first, because that step clears
            // IsPrimaryKey on every key column of a multi-column key. The later marking steps then
            // see only single-column primary keys.
            MarkCompositeKeysAsCompositeKeys(tables);
            MarkPrimaryKeys(tables);
            MarkForeignKeys(tables);

            return tables;
        }

        /// <summary>
        /// Marks all composite keys as IsCompositeKey in the Field object
        /// </summary>
        /// <param name="tables">The tables.</param>
        private static void MarkCompositeKeysAsCompositeKeys(List<Table> tables)
        {
            foreach (Table table in tables)
            {
                //Only 1 primary key found means its not a composite key
                if (table.Fields.Count(o => o.IsPrimaryKey) > 1)
                {
                    foreach (Field field in table.Fields)
                    {
                        if (field.IsPrimaryKey)
                        {
                            field.IsCompositeKey = true;
                            field.IsPrimaryKey = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the database exists
        /// </summary>
        /// <param name="filePath">Path to the database</param>
        /// <returns>True if the database exists</returns>
        public override bool DatabaseExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Create the default database designated by the file at the specified path
        /// </summary>
        /// <param name="filePath">What is the full path to the database?</param>
        /// <remarks>
        /// Uses the default connection string builder if provided, otherwise you can
        /// use connection string overrides
        /// </remarks>
        public override void CreateDatabase(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);

            // Missing parent folders are created first, because the create statement needs the
            // directory to exist. A bare file name has no directory and skips this step.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // A fresh connection is used because the database file does not exist yet. The
            // provider's own Connection cannot be opened against it at this point.
            using (IDbConnection con = CreateConnection())
            {
                using (IDbCommand cmd = con.CreateCommand())
                {
                    // The path is written into the statement as a quoted literal, so its quotes
                    // are doubled. The page size, locale and case-insensitivity settings are fixed
                    // for every database created here.
                    cmd.CommandText = string.Format("CREATE DATABASE '{0}', PAGE SIZE 4, LCID 1033, CASE SENSITIVE FALSE;", EscapeSqlLiteral(filePath));
                    cmd.ExecuteNonQuery();
                }
                con.Close();
            }
        }

        /// <summary>
        /// Changes to the specified database
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <exception cref="NotSupportedException">VistaDb does not support changing databases</exception>
        public override void ChangeDatabase(string databaseName)
        {
            // A connection points at a single file, so switching databases is not possible.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the DbType given a string
        /// </summary>
        /// <param name="tableName">The table containing the column</param>
        /// <param name="fieldName">Name of the field to map.</param>
        /// <param name="typeString">String version of the type</param>
        /// <returns>
        /// A DbType enum for any .NET language/database
        /// </returns>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            // Matching is case-insensitive. An unknown type throws and stops the whole schema
            // read.
            typeString = typeString.ToLower();

            switch (typeString)
            {
                case "bit":
                    return DbType.Boolean;

                case "varchar":
                case "text":
                    return DbType.AnsiString;

                case "char":
                    return DbType.AnsiStringFixedLength;

                case "nvarchar":
                case "ntext":
                    return DbType.String;

                case "nchar":
                    return DbType.StringFixedLength;

                case "datetime":
                    return DbType.DateTime;

                case "smalldatetime":
                    return DbType.Date;

                case "decimal":
                case "money":
                case "smallmoney":
                    return DbType.Decimal;

                case "float":
                    return DbType.Double;

                case "real":
                    return DbType.Single;

                case "image":
                case "varbinary":
                    return DbType.Binary;

                case "smallint":
                case "tinyint":
                    return DbType.Int16;

                case "int":
                    return DbType.Int32;

                case "bigint":
                case "timestamp":
                    return DbType.Int64;

                case "uniqueidentifier":
                    return DbType.Guid;

                default:
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// Gets the type of the field for a column
        /// </summary>
        /// <param name="tableName">The table containing the column</param>
        /// <param name="fieldName">Name of the field to map.</param>
        /// <param name="typeString">String version of the type, such as nvarchar, etc.</param>
        /// <param name="nullable">Is the type nullable?</param>
        /// <returns>Type in .NET for this column</returns>
        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            // Types missing from this list throw, and that stops GetDatabaseTables for the whole
            // database.
            typeString = typeString.ToLower();

            switch (typeString)
            {
                case "smallint":
                    return nullable ? typeof(short?) : typeof(short);

                case "int":
                    return nullable ? typeof(int?) : typeof(int);

                case "bigint":
                case "timestamp":
                    return nullable ? typeof(long?) : typeof(long);

                case "bit":
                    return nullable ? typeof(bool?) : typeof(bool);

                case "char":
                case "nchar":
                case "ntext":
                case "nvarchar":
                case "text":
                case "varchar":
                    return typeof(string);

                case "datetime":
                case "smalldatetime":
                    return nullable ? typeof(DateTime?) : typeof(DateTime);

                case "decimal":
                case "money":
                case "smallmoney":
                    return nullable ? typeof(decimal?) : typeof(decimal);

                case "float":
                case "real":
                    return nullable ? typeof(double?) : typeof(double);

                case "tinyint":
                    return nullable ? typeof(byte?) : typeof(byte);

                case "image":
                case "varbinary":
                    return typeof(byte[]);

                case "uniqueidentifier":
                    return nullable ? typeof(Guid?) : typeof(Guid);

                default:
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a list of all foreign key constraints in the currently
        /// selected database.
        /// </summary>
        /// <returns>All foreign key constraints in the currently selected database</returns>
        /// <value>All foreign key constraints.</value>
        public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints()
        {
            List<ForeignKeyConstraint> constraints = new List<ForeignKeyConstraint>();
            foreach (Dictionary<string, object> row in GetRelationships())
            {
                ForeignKeyConstraint key = new ForeignKeyConstraint();
                key.ConstraintName = row["ConstraintName"].ToString().Trim();
                key.ColumnName = row["ColumnName"].ToString().Trim();
                // TableId and ParentTableId are object ids that are resolved to names through
                // separate queries, costing two to three extra queries per constraint.
                key.TableName = GetConstraintTableName(Convert.ToInt32(row["TableId"])).Trim();
                key.ParentTableName = GetConstraintTableName(Convert.ToInt32(row["ParentTableId"])).Trim();
                key.ParentColumnName = GetConstraintParentColumn(Convert.ToInt32(row["ParentTableId"])).Trim();
                FillConstraintActions(key, Convert.ToInt32(row["Actions"]));
                constraints.Add(key);
            }

            return constraints;
        }

        /// <summary>
        /// Fills the constraint actions from the integer passed in.
        /// </summary>
        /// <param name="foreignKeyConstraint">The foreign key constraint.</param>
        /// <param name="actions">The actions.</param>
        private void FillConstraintActions(ForeignKeyConstraint foreignKeyConstraint, int actions)
        {
            // Both actions start as NoAction, so flags that are not recognised leave the default
            // in place.
            foreignKeyConstraint.UpdateAction = ForeignKeyAction.NoAction;
            foreignKeyConstraint.DeleteAction = ForeignKeyAction.NoAction;
            //On Update Cascade determines UpdateAction
            if ((actions & 3) == 1)
            {
                foreignKeyConstraint.UpdateAction = ForeignKeyAction.Cascade;
            }
            else if ((actions & 3) == 2)
            {
                foreignKeyConstraint.UpdateAction = ForeignKeyAction.SetNull;
            }
            else if ((actions & 3) == 3)
            {
                foreignKeyConstraint.UpdateAction = ForeignKeyAction.SetDefault;
            }

            //On Delete Cascade determines DeleteAction
            if ((actions & 768) == 256)
            {
                foreignKeyConstraint.DeleteAction = ForeignKeyAction.Cascade;
                // Each delete action returns as soon as it is set, so only one delete action is
                // ever applied.
                return;
            }

            if ((actions & 768) == 512)
            {
                foreignKeyConstraint.DeleteAction = ForeignKeyAction.SetNull;
                return;
            }

            if ((actions & 768) == 768)
            {
                foreignKeyConstraint.DeleteAction = ForeignKeyAction.SetDefault;
            }
        }

        /// <summary>
        /// Gets the name of the table with the specified identifier.
        /// </summary>
        /// <param name="tableId">The table identifier.</param>
        /// <returns>The table name</returns>
        private string GetConstraintTableName(int tableId)
        {
            string sql = @"select name as TableName
from [database schema] 
where typeId = 1
and objectid = @TableId";

            Dictionary<string, object> args = new Dictionary<string, object> { { "TableId", tableId } };
            var dict = Load(sql, args);

            if (!dict.Any())
            {
                // A constraint that points to an object id with no matching table row stops the
                // whole foreign-key read rather than being skipped.
                throw new SqlException("Cannot get table name for id " + tableId);
            }

            return dict.First()["TableName"].ToString();
        }

        /// <summary>
        /// Gets the name of the referenced column for the specified parent table.
        /// </summary>
        /// <param name="parentTableId">The parent table identifier.</param>
        /// <returns>The parent column name</returns>
        private string GetConstraintParentColumn(int parentTableId)
        {
            string sql = @"select scriptValue as ParentColumnName
from [database schema] 
where typeId = 2
and foreignReference = @ParentTableId
and options=12";

            Dictionary<string, object> args = new Dictionary<string, object> { { "ParentTableId", parentTableId } };
            var dict = Load(sql, args);

            // Only the first matching row is used, so a parent table referenced by several keys
            // always reports the same parent column.
            if (!dict.Any())
            {
                throw new SqlException("Cannot get parent column name for id " + parentTableId);
            }

            return dict.First()["ParentColumnName"].ToString();
        }

        private List<Dictionary<string, object>> GetRelationships()
        {
            string sql = @"select name as ConstraintName,
reference as ParentTableId,
foreignReference as TableId,
scriptValue as ColumnName,
options as Actions
from [database schema] 
where typeid =7";

            return Load(sql);
        }

        /// <summary>
        /// Gets the create sequence SQL
        /// </summary>
        /// <param name="tableName">Name of the table the primary key has an Sequence attribute on.</param>
        /// <returns>
        /// SQL to create a sequence
        /// </returns>
        /// <exception cref="NotSupportedException">This feature is not supported by VistaDb</exception>
        public override string GetCreateSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the create trigger SQL
        /// </summary>
        /// <param name="tableName">Name of the table that has an Identity primary key</param>
        /// <returns>
        /// SQL to create a trigger
        /// </returns>
        /// <exception cref="NotSupportedException">This feature is not supported by VistaDb</exception>
        public override string GetCreateTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the drop sequence SQL
        /// </summary>
        /// <param name="tableName">Name of the table the primary key has an Sequence attribute on.</param>
        /// <returns>
        /// SQL to drop a sequence
        /// </returns>
        /// <exception cref="NotSupportedException">This feature is not supported by VistaDb</exception>
        public override string GetDropSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the drop trigger SQL
        /// </summary>
        /// <param name="tableName">Name of the table that has an Identity primary key</param>
        /// <returns>
        /// SQL to drop a trigger
        /// </returns>
        /// <exception cref="NotSupportedException">This feature is not supported by VistaDb</exception>
        public override string GetDropTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns pages sql for the specific database 
        /// </summary>
        /// <param name="pagingParameters">Parameter object that holds: what page you want to get, the size of the page, what the select should be. This parameter may be null.</param>
        /// <returns>
        /// Passthrough the select statement if pagingParameters is null or hasn't pagingOptions.
        /// Sql with paging for the specific database
        /// </returns>
        public string GetPagingSql(PagingParameters pagingParameters)
        {
            // Paging uses the shared ANSI logic, and a null parameter passes the select through
            // unchanged.
            return new AnsiPagingLogic().BuildPagingSql(pagingParameters);
        }

        /// <summary>
        /// Gets the name of the database from connection string.
        /// </summary>
        /// <returns>Database if from connection string</returns>
        /// <remarks>For file databases, this will return the actual file name</remarks>
        public override string GetDatabaseNameFromConnectionString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            // The key is matched case-insensitively by upper-casing both strings, but the offset
            // found in the upper-cased copy is applied to the original string. That works because
            // upper-casing keeps the string the same length here.
            int dbNameStart = ConnectionString.ToUpper().IndexOf("Data Source=".ToUpper());
            if (dbNameStart != -1)
            {
                // Everything after "Data Source=" up to the next semicolon is the value. For
                // example, "Data Source='data\app.vdb6';Open Mode=x" yields "data\app.vdb6" once
                // the single quotes are trimmed.
                string[] words = ConnectionString.Substring(dbNameStart + "Data Source=".Length).Split(new[] { ';' });
                if (words.Length > 0)
                {
                    // Only single quotes are trimmed from the ends, so a double-quoted value or
                    // surrounding spaces stay in the returned name.
                    return words[0].Trim(new[] { '\'' });
                }
            }

            return null;
        }

        /// <summary>
        /// When overridden in a derived class, build the connection string with the provided databaseName
        /// </summary>
        /// <param name="databaseName">Name of the database</param>
        /// <returns>The full connection string for connecting with the databaseName</returns>
        public override string BuildDatabaseSpecificConnectionString(string databaseName)
        {
            // The database name is ignored, because the connection string already names the file.
            return ConnectionString;
        }

        /// <summary>
        /// Gets a list of IndexResult objects for the table or view specified
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <returns>List of IndexResult classes</returns>
        public List<Index> GetIndexesForTable(string tableName)
        {
            return IndexHelper.GetIndexesForTable(Connection, tableName);
        }

        /// <summary>
        /// Determines whether [is index exists] [the specified table name].
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="indexName">Name of the index.</param>
        /// <returns>
        /// 	<c>true</c> if [is index exists] [the specified table name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IndexExists(string tableName, string indexName)
        {
            // Only the index name is matched. The table name is not used, so an index with the
            // same name on another table also counts as existing.
            string sql = string.Format("select 1 from [database schema] where typeid = 2 and name='{0}'", EscapeSqlLiteral(indexName));
            object val = ExecuteScalar(sql);
            return val != null && val != DBNull.Value;
        }

        /// <summary>
        /// Gets the create index SQL.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="index">The index.</param>
        /// <returns>Create index SQL.</returns>
        public string GetCreateIndexSql(string tableName, Index index)
        {
            return IndexHelper.GetDefaultIndexSql(this, tableName, index);
        }

        /// <summary>
        /// Escapes single quotes so the value can be used inside a SQL string literal.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value</returns>
        private static string EscapeSqlLiteral(string value)
        {
            // A null value is returned as null rather than as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
