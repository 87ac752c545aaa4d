using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    /// <summary>
    /// SQLite through System.Data.SQLite, loaded by name. The database is a file: its path is the
    /// Data Source of the connection string and the "database name".
    /// </summary>
    public class SqLiteProvider : BaseDatabaseProvider, IIdentity, ILimitProvider, IIndexProvider
    {
        /// <summary>
        /// The base class receives the assembly and type names as strings, so the provider builds
        /// SQLite connections and commands without a compile-time reference to the library.
        /// </summary>
        public SqLiteProvider()
            : base("System.Data.SQLite", "System.Data.SQLite", "System.Data.SQLite.SQLiteConnection", "System.Data.SQLite.SQLiteCommand")
        {
            // Every schema query below names its parameters with "@", such as @TableName, so this
            // prefix must stay "@" for those queries to bind.
            ParameterPrefix = "@";
        }

        #region Provider Properties

        public override string FriendlyProviderName
        {
            get { return "SqLite"; }
        }

        public override bool IsFileBasedDatabase
        {
            get { return true; }
        }

        public sealed override string ParameterPrefix { get; set; }

        /// <summary>The database file of the connection string (an open connection names it "main").</summary>
        public override string DatabaseName
        {
            get { return GetDatabaseNameFromConnectionString(); }
        }

        #endregion

        #region Connection string

        /// <summary>
        /// Builds a fresh builder on each call; a null ConnectionString becomes an empty builder,
        /// so callers never get a null-reference failure here.
        /// </summary>
        private DbConnectionStringBuilder Builder()
        {
            return new DbConnectionStringBuilder { ConnectionString = ConnectionString ?? string.Empty };
        }

        private static string DataSourceKey(DbConnectionStringBuilder builder)
        {
            // Returns the first of these keys that the string already uses, so a string written
            // with "DataSource" or "FullUri" is read and rewritten under that same key. Builder
            // keys match case-insensitively.
            foreach (string key in new[] { "Data Source", "DataSource", "FullUri", "Uri" })
            {
                if (builder.ContainsKey(key))
                    return key;
            }
            // With no known key present, callers read nothing (null) and writes add a plain "Data
            // Source" entry.
            return "Data Source";
        }

        public override string GetDatabaseNameFromConnectionString()
        {
            DbConnectionStringBuilder builder = Builder();
            object value;
            // A string without any data-source entry yields null rather than an empty string.
            return builder.TryGetValue(DataSourceKey(builder), out value) ? Convert.ToString(value) : null;
        }

        public override string GetServerNameFromConnectionString()
        {
            // SQLite runs inside the process and has no server, so the server name is always
            // empty.
            return string.Empty;
        }

        public override string BuildDatabaseSpecificConnectionString(string databaseName)
        {
            DbConnectionStringBuilder builder = Builder();
            // Overwrites only the file path and keeps the other settings. For example, "Data
            // Source=a.db;Version=3" with "b.db" becomes "Data Source=b.db;Version=3".
            builder[DataSourceKey(builder)] = databaseName;
            return builder.ConnectionString;
        }

        #endregion

        #region Types

        public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            // A null dbType skips the switch and reaches the throw below, as does any DbType not
            // listed.
            if (dbType != null)
            {
                switch (dbType.Value)
                {
                    case DbType.Byte:
                        return "TINYINT";
                    case DbType.Int16:
                        return "SMALLINT";
                    case DbType.Int32:
                        return "INT";
                    case DbType.Int64:
                        return "BIGINT";
                    case DbType.Boolean:
                        return "BOOLEAN";
                    case DbType.Currency:
                    case DbType.Decimal:
                        return "DECIMAL";
                    case DbType.Double:
                        return "DOUBLE";
                    case DbType.Single:
                        return "REAL";
                    case DbType.AnsiStringFixedLength:
                    case DbType.StringFixedLength:
                        return "CHAR";
                    case DbType.AnsiString:
                    case DbType.String:
                        // The long-text flag separates TEXT from VARCHAR; GetColumnDefinitionSql
                        // adds a length only to the VARCHAR form when one is set.
                        return isLongText ? "TEXT" : "VARCHAR";
                    case DbType.Binary:
                        return "BLOB";
                    case DbType.Date:
                        return "DATE";
                    case DbType.DateTime:
                        return "DATETIME";
                    case DbType.Guid:
                        return "GUID";
                }
            }
            throw new NotSupportedException(string.Format("DbType {0} is not supported by this provider.", dbType));
        }

        /// <summary>The DbType of a declared column type, by SQLite's affinity rules and the usual type names.</summary>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            // The checks run in order and the first match wins, so broader tests come after
            // narrower ones. For example, "BIGINT" must be caught before the plain "INT" test.
            string type = (typeString ?? string.Empty).ToUpper();
            // A declared "INTEGER" (the rowid form) and "BIGINT" both read as Int64. This is what
            // lets GetDatabaseTables spot identity keys later.
            if (type.StartsWith("INTEGER") || type.Contains("BIGINT"))
                return DbType.Int64;
            if (type.Contains("TINYINT"))
                return DbType.Byte;
            if (type.Contains("SMALLINT"))
                return DbType.Int16;
            if (type.Contains("INT"))
                return DbType.Int32;
            if (type.Contains("BOOL") || type == "BIT")
                return DbType.Boolean;
            if (type.Contains("GUID") || type.Contains("UNIQUEIDENTIFIER"))
                return DbType.Guid;
            // "CHAR(10)" and "NCHAR" are fixed-length, while "VARCHAR(50)" and "NVARCHAR" fall
            // through to the variable String case below.
            if (type.Contains("CHAR") && !type.Contains("VAR"))
                return DbType.StringFixedLength;
            if (type.Contains("CHAR") || type.Contains("CLOB") || type.Contains("TEXT"))
                return DbType.String;
            // A column declared with no type at all reads as Binary, matching SQLite's BLOB
            // affinity for untyped columns.
            if (type.Contains("BLOB") || type.Length == 0)
                return DbType.Binary;
            if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB"))
                return DbType.Double;
            // This test must come before the plain "DATE" test, because "DATETIME" also contains
            // "DATE".
            if (type.Contains("DATETIME") || type.Contains("TIMESTAMP"))
                return DbType.DateTime;
            if (type.Contains("DATE"))
                return DbType.Date;
            // Anything unmatched, such as "NUMERIC" or "DECIMAL(18,2)", falls to Decimal.
            return DbType.Decimal;
        }

        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            return Common.GetClrTypeForDbType(GetDbType(tableName, fieldName, typeString), nullable);
        }

        #endregion

        #region DDL

        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            // The table must have a primary key here, because its KeyType and ColumnName are read
            // without a null check.
            Field primaryKey = table.PrimaryKey;
            var sb = new StringBuilder();
            sb.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));
            // Only an INTEGER PRIMARY KEY column is the rowid, which numbers new rows itself.
            if (primaryKey.KeyType == PrimaryKeyType.Identity || primaryKey.KeyType == PrimaryKeyType.Sequence)
                sb.AppendFormat("{0} INTEGER PRIMARY KEY AUTOINCREMENT", Wrap(primaryKey.ColumnName));
            else
                sb.AppendFormat("{0} PRIMARY KEY", GetColumnDefinitionSql(primaryKey, true));
            // The comma is written only when other columns follow, so a table holding just its key
            // produces no trailing comma.
            if (table.Fields.Any(o => o.ColumnName != primaryKey.ColumnName))
                sb.AppendLine(",");
            AddOtherFieldsThanPrimaryKey(sb, table);
            // Constraints go after all column definitions, inside the same parentheses.
            AddConstraints(sb, table);
            sb.AppendLine(");");
            // SQLite needs just one statement here, returned as a one-item list.
            return new List<string> { sb.ToString() };
        }

        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0} {1}", Wrap(column.ColumnName), GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText));
            // Decimal columns always get (18, 2). Currency maps to DECIMAL as well but receives no
            // precision.
            if (column.DatabaseType == DbType.Decimal)
                sb.Append("(18, 2)");
            else if (column.Length != null && (column.DatabaseType == DbType.String || column.DatabaseType == DbType.AnsiString
                                               || column.DatabaseType == DbType.StringFixedLength || column.DatabaseType == DbType.AnsiStringFixedLength))
                sb.AppendFormat("({0})", column.Length);
            // The NOT NULL clause is added when the field disallows nulls or is part of a primary
            // or composite key, and only when the caller asks for null clauses.
            if (outputNullClause && (!column.AllowDbNull || column.IsPrimaryKey || column.IsCompositeKey))
                sb.Append(" NOT NULL");
            return sb.ToString();
        }

        /// <summary>SQLite adds a column with ALTER TABLE ... ADD COLUMN; the new column takes nulls.</summary>
        public override string GetAddColumnSql(Table table, Field column)
        {
            return string.Format("ALTER TABLE {0} ADD COLUMN {1};", table.GetFullTableName(this), GetColumnDefinitionSql(column, false));
        }

        public override string GetDropTableSql(string tableName)
        {
            // The table name is concatenated as given, without Wrap, so the caller supplies any
            // quoting it needs.
            return string.Concat("DROP TABLE ", tableName);
        }

        /// <summary>SQLite has no TRUNCATE; a DELETE without WHERE empties the table.</summary>
        public override string GetTruncateSql(string tableName)
        {
            // As with DROP TABLE, the name is used as given. Against an AUTOINCREMENT table this
            // leaves the rowid counter where it was.
            return string.Concat("DELETE FROM ", tableName);
        }

        public override string GetCreateSequenceSql(string tableName)
        {
            // All four sequence and trigger methods throw. Sequence-keyed tables are instead
            // created with AUTOINCREMENT in GetCreateTableSqlWithPrimaryKey.
            throw new NotSupportedException("SQLite does not support sequences");
        }

        public override string GetCreateTriggerSql(string tableName)
        {
            throw new NotSupportedException("SQLite does not support sequences");
        }

        public override string GetDropSequenceSql(string tableName)
        {
            throw new NotSupportedException("SQLite does not support sequences");
        }

        public override string GetDropTriggerSql(string tableName)
        {
            throw new NotSupportedException("SQLite does not support sequences");
        }

        #endregion

        #region Schema

        public override DateTime GetDatabaseServerDate()
        {
            // SQLite runs in this process, so "now" with "localtime" is the local clock of the
            // machine running the code. The result comes back as text for Util.cDate to convert.
            return Util.cDate(ExecuteScalar("SELECT datetime('now', 'localtime')"));
        }

        /// <summary>The files of the databases open on the connection (main and attached).</summary>
        public override List<string> GetDatabases()
        {
            // Temporary and in-memory databases list an empty file name, so the Where filter drops
            // them.
            return Load("PRAGMA database_list").Select(o => Util.cStr(o["file"])).Where(o => o.Length > 0).ToList();
        }

        public override bool TableExists(string tableName)
        {
            var parameters = new Dictionary<string, object> { { "TableName", tableName } };
            // COLLATE NOCASE makes the lookup ignore case, the same way SQLite matches table
            // names.
            return Load("SELECT 1 AS TableFound FROM sqlite_master WHERE type = 'table' AND name = @TableName COLLATE NOCASE", parameters).Count > 0;
        }

        private List<string> GetTableNames()
        {
            // Excludes SQLite's internal tables, such as sqlite_sequence, which AUTOINCREMENT
            // creates. Names come back sorted.
            return Load("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name").Select(o => Util.cStr(o["name"])).ToList();
        }

        public override List<Table> GetDatabaseTables()
        {
            var tables = new List<Table>();
            foreach (string tableName in GetTableNames())
            {
                var table = new Table { TableName = tableName };
                var parameters = new Dictionary<string, object> { { "TableName", tableName } };
                foreach (Dictionary<string, object> row in Load("SELECT * FROM pragma_table_info(@TableName) ORDER BY cid", parameters))
                {
                    var column = new Field { Table = table };
                    column.ColumnName = Util.cStr(row["name"]);
                    column.AllowDbNull = !Util.cBool(row["notnull"]);
                    column.ProviderDataType = Util.cStr(row["type"]);
                    column.DatabaseType = GetDbType(tableName, column.ColumnName, column.ProviderDataType);
                    column.FieldType = GetFieldType(tableName, column.ColumnName, column.ProviderDataType, column.AllowDbNull);
                    string defaultValue = Util.cStr(row["dflt_value"]);
                    // A column with no default leaves DefaultValue untouched instead of setting it
                    // to an empty string.
                    if (!string.IsNullOrEmpty(defaultValue))
                        column.DefaultValue = defaultValue;
                    if (column.FieldType == typeof(string))
                    {
                        // Reads the length out of the declared type: "VARCHAR(50)" gives start 7
                        // and substring "50)", which trims to 50. "TEXT" has no parenthesis, so it
                        // gets 0, which becomes int.MaxValue.
                        int start = column.ProviderDataType.IndexOf('(');
                        int length = start < 0 ? 0 : Util.cInt(column.ProviderDataType.Substring(start + 1).TrimEnd(')', ' '));
                        column.Length = length > 0 ? length : int.MaxValue;
                    }
                    table.Fields.Add(column);
                }
                tables.Add(table);
            }
            // Keys are marked only after every table is loaded, because foreign keys refer to
            // other tables in the list.
            MarkPrimaryKeys(tables);
            MarkForeignKeys(tables);
            foreach (Table table in tables)
            {
                Field key = table.PrimaryKey;
                // Only a key declared exactly "INTEGER" counts as Identity, which is the rowid
                // form this provider writes as INTEGER PRIMARY KEY AUTOINCREMENT. A key declared
                // "BIGINT" is also Int64 but stays as it is.
                if (key != null && key.DatabaseType == DbType.Int64 && key.ProviderDataType.ToUpper() == "INTEGER")
                    key.KeyType = PrimaryKeyType.Identity;
            }
            return tables;
        }

        protected override List<string> GetPrimaryKeyColumnsForTable(string tableName)
        {
            var parameters = new Dictionary<string, object> { { "TableName", tableName } };
            // The pk value is the column's 1-based position in the key and is 0 for non-key
            // columns, so this keeps composite keys in key order.
            return Load("SELECT name FROM pragma_table_info(@TableName) WHERE pk > 0 ORDER BY pk", parameters)
                .Select(o => Util.cStr(o["name"])).ToList();
        }

        public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints()
        {
            var constraints = new List<ForeignKeyConstraint>();
            foreach (string tableName in GetTableNames())
            {
                var parameters = new Dictionary<string, object> { { "TableName", tableName } };
                foreach (Dictionary<string, object> row in Load("SELECT * FROM pragma_foreign_key_list(@TableName) ORDER BY id, seq", parameters))
                {
                    string parentTable = Util.cStr(row["table"]);
                    string parentColumn = Util.cStr(row["to"]);
                    // An empty "to" means the reference gave no column. If the parent has no key,
                    // parentColumn becomes null.
                    if (parentColumn.Length == 0)
                    {
                        // A reference without a column names the parent's key.
                        parentColumn = GetPrimaryKeyColumnsForTable(parentTable).FirstOrDefault();
                    }
                    constraints.Add(new ForeignKeyConstraint
                    {
                        ConstraintName = string.Format("FK_{0}_{1}", tableName, Util.cStr(row["id"])),
                        TableName = tableName,
                        ColumnName = Util.cStr(row["from"]),
                        ParentTableName = parentTable,
                        ParentColumnName = parentColumn,
                        UpdateAction = GetAction(Util.cStr(row["on_update"])),
                        DeleteAction = GetAction(Util.cStr(row["on_delete"]))
                    });
                }
            }
            return constraints;
        }

        public override bool DatabaseExists(string databaseName)
        {
            // Checks the path on disk as given; a relative path resolves against the process's
            // current directory.
            return File.Exists(databaseName);
        }

        /// <summary>Opening a connection to a file that does not exist creates it.</summary>
        public override void CreateDatabase(string databaseName)
        {
            // Uses a separate connection so the provider's own connection string is left
            // unchanged.
            using (IDbConnection connection = CreateConnection())
            {
                connection.ConnectionString = BuildDatabaseSpecificConnectionString(databaseName);
                // Opening the connection is what creates the file. Nothing is written, so the new
                // database stays empty.
                connection.Open();
                connection.Close();
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            // The current connection is closed before its string is replaced, so the next
            // connection opens the new file.
            CloseConnection();
            ConnectionString = BuildDatabaseSpecificConnectionString(databaseName);
        }

        #endregion

        #region IIdentity

        public string GetIdentitySql(string tableName)
        {
            // last_insert_rowid() is per connection; tableName is not needed.
            return "SELECT last_insert_rowid();";
        }

        public object GetIdentity(string tableName)
        {
            // This must run on the same connection that did the INSERT; otherwise it returns
            // another connection's last rowid.
            return ExecuteScalar(GetIdentitySql(tableName));
        }

        #endregion

        #region ILimitProvider

        public string GetLimitClause(long maxRecords)
        {
            // maxRecords is formatted as is, for example 10 gives "LIMIT 10", and the clause goes
            // at the end of the statement.
            return string.Format("LIMIT {0}", maxRecords);
        }

        #endregion

        #region IIndexProvider

        public List<Index> GetIndexesForTable(string tableName)
        {
            var indexes = new List<Index>();
            var parameters = new Dictionary<string, object> { { "TableName", tableName } };
            // Excluding origin 'pk' drops the automatic index behind the primary key. Indexes from
            // UNIQUE constraints ('u') and CREATE INDEX ('c') are kept.
            foreach (Dictionary<string, object> row in Load("SELECT * FROM pragma_index_list(@TableName) WHERE origin <> 'pk' ORDER BY seq", parameters))
            {
                var index = new Index { IndexName = Util.cStr(row["name"]), IsUnique = Util.cBool(row["unique"]) };
                var indexParameters = new Dictionary<string, object> { { "IndexName", index.IndexName } };
                // Filtering on key = 1 keeps the indexed columns and drops the trailing rowid
                // entry that index_xinfo also lists. Entries come back in index order.
                foreach (Dictionary<string, object> column in Load("SELECT * FROM pragma_index_xinfo(@IndexName) WHERE key = 1 ORDER BY seqno", indexParameters))
                {
                    index.IndexColumns.Add(new IndexColumn { ColumnName = Util.cStr(column["name"]), IsAscending = !Util.cBool(column["desc"]) });
                }
                indexes.Add(index);
            }
            return indexes;
        }

        public bool IndexExists(string tableName, string indexName)
        {
            var parameters = new Dictionary<string, object> { { "TableName", tableName }, { "IndexName", indexName } };
            // Both the table name and the index name are compared without regard to case.
            return Load("SELECT 1 AS IndexFound FROM sqlite_master WHERE type = 'index' AND tbl_name = @TableName COLLATE NOCASE AND name = @IndexName COLLATE NOCASE", parameters).Count > 0;
        }

        public string GetCreateIndexSql(string tableName, Index index)
        {
            return IndexHelper.GetDefaultIndexSql(this, tableName, index);
        }

        #endregion
    }
}
