/*
 * Provides the Firebird dialect for the data access layer. It maps between .NET types, DbType
 * values and Firebird column types, and builds DDL for tables, sequences, triggers and indexes. It
 * reads schema details from the RDB$ system tables and from ADO.NET GetSchema, and builds
 * FIRST/SKIP paging SQL. The base class supplies Connection, ConnectionString, Load, ExecuteScalar
 * and IsBatchMode. When IsBatchMode is set, each DDL builder wraps its text in EXECUTE STATEMENT
 * '...' so it can run inside the EXECUTE BLOCK produced by GetStartBatchSql and GetEndBatchSql.
 * Auto-numbered keys rely on a sequence named {table}_SEQ, which the create-table SQL, the trigger
 * and GetIdentitySql all share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using KellermanSoftware.Common;
using TortaliaSoftware.NetDataAccessLayer.Attributes;

namespace TortaliaSoftware.NetDataAccessLayer.Providers
{
    public class FirebirdProvider : BaseStoredProcedureProvider, IIdentity, ISequence, ITopProvider, IPagingProvider, IIndexProvider
    {
        public FirebirdProvider()
            : base("FirebirdSql.Data.FirebirdClient", "FirebirdSql.Data.FirebirdClient", "FirebirdSql.Data.FirebirdClient.FbConnection", "FirebirdSql.Data.FirebirdClient.FbCommand")
        {
            ParameterPrefix = "@";
        }

        /// <summary>
        /// Not supported (yet) in Firebird
        /// </summary>
        /// <returns></returns>
        public override string DirtyReadClause
        {
            // An empty clause means nothing is added to SELECT statements for dirty reads.
            get { return string.Empty; }
        }

        public override string FriendlyProviderName
        {
            get { return "Firebird"; }
        }

        public override bool IsFileBasedDatabase
        {
            // Firebird databases are single files, which is why DatabaseExists below checks the
            // file system instead of querying a server.
            get { return true; }
        }

        /// <summary>
        /// Sealed so the assignment in the constructor cannot be redirected by a subclass override.
        /// </summary>
        public sealed override string ParameterPrefix { get; set; }

        /// <summary>
        /// Firebird does not allow quoting around table names or field names. You can name tables funny things like 'Primary' if you don't use quotes.
        /// Quotes are "case sensitive" in Firebird, so throw in one quote and the table or field is case sensitive.
        /// ie.
        /// -select * from TOM will work
        /// -select * from tom will not work unless TOM was quoted "tom"
        /// </summary>
        /// <param name="tableNameOrFieldName"></param>
        /// <returns></returns>
        public override string Wrap(string tableNameOrFieldName)
        {
            return tableNameOrFieldName;
        }

        public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            // A null dbType skips the switch and reaches the throw, with an empty type name in the
            // message.
            if (dbType != null)
                switch (dbType)
                {
                    case DbType.Int64:
                        return "BIGINT";
                    case DbType.Binary:
                        return "BLOB";
                    case DbType.AnsiStringFixedLength:
                        return "CHAR";
                    case DbType.Date:
                        return "DATE";
                    case DbType.Currency:
                    // Currency and Decimal share DECIMAL. Precision and scale are added separately
                    // by GetColumnDefinitionSql, which appends (18, 2).
                    case DbType.Decimal:
                        return "DECIMAL";
                    case DbType.Single:
                        return "FLOAT";
                    case DbType.Int32:
                        return "INTEGER";
                    case DbType.Boolean:
                    // Booleans are stored as SMALLINT. On read, GetFieldType maps smallint back to
                    // short, not bool.
                    case DbType.Int16:
                        return "SMALLINT";
                    case DbType.AnsiString:
                    case DbType.String:
                        // isLongText chooses an unbounded text BLOB over VARCHAR. The VARCHAR
                        // length is appended later by the caller.
                        if (isLongText)
                            return "BLOB SUB_TYPE TEXT";
                        else
                            return "VARCHAR";
                    case DbType.Double:
                        return "DOUBLE PRECISION";
                    // A single byte is stored as CHAR, the same type used for fixed-length ANSI
                    // strings.
                    case DbType.Byte:
                        return "CHAR";
                    case DbType.DateTime:
                        return "TIMESTAMP";
                }

            // Any DbType not listed above, such as Guid or Xml, ends here.
            throw new NotSupportedException(string.Format("DbType {0} is not supported by this provider.", dbType));
        }

        /// <summary>
        ///     Get all foreign key constraints in this database
        /// </summary>
        /// <returns></returns>
        public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints()
        {
            // Walks from each index segment to its foreign key constraint and then to the
            // referenced unique constraint. The second index and segment join finds the parent
            // table and column. Results come back one row per column position, ordered by that
            // position.
            string sql = @"SELECT rc.RDB$CONSTRAINT_NAME AS CONSTRAINT_NAME,
i.RDB$RELATION_NAME AS TABLE_NAME,
s.RDB$FIELD_NAME AS FIELD_NAME,
i.RDB$DESCRIPTION AS DESCRIPTION,
rc.RDB$DEFERRABLE AS IS_DEFERRABLE,
rc.RDB$INITIALLY_DEFERRED AS IS_DEFERRED,
refc.RDB$UPDATE_RULE AS ON_UPDATE,
refc.RDB$DELETE_RULE AS ON_DELETE,
refc.RDB$MATCH_OPTION AS MATCH_TYPE,
i2.RDB$RELATION_NAME AS REFERENCES_TABLE,
s2.RDB$FIELD_NAME AS REFERENCES_FIELD,
(s.RDB$FIELD_POSITION + 1) AS FIELD_POSITION
FROM RDB$INDEX_SEGMENTS s
LEFT JOIN RDB$INDICES i ON i.RDB$INDEX_NAME = s.RDB$INDEX_NAME
LEFT JOIN RDB$RELATION_CONSTRAINTS rc ON rc.RDB$INDEX_NAME = s.RDB$INDEX_NAME
LEFT JOIN RDB$REF_CONSTRAINTS refc ON rc.RDB$CONSTRAINT_NAME = refc.RDB$CONSTRAINT_NAME
LEFT JOIN RDB$RELATION_CONSTRAINTS rc2 ON rc2.RDB$CONSTRAINT_NAME = refc.RDB$CONST_NAME_UQ
LEFT JOIN RDB$INDICES i2 ON i2.RDB$INDEX_NAME = rc2.RDB$INDEX_NAME
LEFT JOIN RDB$INDEX_SEGMENTS s2 ON i2.RDB$INDEX_NAME = s2.RDB$INDEX_NAME
WHERE rc.RDB$CONSTRAINT_TYPE = 'FOREIGN KEY'
ORDER BY s.RDB$FIELD_POSITION";

            // Load returns the rows as a list whose entries are indexed by column alias.
            var results = Load(sql);

            var constraints = new List<ForeignKeyConstraint>();
            foreach (var row in results)
            {
                ForeignKeyConstraint f = new ForeignKeyConstraint();
                // Firebird system table names are fixed-width CHAR values padded with spaces.
                // Every name is therefore trimmed before it is stored.
                f.ConstraintName = row["CONSTRAINT_NAME"].ToString().Trim();
                f.TableName = row["TABLE_NAME"].ToString().Trim();
                f.ColumnName = row["FIELD_NAME"].ToString().Trim();
                f.ParentTableName = row["REFERENCES_TABLE"].ToString().Trim();
                f.ParentColumnName = row["REFERENCES_FIELD"].ToString().Trim();

                // The RDB$ rule text is turned into a ForeignKeyAction by GetAction, for example
                // "SET NULL" becomes SetNull.
                f.UpdateAction = GetAction(row["ON_UPDATE"].ToString());
                f.DeleteAction = GetAction(row["ON_DELETE"].ToString());

                constraints.Add(f);
            }

            return constraints;
        }

        /// <summary>
        /// Upper-cases the text, trims it and removes spaces before matching. For example, "set
        /// null " becomes "SETNULL", which matches the third test. Any text that matches none of
        /// the tests, including an empty string, gives NoAction.
        /// </summary>
        private ForeignKeyAction GetAction(string actionText)
        {
            actionText = actionText.ToUpper().Trim().Replace(" ", string.Empty);

            // CASCADE is tested first, so text containing it wins over the other rules.
            if (actionText.Contains("CASCADE"))
                return ForeignKeyAction.Cascade;
            if (actionText.Contains("SETDEFAULT"))
                return ForeignKeyAction.SetDefault;
            if (actionText.Contains("SETNULL"))
                return ForeignKeyAction.SetNull;

            return ForeignKeyAction.NoAction;
        }

        /// <summary>
        /// Builds the sequence named {table}_SEQ, for example "Person" gives CREATE SEQUENCE
        /// Person_SEQ;. The auto-number trigger and GetIdentitySql look the sequence up by this
        /// same name.
        /// </summary>
        public override string GetCreateSequenceSql(string tableName)
        {
            var sb = new System.Text.StringBuilder();

            // Batch mode places the statement inside EXECUTE STATEMENT quotes so it can run within
            // the EXECUTE BLOCK batch.
            if (IsBatchMode)
            {
                sb.Append("EXECUTE STATEMENT '");
            }

            sb.AppendFormat("CREATE SEQUENCE {0}_SEQ;", tableName);

            if (IsBatchMode)
            {
                sb.Append("';");
            }

            return sb.ToString();
        }

        public override string GetCreateTriggerSql(string tableName)
        {
            // Returns only the trigger header. GetCreateTableSqlWithPrimaryKey appends the ACTIVE
            // BEFORE INSERT clause and the body. CREATE OR ALTER lets the statement run again
            // without failing when the trigger already exists.
            return string.Format("CREATE OR ALTER TRIGGER trg{0} for {0} ", tableName);
        }

        public override string GetDropTableSql(string tableName)
        {
            return "DROP TABLE " + tableName;
        }

        public override string GetDropSequenceSql(string tableName)
        {
            return string.Format("DROP SEQUENCE {0}_SEQ", tableName);
        }

        public override string GetDropTriggerSql(string tableName)
        {
            // The trg prefix must match the name built in GetCreateTriggerSql.
            return string.Format("DROP TRIGGER trg{0}", tableName);
        }

        public override string GetTruncateSql(string tableName)
        {
            // Firebird has no TRUNCATE statement, so every row is deleted instead. A DELETE leaves
            // the table's sequence value unchanged.
            return string.Format("DELETE FROM {0}", tableName);
        }

        public string GetIdentitySql(string tableName)
        {
            // gen_id with an increment of 0 reads the current value of {table}_SEQ without
            // advancing it. rdb$database is the one-row system table used as a dummy FROM source.
            return string.Format("select gen_id({0}_SEQ, 0) from rdb$database", tableName);
        }

        /// <summary>
        /// The value returned is the last number the sequence handed out, which the insert trigger
        /// uses to fill the key. It is not tied to this session's insert.
        /// </summary>
        public object GetIdentity(string tableName)
        {
            return ExecuteScalar(GetIdentitySql(tableName));
        }

        public override List<string> GetDatabases()
        {
            // A Firebird connection targets one database file, so an empty list is returned and no
            // server listing is attempted.
            return new List<string>();
        }

        public override List<Table> GetDatabaseTables()
        {
            // GetSchema needs an open connection, so the connection is opened first.
            OpenConnection();
            List<Table> tables = new List<Table>();

            DataTable tablesSchema = ((DbConnection)Connection).GetSchema("Tables");

            foreach (DataRow row in tablesSchema.Rows)
            {
                // Only rows whose type is TABLE are kept. Views and system tables are left out,
                // and only those tables get columns attached below.
                if (row["TABLE_TYPE"].ToString().ToUpper() == "TABLE")
                {
                    Table t = new Table();
                    t.TableName = row["TABLE_NAME"].ToString();
                    tables.Add(t);
                }
            }

            // The column schema covers all tables at once. Each column row is matched against the
            // collected tables by name.
            DataTable columnSchema = ((DbConnection)Connection).GetSchema("Columns");

            foreach (DataRow row in columnSchema.Rows)
            {
                foreach (Table t in tables)
                {
                    if (t.TableName == row["TABLE_NAME"].ToString())
                    {
                        Field f = new Field();
                        f.ColumnName = Util.cStr(row["COLUMN_NAME"]);
                        // Util.cBool turns the nullability value into a bool. That flag then
                        // decides whether GetFieldType returns a nullable value type.
                        f.AllowDbNull = Util.cBool(row["IS_NULLABLE"]);
                        f.Caption = Util.cStr(row["DESCRIPTION"]);
                        // The raw column type text feeds both the DbType and the CLR type mapping.
                        // A type neither switch knows makes this loop throw.
                        f.DatabaseType = GetDbType(t.TableName, f.ColumnName, Util.cStr(row["COLUMN_DATA_TYPE"]));
                        f.FieldType = GetFieldType(t.TableName, f.ColumnName, Util.cStr(row["COLUMN_DATA_TYPE"]), f.AllowDbNull);
                        f.ProviderDataType = Util.cStr(row["COLUMN_DATA_TYPE"]);
                        String defaultValue = Util.cStr(row["COLUMN_DEFAULT"]);
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            f.DefaultValue = defaultValue;
                        }

                        if (f.FieldType == typeof(String))
                        {
                            f.Length = Util.cInt(row["COLUMN_SIZE"]);

                            // A text column with no positive size, such as a text blob, gets
                            // int.MaxValue so it is treated as unbounded.
                            if (f.Length <= 0)
                            {
                                f.Length = int.MaxValue;
                            }
                        }

                        t.Fields.Add(f);
                        // Table names are unique, so once the owning table is found the inner
                        // search stops.
                        break;
                    }
                }
            }

            // Keys are marked only after every table has its fields, so both steps can find the
            // columns they flag.
            MarkPrimaryKeys(tables);
            MarkForeignKeys(tables);

            return tables;
        }

        /// <summary>
        ///     TableName does not include schema. See TableExistsInSchema on DataAccess object for this feature
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override bool TableExists(string tableName)
        {
            // RDB$SYSTEM_FLAG = 0 excludes system tables and a null RDB$VIEW_BLR excludes views.
            // The stored name is trimmed of its CHAR padding and the argument is upper-cased. An
            // unquoted name such as "person" therefore matches PERSON.
            string sql = @"SELECT 1
FROM RDB$RELATIONS
WHERE RDB$SYSTEM_FLAG = 0
AND RDB$VIEW_BLR IS NULL
AND TRIM(RDB$RELATION_NAME) = upper(@TableName)";

            var parameters = new Dictionary<string, object>();
            parameters.Add("TableName", tableName);
            var results = Load(sql, parameters);
            return results.Count > 0;
        }

        /// <summary>
        ///     StoredProcedureName does not include schema. See StoredProcedureExistsInSchema on DataAccess object for this feature
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <returns></returns>
        public override bool StoredProcedureExists(string storedProcedureName)
        {
            // Looks the procedure name up, upper-cased, among rows of type 'P'. A non-empty result
            // means the procedure exists.
            string sql = "SELECT name FROM sysobjects WHERE name = upper(@StoredProcedureName) AND type = 'P'";

            var parameters = new Dictionary<string, object>();
            parameters.Add("StoredProcedureName", storedProcedureName);
            var results = Load(sql, parameters);
            return results.Count > 0;
        }

        public override DateTime GetDatabaseServerDate()
        {
            // rdb$database always has exactly one row, so the scalar is the server's current
            // timestamp. Util.cDate converts it to DateTime.
            string sql = "select current_timestamp from rdb$database;";
            return Util.cDate(ExecuteScalar(sql));
        }

        public override bool DatabaseExists(string databaseName)
        {
            // The database "name" is a file path, because the provider is file-based.
            return File.Exists(databaseName);
        }

        public override void CreateDatabase(string filePath)
        {
            // The connection string is lower-cased before the test, so "ServerType=1" in any
            // casing selects the embedded server. A null string is treated as empty, which selects
            // the client/server form.
            if ((ConnectionString ?? string.Empty).ToLower().Contains("servertype=1"))
            {
                CreateDatabase(filePath, true);
            }
            else
            {
                CreateDatabase(filePath, false);
            }
        }

        /// <summary>
        /// Finds FbConnection by reflection so this class does not need a compile-time reference to
        /// the Firebird client. If the type or its static CreateDatabase(string, bool) overload is
        /// missing, the method returns silently and nothing is created.
        /// </summary>
        public void CreateDatabase(string filePath, bool isEmbedded)
        {
            Type fbConnectionType = ReflectionHelper.GetTypeFromAssembly("FirebirdSql.Data.FirebirdClient.FbConnection", "FirebirdSql.Data.FirebirdClient", false);

            if (fbConnectionType == null)
            {
                return;
            }

            MethodInfo createDatabaseMethod = fbConnectionType.GetMethod("CreateDatabase", new[] { typeof(string), typeof(bool) });

            if (createDatabaseMethod == null)
            {
                return;
            }

            // A fresh connection string is built for the new file. ServerType 1 means embedded and
            // 0 means server, and SQL dialect 3 is used.
            string sConnection = string.Format("ServerType={0};User=SYSDBA;Password=masterkey;Dialect=3;Database={1};",
                isEmbedded ? "1" : "0", filePath);

            // The method is static, so null is passed as the target. true is passed as the bool
            // argument.
            createDatabaseMethod.Invoke(null, new object[] { sConnection, true });

        }

        public override void ChangeDatabase(string databaseName)
        {
            // ChangeDatabase needs an open connection, so OpenConnection is called first.
            OpenConnection();
            Connection.ChangeDatabase(databaseName);
        }

        /// <summary>
        /// Maps the provider's column type text, compared case-insensitively, to a DbType. For
        /// example, "TIMESTAMP" becomes DateTime and "time" becomes Date. Any unlisted text throws
        /// with the table and field named in the message.
        /// </summary>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            typeString = typeString.ToLower();
            switch (typeString)
            {
                case "char":
                    return DbType.AnsiStringFixedLength;
                case "varchar":
                    return DbType.AnsiString;
                case "date":
                case "time":
                    return DbType.Date;
                case "decimal":
                case "numeric":
                    return DbType.Decimal;
                case "float":
                    return DbType.Single;
                case "smallint":
                    return DbType.Int16;
                case "integer":
                    return DbType.Int32;
                case "bigint":
                case "int64":
                    return DbType.Int64;
                case "timestamp":
                    return DbType.DateTime;
                case "blob":
                    return DbType.Binary;
                case "double precision":
                    return DbType.Double;
                default:
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString,
                        fieldName, tableName));
            }
        }

        /// <summary>
        /// Maps the same type text to a CLR type. Value types become their Nullable form when the
        /// column allows nulls, so "integer" with nullable true gives int?. Strings and byte arrays
        /// are returned as they are.
        /// </summary>
        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            typeString = typeString.ToLower();
            switch (typeString)
            {
                case "smallint":
                    return (nullable ? typeof(short?) : typeof(short));
                case "integer":
                    return (nullable ? typeof(int?) : typeof(int));
                case "bigint":
                case "int64":
                    return (nullable ? typeof(long?) : typeof(long));
                case "blob":
                    return (typeof(byte[]));
                case "blob sub_type text":
                case "char":
                case "varchar":
                    return (typeof(string));
                case "date":
                case "time":
                case "timestamp":
                    return (nullable ? typeof(DateTime?) : typeof(DateTime));
                case "decimal":
                case "numeric":
                    return (nullable ? typeof(decimal?) : typeof(decimal));
                case "double precision":
                    return (nullable ? typeof(double?) : typeof(double));
                case "float":
                    return (nullable ? typeof(float?) : typeof(float));
                default:
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString,
                        fieldName, tableName));
            }
        }

        public override DbType GetDbTypeForClrType(Type type)
        {
            // The test uses the simple type name. A Nullable<DateTime> has the name "Nullable`1",
            // so it goes to the base mapping.
            if (type.Name == "DateTime")
                return DbType.DateTime;

            return base.GetDbTypeForClrType(type);
        }

        /// <summary>
        /// Get syntax for alter table Add column
        /// </summary>
        /// <param name="table">Table we are adding</param>
        /// <param name="column">Column to add</param>
        /// <returns></returns>
        public override string GetAddColumnSql(Table table, Field column)
        {
            // false leaves out the NOT NULL clause from the column definition. Batch mode nests
            // the ALTER inside EXECUTE STATEMENT quotes.
            if (IsBatchMode)
            {
                string sql = string.Format("EXECUTE STATEMENT 'ALTER TABLE {0} ADD {1};';", table.TableName, GetColumnDefinitionSql(column, false));
                return sql;
            }
            else
            {
                string sql = string.Format("ALTER TABLE {0} ADD {1};", table.TableName, GetColumnDefinitionSql(column, false));
                return sql;
            }

        }

        /// <summary>
        /// Create table sql for table with single primary key 
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            // The statements come out in order: CREATE TABLE, then for auto-numbered keys CREATE
            // SEQUENCE, ALTER SEQUENCE RESTART and the insert trigger. The order matters because
            // the trigger body refers to {table}_SEQ, which must already exist.
            Field pk = table.PrimaryKey;
            List<string> statements = new List<string>();
            var sb = new System.Text.StringBuilder();

            var databaseType = GetDatabaseTypeForDbType(pk.DatabaseType, pk.IsLongText);

            string size = null;

            // Only string keys get a size. A missing Length defaults to 255, so a String key with
            // no length becomes VARCHAR(255) CHARACTER SET UNICODE_FSS.
            if (pk.DatabaseType == DbType.String)
                size = string.Format("({0}) CHARACTER SET UNICODE_FSS", pk.Length ?? 255);
            else if (pk.DatabaseType == DbType.AnsiString)
                size = string.Format("({0})", pk.Length ?? 255);

            if (IsBatchMode)
            {
                sb.Append("EXECUTE STATEMENT '");
            }

            // For a table Person with an Int32 key Id, this produces "CREATE TABLE Person (Id
            // INTEGER NOT NULL," and then "PRIMARY KEY (Id)".
            sb.AppendFormat("CREATE TABLE {0} ({1} {2}{3} NOT NULL,\r\n", table.TableName, pk.ColumnName, databaseType, size);
            sb.AppendFormat("PRIMARY KEY ({0})", pk.ColumnName);

            // The comma goes in only when other fields will follow the primary key clause.
            if (table.Fields.Count > 1)
                sb.AppendLine(",");

            AddOtherFieldsThanPrimaryKey(sb, table);
            AddForeignKeyConstraints(sb, table);

            sb.AppendLine(");");

            if (IsBatchMode)
            {
                sb.Append("';");
            }

            statements.Add(sb.ToString());

            // Both Identity and Sequence keys get the same sequence plus trigger, because Firebird
            // fills them through a generator.
            if (pk.KeyType == PrimaryKeyType.Identity || pk.KeyType == PrimaryKeyType.Sequence)
            {
                statements.Add(GetCreateSequenceSql(table.TableName));

                sb = new System.Text.StringBuilder();

                if (IsBatchMode)
                {
                    sb.Append("EXECUTE STATEMENT '");
                }

                // Restarting at 1 makes the first GEN_ID call with an increment of 1 return 2.
                sb.AppendFormat("ALTER SEQUENCE {0}_SEQ RESTART WITH 1;", table.TableName);

                if (IsBatchMode)
                {
                    sb.Append("';");
                }

                statements.Add(sb.ToString());

                sb = new System.Text.StringBuilder();

                if (IsBatchMode)
                {
                    sb.Append("EXECUTE STATEMENT '");
                }

                sb.AppendFormat("{0} ACTIVE BEFORE INSERT POSITION 0 ", GetCreateTriggerSql(table.TableName));
                // The trigger fills the key from the sequence only when the inserted value is NULL
                // or 0. An explicit non-zero key is kept as given.
                sb.AppendFormat("AS BEGIN IF ((NEW.{0} IS NULL) ", pk.ColumnName);
                sb.AppendFormat("OR (NEW.{0} = 0)) THEN BEGIN ", pk.ColumnName);
                sb.AppendFormat("NEW.{0} = GEN_ID({1}_SEQ, 1); END END;", pk.ColumnName, table.TableName);

                if (IsBatchMode)
                {
                    sb.Append("';");
                }

                statements.Add(sb.ToString());
            }

            return statements;
        }

        protected override List<string> GetPrimaryKeyColumnsForTable(string tableName)
        {
            // Returns one row for each segment of the table's primary key index, so a composite
            // key gives several names. The table name is compared exactly as passed.
            string sql = @"select
    sg.rdb$field_name as column_name
from
    rdb$indices ix
    left join rdb$index_segments sg on ix.rdb$index_name = sg.rdb$index_name
    left join rdb$relation_constraints rc on rc.rdb$index_name = ix.rdb$index_name
where
    rc.rdb$constraint_type = 'PRIMARY KEY'
	and rc.rdb$relation_name = @TableName";

            var parameters = new Dictionary<string, object>();
            parameters.Add("TableName", tableName);
            var dt = Load(sql, parameters);

            List<string> list = new List<string>();

            foreach (var row in dt)
            {
                list.Add(row["column_name"].ToString());
            }

            return list;
        }

        /// <summary>
        /// Create table sql for table with composite primary key
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override List<string> GetCreateTableSqlWithCompositeKey(Table table)
        {
            List<string> statements = new List<string>();
            var sb = new System.Text.StringBuilder();
            List<string> columns = new List<string>();

            // Unlike the single-key form, this uses the schema-qualified name from
            // GetFullTableName. In batch mode it is wrapped in EXECUTE STATEMENT like the other DDL.
            if (IsBatchMode)
            {
                sb.Append("EXECUTE STATEMENT '");
            }

            sb.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));

            // The columns list skips repeated column names, so a field listed twice is written
            // once, at its first position.
            for (int i = 0; i < table.Fields.Count; i++)
            {
                if (!columns.Contains(table.Fields[i].ColumnName))
                {
                    if (columns.Count > 0)
                        sb.AppendLine(",");

                    columns.Add(table.Fields[i].ColumnName);
                    sb.Append(GetColumnDefinitionSql(table.Fields[i], true));
                }
            }

            // The key constraint is named PK_{TableName}, using the plain table name, and lists
            // the composite key columns in order, for example PRIMARY KEY (OrderId,LineNo).
            if (table.HasCompositeKeys)
            {
                sb.AppendLine(",");
                sb.AppendFormat("CONSTRAINT PK_{0} PRIMARY KEY (", table.TableName);


                for (int i = 0; i < table.CompositeKeys.Count; i++)
                {
                    sb.Append(table.CompositeKeys[i].ColumnName);

                    if (i < table.CompositeKeys.Count - 1)
                        sb.Append(",");
                }

                sb.Append(")");
            }


            // AddConstraints appends any further table constraints before the closing parenthesis.
            AddConstraints(sb, table);
            sb.AppendLine(");");

            if (IsBatchMode)
            {
                sb.Append("';");
            }

            statements.Add(sb.ToString());

            return statements;
        }

        ///<summary>
        /// Get sql to create a default field.
        /// ie. 'FirstName varchar(30) NOT NULL,'
        /// </summary>
        /// <param name="column">Column to create</param>
        /// <param name="outputNullClause">True to output the NULL clause if allowed</param>
        /// <returns></returns>
        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            // For example, a String field Name with Length 50 that disallows nulls, with
            // outputNullClause true, gives "Name VARCHAR(50) CHARACTER SET UNICODE_FSS NOT NULL".
            var sb = new System.Text.StringBuilder();

            sb.AppendFormat("{0} {1}", column.ColumnName, GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText));

            // Decimal columns always get (18, 2), and any Length set on the field is ignored for
            // them.
            if (column.DatabaseType == DbType.Decimal)
                sb.Append("(18, 2)");
            else if (column.Length != null)
                sb.AppendFormat("({0})", column.Length);

            // String fields, as opposed to AnsiString, are stored in the UNICODE_FSS character
            // set.
            if (column.DatabaseType == DbType.String)
                sb.Append(" CHARACTER SET UNICODE_FSS");

            if (outputNullClause)
            {
                // Key columns get NOT NULL even when AllowDbNull is true.
                if (!column.AllowDbNull || column.IsPrimaryKey || column.IsCompositeKey)
                    sb.Append(" NOT NULL");
            }

            return sb.ToString();
        }


        /// <summary>
        /// Get the clause that limits a select to the given number of records
        /// </summary>
        /// <param name="maxRecords"></param>
        /// <returns></returns>
        public string GetTopClause(long maxRecords)
        {
            // Firebird limits rows with FIRST n right after SELECT, so the caller places this
            // clause there.
            return string.Format("FIRST {0}", maxRecords);
        }

        /// <summary>
        /// Pass in the pagingparameter object. 
        /// Page numbers start at one (1) for the first page.
        /// Table name, page number and page size are required.
        /// </summary>
        /// <returns></returns>
        public string GetPagingSql(PagingParameters pagingParameters)
        {
            if (string.IsNullOrEmpty(pagingParameters.TableName))
            {
                throw new ArgumentException("TableName is required", "pagingParameters");
            }

            if (pagingParameters.PageNumber <= 0)
            {
                throw new ArgumentException("PageNumber must be > 0", "pagingParameters");
            }

            if (pagingParameters.PageSize <= 0)
            {
                throw new ArgumentException("PageSize must be > 0", "pagingParameters");
            }

            var sb = new System.Text.StringBuilder();
            // FIRST and SKIP come right after SELECT. For page 3 of size 20, skip is (3 - 1) * 20
            // = 40, giving SELECT FIRST(20) SKIP(40).
            sb.AppendFormat("SELECT FIRST({0}) ", pagingParameters.PageSize.ToString());

            // The first page needs no SKIP clause.
            if (pagingParameters.PageNumber > 1)
            {
                int skip = (pagingParameters.PageNumber - 1) * pagingParameters.PageSize;
                sb.AppendFormat("SKIP({0}) ", skip.ToString());
            }

            // The column list is built by the shared ANSI paging logic from the same parameters.
            sb.AppendLine(new AnsiPagingLogic().GetPagingColumns(pagingParameters));

            sb.AppendFormat("FROM {0}", pagingParameters.TableName);
            sb.AppendLine();
            // The where and order-by texts are appended exactly as given, so they must carry their
            // own WHERE and ORDER BY keywords.
            if (!string.IsNullOrEmpty(pagingParameters.WhereClause))
            {
                sb.AppendLine(pagingParameters.WhereClause);
            }

            if (!string.IsNullOrEmpty(pagingParameters.OrderByClause))
            {
                sb.AppendLine(pagingParameters.OrderByClause);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Create the Firebird data adapter through reflection, else fall back to the base implementation
        /// </summary>
        protected override DbDataAdapter CreateDataAdapter(IDbCommand selectCommand)
        {
            // Found by name, like the connection and command types, so no compile-time reference
            // to the Firebird client is needed.
            Type dataAdapterType = ReflectionHelper.GetTypeFromAssembly("FirebirdSql.Data.FirebirdClient.FbDataAdapter",
                "FirebirdSql.Data.FirebirdClient", false);

            if (dataAdapterType == null)
                return base.CreateDataAdapter(selectCommand);

            // The command is passed to the FbDataAdapter constructor as its select command.
            return (DbDataAdapter)Activator.CreateInstance(dataAdapterType, selectCommand);
        }


        /// <summary>
        /// Start the batch script with these lines
        /// </summary>
        /// <returns></returns>
        protected override string GetStartBatchSql()
        {
            // The DDL builders in this class wrap each statement in EXECUTE STATEMENT when
            // IsBatchMode is set, so the statements can run inside this block.
            return "EXECUTE BLOCK AS BEGIN";
        }

        /// <summary>
        /// End the batch script with these lines
        /// </summary>
        /// <returns></returns>
        protected override string GetEndBatchSql()
        {
            return "END";
        }

        /// <summary>
        /// Reads the initial catalog from the connection string
        /// </summary>
        /// <returns></returns>
        public override string GetDatabaseNameFromConnectionString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
                return null;

            // Attempt to read the friendly name
            int index = ConnectionString.ToUpper().IndexOf("Initial Catalog=".ToUpper(), StringComparison.Ordinal);
            if (index != -1)
            {
                // The value runs from just after the key to the next semicolon. For example,
                // "Database=data.fdb;User=x" gives "data.fdb".
                string[] arr = (ConnectionString.Substring(index + "Initial Catalog=".Length).Split(';'));
                if (arr.Length > 0)
                    return arr[0];
            }

            // Attempt to read the old name
            index = ConnectionString.ToUpper().IndexOf("Database=".ToUpper(), StringComparison.Ordinal);
            if (index != -1)
            {
                string[] arr = (ConnectionString.Substring(index + "Database=".Length).Split(';'));
                if (arr.Length > 0)
                    return arr[0];
            }

            return null;
        }

        /// <summary>
        /// Builds a new connection based on the current using a new database name
        /// </summary>
        public override string BuildDatabaseSpecificConnectionString(string databaseName)
        {
            if (string.IsNullOrEmpty(ConnectionString))
                return null;

            // *** Case is ignored
            string currentDatabase = GetDatabaseNameFromConnectionString();

            string conn = ConnectionString.Trim();

            // A trailing semicolon is ensured so the replace patterns below, which end in ";",
            // match the last pair too.
            if (!conn.EndsWith(";"))
                conn += ";";

            if (!string.IsNullOrEmpty(currentDatabase))
            {
                // Attempt to read the old name
                int index = conn.ToUpper().IndexOf("Database=".ToUpper());
                if (index != -1)
                {
                    // The key is taken from the string itself to keep its casing. For example,
                    // "database=a.fdb;" with databaseName b.fdb becomes "database=b.fdb;".
                    string databaseKey = conn.Substring(index, "Database=".Length);
                    return conn.Replace(databaseKey + currentDatabase + ";", databaseKey + databaseName + ";");
                }

                // Attempt to read the friendly name
                index = conn.ToUpper().IndexOf("Initial Catalog=".ToUpper());
                // Reached when a current name was found but no Database= key exists, so the name
                // came from Initial Catalog.
                string catalogKey = conn.Substring(index, "Initial Catalog=".Length);
                return conn.Replace(catalogKey + currentDatabase + ";", catalogKey + databaseName + ";");
            }

            // With no current database, a Database= pair is appended after the semicolon ensured
            // above.
            return conn + "Database=" + databaseName;
        }

        /// <summary>
        /// Finds the data source within a provider
        /// </summary>
        /// <returns></returns>
        public override string GetServerNameFromConnectionString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
                return null;

            // Only the key spelled "DataSource" with no space is recognised. Case is ignored.
            int index = ConnectionString.ToUpper().IndexOf("DataSource=".ToUpper(), StringComparison.Ordinal);
            if (index != -1)
            {
                string[] arr = (ConnectionString.Substring(index + "DataSource=".Length).Split(';'));
                if (arr.Length > 0)
                    return arr[0];
            }

            return null;
        }

        /// <summary>
        /// Get a list of indexes for a table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<Index> GetIndexesForTable(string tableName)
        {
            // Returns one row per index segment and leaves out primary-key indexes. Indexes with
            // no constraint and those backing unique or foreign key constraints are both kept.
            string sql = @"select ix.rdb$index_name as INDEX_NAME,
    ix.rdb$relation_name as TABLE_NAME,
    sg.rdb$field_name as COLUMN_NAME,
	ix.RDB$UNIQUE_FLAG as IS_UNIQUE,
	ix.RDB$INDEX_TYPE as IS_DESCENDING
from
    rdb$indices ix
    left join rdb$index_segments sg on ix.rdb$index_name = sg.rdb$index_name
    left join rdb$relation_constraints rc on rc.rdb$index_name = ix.rdb$index_name
where
     (rc.rdb$constraint_type is null OR rc.rdb$constraint_type <> 'PRIMARY KEY')
     AND ix.rdb$relation_name = upper(@TableName)";

            var parameters = new Dictionary<string, object>();
            parameters.Add("TableName", tableName);
            var results = Load(sql, parameters);

            var indexes = new List<Index>();
            foreach (var row in results)
            {
                string indexName = row["INDEX_NAME"].ToString().Trim();
                // Rows for the same index are grouped by their trimmed name, so a two-column index
                // becomes one Index holding two IndexColumns.
                var index = indexes.FirstOrDefault(o => o.IndexName == indexName);

                if (index == null)
                {
                    index = new Index();
                    index.IndexName = indexName;
                    // RDB$UNIQUE_FLAG holds 1 for unique indexes. Any other value, including null
                    // read as an empty string, means not unique.
                    index.IsUnique = row["IS_UNIQUE"].ToString().Trim() == "1";
                    indexes.Add(index);
                }

                var indexCol = new IndexColumn();
                indexCol.ColumnName = row["COLUMN_NAME"].ToString().Trim();
                // An RDB$INDEX_TYPE of 1 marks a descending index, so any other value is read as
                // ascending.
                indexCol.IsAscending = row["IS_DESCENDING"].ToString().Trim() != "1";

                index.IndexColumns.Add(indexCol);
            }

            foreach (var i in indexes)
            {
                // An index over exactly one column is flagged as a single-column index.
                if (i.IndexColumns.Count == 1)
                {
                    i.IsColumnIndex = true;
                }
            }

            return indexes;
        }

        /// <summary>
        /// Return true if the index exists, else false. IndexName is not case sensitive.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="indexName"></param>
        public bool IndexExists(string tableName, string indexName)
        {
            // The match is on the upper-cased index name alone. Firebird index names are unique
            // across the whole database, so no table filter is applied.
            string sql = @"SELECT * from RDB$INDICES WHERE RDB$INDEX_NAME = upper(@IndexName)";

            var parameters = new Dictionary<string, object>();
            parameters.Add("IndexName", indexName);
            var results = Load(sql, parameters);
            return results.Count > 0;
        }

        /// <summary>
        /// Handles creating the correct type of index to the table. Simple string concatenation for 99% of providers
        /// </summary>
        public string GetCreateIndexSql(string tableName, Index index)
        {
            var sb = new System.Text.StringBuilder();
            if (IsBatchMode)
            {
                sb.Append("EXECUTE STATEMENT '");
            }

            // The index statement text comes from the shared IndexHelper. Only the batch-mode
            // EXECUTE STATEMENT wrapping is specific to this provider.
            sb.Append(IndexHelper.GetDefaultIndexSql(this, tableName, index));

            if (IsBatchMode)
            {
                sb.Append("';");
            }

            return sb.ToString();
        }
    }
}
