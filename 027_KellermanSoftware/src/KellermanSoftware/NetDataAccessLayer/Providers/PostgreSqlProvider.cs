/*
 * Connects a shared stored-procedure provider base to PostgreSQL through the Npgsql ADO.NET
 * classes, which it names as strings for the base constructor. Its members do three jobs: they
 * build SQL text (create, drop and truncate statements, column definitions, LIMIT and LIMIT/OFFSET
 * queries), they run catalog queries through the inherited ExecuteScalar and Load against
 * pg_class, pg_index, pg_proc, pg_database and information_schema, and they map between DbType,
 * PostgreSQL type names and CLR types. The MixedCase property is the state several methods share:
 * when it is false they lower-case table, procedure, index and parameter names to match how
 * PostgreSQL folds unquoted identifiers. Every value placed inside a quoted SQL literal in a
 * catalog query first has its single quotes doubled, by EscapeLiteral or an equal Replace.
 * GetDatabases and GetDatabaseTables open the connection themselves before they read the Npgsql
 * schema collections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer.Attributes;

namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    /// <summary>
    /// This provider supports PostGreSQL 9.3+ over NpgsqlCommand
    /// </summary>
    public class PostgreSqlProvider : BaseStoredProcedureProvider, IIdentity, IPagingProvider,
                                      ILimitProvider, IIndexProvider
    {
        #region Constructors

        /// <summary>
        /// Constructor overriding the provider name, connection type and command type
        /// </summary>
        public PostgreSqlProvider()
            : base("Npgsql", "Npgsql", "Npgsql.NpgsqlConnection", "Npgsql.NpgsqlCommand")
        {
            // Set first because later methods depend on it. LoadOne joins this prefix to column
            // names, so a column named Id becomes the placeholder @Id. AddParameters passes it to
            // the parameter clean-up helper.
            ParameterPrefix = "@";
            // Stored procedures here are PostgreSQL functions: Npgsql 7 and later run
            // CommandType.StoredProcedure as CALL (procedures only) unless this switch asks for
            // SELECT * FROM function(...).
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
        }

        #endregion

        #region IProvider Members

        /// <summary>
        /// https://www.postgresql.org/docs/9.2/static/sql-set-transaction.html
        /// </summary>
        public override string DirtyReadClause
        {
            // Returns no clause, so a caller that appends it to a query adds nothing. PostgreSQL
            // has no dirty reads and treats READ UNCOMMITTED as READ COMMITTED.
            get { return string.Empty; }
        }

        /// <summary>
        /// PostGre SQL
        /// </summary>
        public override string FriendlyProviderName
        {
            get { return "PostgreSql"; }
        }

        /// <summary>
        /// This property always returns false
        /// </summary>
        public override bool IsFileBasedDatabase
        {
            get { return false; }
        }

        /// <summary>
        /// In PostGreSql tables are lower case only unless created with quotes
        /// If created with quotes refer to public."Demo"."Table1" for example
        /// This class will wrap tables/field names in quotes when set to true
        /// </summary>
        public bool MixedCase { get; set; }

        /// <summary>
        /// @
        /// </summary>
        public sealed override string ParameterPrefix { get; set; }

        /// <summary>
        /// This is a fast method for counting the number of rows in a table
        /// This works great if the database has been "Analyzed" recently
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override long CountRecordsInTable(string tableName)
        {
            // pg_class.relname holds names that were folded to lower case. Without this step, a
            // table created unquoted as Customer would be searched for as 'Customer' and not
            // found.
            if (!MixedCase)
            {
                tableName = tableName.ToLower();
            }

            // reltuples is the planner's row estimate, kept up to date by ANALYZE and VACUUM, and
            // cast here to bigint. It is not an exact count. relname is matched with no schema, so
            // tables of the same name in several schemas all match.
            string sql =
                @"SELECT reltuples::bigint AS estimate FROM pg_class where relname='" + EscapeLiteral(tableName)
                + "';";
            // If the scalar comes back as null, Convert.ToInt64 gives 0. A DBNull value would
            // throw instead.
            return Convert.ToInt64(ExecuteScalar(sql));
        }

        /// <summary>
        /// Just returns the input parameter
        /// </summary>
        /// <param name="tableNameOrFieldName"></param>
        /// <returns></returns>
        public override string Wrap(string tableNameOrFieldName)
        {
            // No quoting is added, so the name goes into SQL as written and PostgreSQL folds it to
            // lower case unless the caller has already put it in quotes. MixedCase is not
            // consulted here.
            return tableNameOrFieldName;
        }

        /// <summary>
        /// Parses the connection string for "Host="
        /// </summary>
        /// <returns></returns>
        public override string GetServerNameFromConnectionString()
        {
            // With no connection string there is nothing to parse, so the caller gets null rather
            // than an exception.
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            // Both the text and the key are upper-cased so that 'host=' or 'HOST=' also match. The
            // index is then used on the original string, so the host value keeps its own casing.
            int index = ConnectionString.ToUpper()
                                        .IndexOf("Host=".ToUpper(), StringComparison.Ordinal);
            if (index != -1)
            {
                // Example: "Host=db1;Port=5432;Database=app" gives "db1;Port=5432;Database=app"
                // after the key, and splitting on ';' yields "db1". If Host is the last entry and
                // has no trailing semicolon, the whole rest of the string is returned.
                string[] split = ConnectionString.Substring(index + "Host=".Length).Split(';');
                if (split.Length > 0)
                {
                    return split[0];
                }
            }

            return null;
        }

        /// <summary>
        /// https://www.postgresql.org/docs/9.3/static/sql-select.html#SQL-LIMIT
        /// Returns the LIMIT n syntax for PostGreSql
        /// </summary>
        /// <param name="maxRecords"></param>
        /// <returns></returns>
        public string GetLimitClause(long maxRecords)
        {
            // Example: 10 gives "LIMIT 10". BuildTopRecordsSql appends this after any ORDER BY,
            // which is where PostgreSQL requires it.
            return string.Format("LIMIT {0}", maxRecords);
        }

        /// <summary>
        /// https://www.postgresql.org/docs/9.3/static/sql-select.html#SQL-LIMIT
        /// Builds a select top n sql statement using LIMIT with PostGreSql
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <param name="whereClause">Required WHERE clause</param>
        /// <param name="orderByClause">Required ORDER clause</param>
        /// <param name="maxRecords">The number of records to select</param>
        /// <returns></returns>
        protected override string BuildTopRecordsSql(string tableName, string whereClause,
                                                     string orderByClause,
                                                     int maxRecords)
        {
            // Puts SELECT * FROM table, an optional WHERE, an optional ORDER BY and then LIMIT
            // each on its own line. LIMIT must be last for PostgreSQL to accept the statement.
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT ");
            sql.Append("*");
            sql.AppendFormat("\r\nFROM {0}", tableName);

            if (!string.IsNullOrEmpty(whereClause))
            {
                // A clause that already contains "WHERE" (case-insensitive) is used as given.
                // Otherwise the keyword is added, so "Age > 5" becomes "WHERE Age > 5".
                sql.AppendFormat("\r\n{0}",
                                 (whereClause.ToUpper().Contains("WHERE")
                                      ? whereClause
                                      : "WHERE " + whereClause));
            }

            if (!string.IsNullOrEmpty(orderByClause))
            {
                // The order clause is appended exactly as given, so callers must include the ORDER
                // BY keywords themselves.
                sql.AppendFormat("\r\n{0}", orderByClause);
            }

            // Example: maxRecords 5 ends the statement with "LIMIT 5".
            sql.AppendFormat("\r\n{0}", GetLimitClause(maxRecords));

            return sql.ToString();
        }

        /// <summary>
        /// Returns the first matching record in a table by a single column name
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="columnValue"></param>
        /// <returns></returns>
        public override Dictionary<string, object> LoadOne(string tableName, string columnName,
                                                           object columnValue)
        {
            // Spaces are removed only from the placeholder; the column text stays as given and is
            // not quoted. Example: "Last Name" gives "WHERE Last Name = @LastName".
            string sql = string.Format("WHERE {0} = {1}{2}", columnName, ParameterPrefix,
                                       columnName.Replace(" ", string.Empty));
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The dictionary key is exactly the placeholder text, so the parameter binds to the
            // name used in the WHERE clause.
            parameters.Add(ParameterPrefix + columnName.Replace(" ", string.Empty), columnValue);
            // Hands the built WHERE clause and its single parameter to the LoadOne overload that
            // takes a clause and a parameter dictionary.
            return LoadOne(tableName, sql, parameters);
        }

        /// <summary>
        /// http://www.postgresql.org/docs/9.4/static/datatype.html
        /// </summary>
        /// <param name="dbType"></param>
        /// <param name="isLongText"></param>
        /// <returns></returns>
        public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            // A null dbType skips the switch and reaches the exception, whose message then shows
            // an empty type name.
            if (dbType != null)
                switch (dbType.Value)
                {
                    case DbType.Int64:
                        return "int8";
                    case DbType.Int32:
                        return "int4";
                    case DbType.Int16:
                        return "int2";
                    case DbType.String:
                    case DbType.AnsiString:
                        // isLongText chooses unbounded text. Otherwise the result is varchar, to
                        // which GetColumnDefinitionSql adds the column's Length when one is set.
                        if (isLongText)
                            return "text";
                        return "varchar";
                    case DbType.StringFixedLength:
                    case DbType.AnsiStringFixedLength:
                        // Fixed-length strings map to char, which PostgreSQL pads with blanks.
                        return "char";
                    case DbType.Double:
                        return "float8";
                    case DbType.Single:
                        return "float4";
                    case DbType.Boolean:
                        return "bool";
                    case DbType.Currency:
                        // Currency maps to money. GetDbType reads money back as Decimal, which
                        // this method writes as numeric.
                        return "money";
                    case DbType.Decimal:
                        // numeric with no precision or scale keeps every digit it is given.
                        return "numeric";
                    case DbType.Date:
                        return "date";
                    case DbType.DateTime:
                        // timestamp here means timestamp without time zone.
                        return "timestamp";
                    case DbType.Binary:
                        return "bytea";
                    case DbType.Guid:
                        return "uuid";
                }

            // Any DbType not listed above, for example Byte, Time, DateTimeOffset or Xml, ends
            // here and throws.
            throw new NotSupportedException(string.Format("DbType {0} is not supported by this provider.", dbType));
        }

        /// <summary>
        /// https://www.postgresql.org/docs/9.4/static/ddl-constraints.html
        /// PostGreSQL requires bigserial or serial for primary key columns
        /// </summary>
        /// <param name="table"></param>
        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            var pk = table.PrimaryKey;
            string dataType;

            // Identity keys get a serial type, which in PostgreSQL creates a sequence and a
            // default for the column. A long property gives bigserial (8 bytes); any other type
            // gives serial (4 bytes). Example: an int Id gives "Id serial".
            if ((pk.KeyType == PrimaryKeyType.Identity))
            {
                if (pk.PropertyInfo.PropertyType == typeof(long))
                    dataType = "bigserial";
                else
                    dataType = "serial";
            }
            else
            {
                // Keys that are not identity keys use the same mapping as ordinary columns.
                dataType = GetDatabaseTypeForDbType(pk.DatabaseType, pk.IsLongText);
            }

            string length = null;
            // The length is added only for string keys, 255 when the key has no Length.
            if (pk.DatabaseType == DbType.AnsiString || pk.DatabaseType == DbType.String)
            {
                // Example: a String key with Length 40 gives "(40)", so the type becomes
                // varchar(40).
                length = string.Format("({0})", pk.Length ?? 255);
            }

            StringBuilder builder = new StringBuilder();

            // Quoting keeps the table name's case. Unquoted, PostgreSQL folds the name to lower
            // case. Column names are not quoted in either branch.
            if (MixedCase)
                builder.AppendFormat("CREATE TABLE \"{0}\" ", table.GetFullTableName(this));
            else
                builder.AppendFormat("CREATE TABLE {0} ", table.GetFullTableName(this));

            // Example: "(Id serial NOT NULL PRIMARY KEY". The parenthesis stays open for the other
            // columns and constraints and is closed after them.
            builder.AppendFormat("({0} {1}{2} NOT NULL PRIMARY KEY", pk.ColumnName, dataType, length);

            // Fields is taken to include the key, so a count above one means other columns follow
            // and need a separating comma.
            if (table.Fields.Count > 1)
            {
                builder.AppendLine(",");
            }

            // The other columns come first and the foreign key constraints after them, so that all
            // constraints follow the column list inside the same parentheses.
            AddOtherFieldsThanPrimaryKey(builder, table);
            AddForeignKeyConstraints(builder, table);
            builder.AppendLine(")");

            // The single statement is returned as a one-element list to match the method's list
            // return type.
            return new List<string>() { builder.ToString() };
        }

        /// <summary>
        /// Outputs a create table statement for a composite key
        /// </summary>
        /// <param name="table"></param>
        public override List<string> GetCreateTableSqlWithCompositeKey(Table table)
        {
            // Holds the names already written. A field whose ColumnName was already emitted is
            // skipped, so its first occurrence wins.
            var columnNameList = new List<string>();
            var builder = new StringBuilder();
            // MixedCase quoting is not applied here, unlike the single-key variant, so the table
            // name is folded to lower case by the server.
            builder.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));

            for (int x = 0; x < table.Fields.Count; x++)
            {
                //Skip duplicate fields
                if (columnNameList.Contains(table.Fields[x].ColumnName))
                    continue;

                // A comma goes before every column except the first, so the list never starts or
                // ends with a separator.
                if (columnNameList.Count > 0)
                {
                    builder.AppendLine(",");
                }
                columnNameList.Add(table.Fields[x].ColumnName);
                // outputNullClause is true, so key columns and non-nullable columns get NOT NULL.
                builder.Append(GetColumnDefinitionSql(table.Fields[x],true));
            }

            //Primary key constraint
            if (table.HasCompositeKeys)
            {
                // The constraint is named from TableName alone. Example: table Orders with keys
                // OrderId and LineNo gives "CONSTRAINT PK_Orders PRIMARY KEY (" followed by
                // "OrderId,LineNo)".
                builder.AppendLine(",");
                builder.AppendFormat("CONSTRAINT PK_{0} PRIMARY KEY (", table.TableName);
                builder.AppendLine();

                for (int x = 0; x < table.CompositeKeys.Count; x++)
                {
                    builder.Append(table.CompositeKeys[x].ColumnName);
                    if (x < (table.CompositeKeys.Count - 1))
                    {
                        builder.Append(",");
                    }
                }
                builder.AppendLine(")");
            }

            // Further constraints are appended after the primary key constraint and before the
            // closing parenthesis.
            AddConstraints(builder, table);
            // This variant ends with ");", while the single-key variant ends with ")" only.
            builder.AppendLine(");");

            return new List<string>() { builder.ToString() };
        }

        /// <summary>
        /// Returns the primary key column names for a table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected override List<string> GetPrimaryKeyColumnsForTable(string tableName)
        {
            //http://stackoverflow.com/questions/1214576/how-do-i-get-a-listing-of-all-primary-keys-in-my-postgresql-database
            const string sql =
                @"SELECT a.attname as column_name
FROM   pg_index i
JOIN   pg_attribute a ON a.attrelid = i.indrelid
                     AND a.attnum = ANY(i.indkey)
WHERE  i.indrelid = '{0}'::regclass
AND    i.indisprimary";

            // A ::regclass cast parses its text the way an identifier is parsed, so an unquoted
            // 'Orders' resolves to orders through the search_path. A table name that does not
            // resolve makes the server raise an error; it does not give an empty list.
            var rows = Load(string.Format(sql, EscapeLiteral(tableName)));
            var list = new List<string>();
            foreach(var row in rows)
            {
                // The query returns one row per key column. It has no ORDER BY, so the list's
                // order is whatever the join returns.
                list.Add(row["column_name"].ToString());
            }
            return list;
        }

        /// <summary>
        /// https://www.postgresql.org/docs/9.2/static/sql-createtable.html
        /// Outputs a common create table definition
        /// </summary>
        /// <param name="column"></param>
        /// <param name="outputNullClause"/>
        /// <returns></returns>
        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            var sql = new StringBuilder();
           
            // Starts with the column name and the mapped type. Example: a String column named Name
            // with no long-text flag gives "Name varchar".
            sql.AppendFormat("{0} {1}", column.ColumnName,
                             GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText));

            // Decimal maps to numeric with no precision, so it keeps every digit and the length is
            // left out. For other types a length is added whenever one is set.
            if (column.DatabaseType != DbType.Decimal && column.Length.HasValue)
            {
                // Example: with Length 50 the line becomes "Name varchar(50)". Any type other than
                // Decimal gets its Length in the same way when one is set.
                sql.AppendFormat("({0})", column.Length);
            }

            //Specifically check for Not Null = True before adding this statement
            //Do not add "Null"
            //https://www.postgresql.org/docs/9.1/static/sql-createtable.html#SQL-CREATETABLE-PARMS-NULL
            //allowDBNull is false for Primary keys, but we want the NOT NULL stuff anyway
            if (outputNullClause)
            {
                // When outputNullClause is false nothing is written here, and PostgreSQL then
                // makes the column nullable by default.
                if (!column.AllowDbNull || column.IsPrimaryKey || column.IsCompositeKey)
                {
                    sql.Append(" NOT NULL");
                }
            }

            return sql.ToString();
        }

        /// <summary>
        /// SQL statement to drop a table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetDropTableSql(string tableName)
        {
            // The name is used as given, with no quoting and no IF EXISTS, so dropping a table
            // that does not exist fails on the server.
            return "DROP TABLE " + tableName;
        }

        /// <summary>
        /// Truncate a table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetTruncateSql(string tableName)
        {
            // The name is used as given, so an unquoted mixed-case name is folded to lower case by
            // the server.
            return "TRUNCATE TABLE " + tableName;
        }

        /// <summary>
        /// Returns the SQL statement to retrieve the last inserted identity
        /// Warning - can have race conditions!  If you are doing a bunch of inserts the identity could
        /// come back wrong.  Need to do one insert and call this
        /// </summary>
        /// <returns>Sql to get last autoincrement value</returns>
        public string GetIdentitySql(string tableName)
        {
            // lastval() returns the value most recently produced by nextval in this session, from
            // any sequence. That is why tableName is not used. It must run on the same connection
            // as the insert, and it raises an error if no nextval has yet run in the session.
            return "SELECT lastval()";
        }

        /// <summary>
        /// Returns the last autoincemented column value
        /// </summary>
        public object GetIdentity(string tableName)
        {
            // Runs the lastval query as a scalar and returns the raw value without converting it.
            return ExecuteScalar(GetIdentitySql(tableName));
        }

        /// <summary>
        /// Returns a list of databases for a PostGreSQL server
        /// </summary>
        /// <returns></returns>
        public override List<string> GetDatabases()
        {
            // GetSchema needs an open DbConnection, so the connection is opened here rather than
            // assumed.
            this.OpenConnection();
            List<string> databaseNames = new List<string>();

            // Each row of the Npgsql Databases collection has the name in its database_name
            // column.
            DataTable t = ((DbConnection)Connection).GetSchema("Databases");

            foreach (DataRow r in t.Rows)
            {
                databaseNames.Add(r["database_name"].ToString());
            }

            return databaseNames;
        }

        /// <summary>
        /// Returns a list of database tables
        /// </summary>
        /// <returns></returns>
        public override List<Table> GetDatabaseTables()
        {
            this.OpenConnection();
            List<Table> schema = new List<Table>();

            //sql_* and pg_* tables are unneeded
            DataTable tables = ((DbConnection)Connection).GetSchema("Tables");

            foreach (DataRow dataRow in tables.Rows)
            {
                string name = dataRow["table_name"].ToString();
                // Names starting with pg_ or sql_ are skipped, so system catalog tables never
                // reach the result.
                if (name.StartsWith("pg_") || name.StartsWith("sql_"))
                    continue;

                Table t = new Table { TableName = dataRow["table_name"].ToString() };
                schema.Add(t);
            }

            // The Columns collection covers every table. Each row is matched to a table by name;
            // columns of skipped tables find no match and are dropped. The break means that when
            // two entries share a name, only the first receives columns.
            DataTable columns = ((DbConnection)Connection).GetSchema("Columns");
            foreach (DataRow dataRow in columns.Rows)
            {
                foreach (Table t in schema)
                {
                    if (t.TableName == dataRow["TABLE_NAME"].ToString())
                    {
                        Field f = new Field();
                        f.ColumnName = Util.cStr(dataRow["COLUMN_NAME"]);
                        f.AllowDbNull = Util.cBool(dataRow["IS_NULLABLE"]);
                        // DATA_TYPE is read three times. GetDbType and GetFieldType both throw on
                        // type names they do not know, so one such column stops the whole schema
                        // read.
                        f.DatabaseType = GetDbType(t.TableName, f.ColumnName,
                                                   Util.cStr(dataRow["DATA_TYPE"]));
                        f.FieldType = GetFieldType(t.TableName, f.ColumnName,
                                                   Util.cStr(dataRow["DATA_TYPE"]), f.AllowDbNull);
                        f.ProviderDataType = Util.cStr(dataRow["DATA_TYPE"]);

                        // An empty default leaves DefaultValue unset, so no default is recorded
                        // for the column.
                        string defaultValue = Util.cStr(dataRow["COLUMN_DEFAULT"]);
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            f.DefaultValue = defaultValue;
                        }

                        if (f.FieldType == typeof(string))
                        {
                            // Columns with no maximum length, such as text, convert to zero or
                            // less and are stored as Int32.MaxValue.
                            f.Length = Util.cInt(dataRow["CHARACTER_MAXIMUM_LENGTH"]);
                            if (f.Length <= 0)
                            {
                                f.Length = Int32.MaxValue;
                            }
                        }

                        t.Fields.Add(f);
                        break;
                    }
                }
            }

            // Keys are marked only after every table has all its fields, since marking needs the
            // complete column lists.
            MarkPrimaryKeys(schema);
            MarkForeignKeys(schema);

            return schema;
        }

        /// <summary>
        /// Returns true if a table exists in the current schema
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns>True if the table exists</returns>
        public override bool TableExists(string tableName)
        {
            // current_schema() is the first existing schema in the search_path. Only that schema
            // is searched, so a table in another schema counts as missing.
            string currentSchema = GetCurrentSchema();

            if (!MixedCase)
            {
                tableName = tableName.ToLower();
            }

            // relkind 'r' limits the match to ordinary tables, so views, sequences and partitioned
            // parent tables do not count.
            string sql = string.Format(
                @"SELECT EXISTS (
    SELECT 1 
    FROM   pg_catalog.pg_class c
    JOIN   pg_catalog.pg_namespace n ON n.oid = c.relnamespace
    WHERE  n.nspname = '{0}'
    AND    c.relname = '{1}'
    AND    c.relkind = 'r'
);", EscapeLiteral(currentSchema), EscapeLiteral(tableName));

            var result = ExecuteScalar(sql);

            // A null or DBNull result is treated as false rather than passed to Convert.ToBoolean.
            if ((result == null) || (result == DBNull.Value))
                return false;

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Returns the schema that unqualified new tables go into, which TableExists uses to limit
        /// its search.
        /// </summary>
        private string GetCurrentSchema()
        {
            return ExecuteScalar("SELECT current_schema()").ToString();
        }

        /// <summary>
        /// Doubles single quotes so a value can be used inside a SQL string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeLiteral(string value)
        {
            // Example: O'Brien becomes O''Brien, which stays a single literal inside '...'. A null
            // value stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary> 
        /// True if the procedure exists
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <returns></returns>
        public override bool StoredProcedureExists(string storedProcedureName)
        {
            if (!MixedCase)
            {
                storedProcedureName = storedProcedureName.ToLower();
            }

            // pg_proc lists functions and procedures in every schema. Only existence is checked,
            // so overloads with the same name do not matter.
            string sql =
                string.Format("select exists(select * from pg_proc where proname = '{0}')",
                              EscapeLiteral(storedProcedureName));
            var result = ExecuteScalar(sql);
            // True only when the scalar is a real value and that value converts to true.
            return (result != null) && (result != DBNull.Value) && Convert.ToBoolean(result);
        }

        /// <summary>
        /// Returns the server's current date and time
        /// </summary>
        public override DateTime GetDatabaseServerDate()
        {
            // now() returns the start time of the current transaction, as a timestamp with time
            // zone. Util.cDate then converts it.
            string sql = "SELECT now()";
            return Util.cDate(ExecuteScalar(sql));
        }

        /// <summary>
        /// Determines if a database exists
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public override bool DatabaseExists(string databaseName)
        {
            if (string.IsNullOrEmpty(ConnectionString))
                throw new InvalidOperationException("Connection string is empty");

            // Selects 1 when a matching pg_database row exists, so any non-null value means the
            // database exists. Quotes in the name are doubled here directly, the same way
            // EscapeLiteral does.
            object result =
                ExecuteScalar(
                    string.Format("SELECT 1 from pg_database WHERE datname = '{0}'",
                                  databaseName.Replace("'", "''")));
            return (result != null && !(result == DBNull.Value));
        }

        /// <summary>
        /// Creates a new database and resets the connection string
        /// </summary>
        public override void CreateDatabase(string databaseName)
        {
            CloseConnection();
            // The string is read after closing: from the live Connection object if there is one,
            // otherwise from the property.
            string originalConnectionString = Connection == null
                                                  ? ConnectionString
                                                  : Connection.ConnectionString;

            if (string.IsNullOrEmpty(originalConnectionString))
                throw new InvalidOperationException("Connection string is empty");

            // The name goes in unquoted, so PostgreSQL creates it in lower case.
            ExecuteNonQuery(string.Format("CREATE DATABASE {0}", databaseName));
            // The captured string is assigned back so that ConnectionString matches the connection
            // in use before the call.
            ConnectionString = originalConnectionString;
        }

        /// <summary>
        /// Change the datbase for the connection
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            // Always throws. A PostgreSQL connection stays bound to one database and has no USE
            // statement.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the database type based on the string value
        /// </summary>
        /// <param name="typeString">Type Name string</param>
        /// <param name="fieldName">Field name</param>
        /// <param name="tableName">Table Name</param>
        /// <returns>DbType</returns>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            // Lower-casing first lets names such as INTEGER or Text match the lower-case cases
            // below.
            typeString = typeString.ToLower();

            //http://www.postgresql.org/docs/9.3/static/datatype.html
            switch (typeString)
            {
                case "int8":
                case "bigint":
                case "bigserial":
                case "serial8":
                case "interval":
                    return DbType.Int64;
                case "bool":
                case "boolean":
                    return DbType.Boolean;
                case "char":
                case "character":
                case "bpchar":
                    // bpchar is PostgreSQL's internal name for blank-padded character types.
                    return DbType.AnsiStringFixedLength;
                case "date":
                    return DbType.Date;
                case "datetime":
                case "timestamp":
                case "timestamptz":
                case "timestamp without time zone":
                case "timestamp with time zone":
                case "time":
                case "timetz":
                case "smalldatetime":
                    // time and timetz are also reported as DateTime.
                    return DbType.DateTime;
                case "numeric":
                case "decimal":
                case "money":
                case "smallmoney":
                    return DbType.Decimal;
                case "float4":
                case "real":
                    return DbType.Single;
                case "double precision":
                case "float8":
                    return DbType.Double;
                case "bytea":
                    return DbType.Binary;
                case "int4":
                case "int":
                case "integer":
                case "serial":
                case "serial4":
                    return DbType.Int32;
                case "int2":
                case "smallint":
                case "smallserial":
                case "serial2":
                    return DbType.Int16;
                case "uuid":
                    return DbType.Guid;
                case "text":
                case "varchar":
                case "character varying":
                case "bit":
                case "bit varying":
                case "cidr":
                case "box":
                case "circle":
                case "inet":
                case "json":
                case "line":
                case "lseg":
                case "macaddr":
                case "path":
                case "point":
                case "polygon":
                    // Bit, network, geometric and json types are handled as strings.
                    // GetDatabaseTypeForDbType turns AnsiString back into varchar or text.
                    return DbType.AnsiString;
                case "xml":
                    return DbType.Xml;
                default:
                    // Any other type name throws; jsonb and array types are examples.
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// Returns the actual system type for a database column
        /// </summary>
        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            // The nullable flag changes only value types. string and byte[] are returned the same
            // way whether the column is nullable or not.
            typeString = typeString.ToLower();

            //http://www.postgresql.org/docs/9.3/static/datatype.html
            switch (typeString)
            {
                case "int8":
                case "bigint":
                case "bigserial":
                case "serial8":
                    return nullable ? typeof(long?) : typeof(long);
                case "bool":
                case "boolean":
                    return nullable ? typeof(bool?) : typeof(bool);
                case "char":
                case "character":
                case "varchar":
                case "character varying":
                case "text":
                case "bpchar":
                    return typeof(string);
                case "date":
                case "timestamp":
                case "timestamptz":
                case "timestamp without time zone":
                case "timestamp with time zone":
                case "time":
                case "timetz":
                    return nullable ? typeof(DateTime?) : typeof(DateTime);
                case "numeric":
                case "decimal":
                case "money":
                    return nullable ? typeof(decimal?) : typeof(decimal);
                case "float4":
                case "real":
                    return nullable ? typeof(float?) : typeof(float);
                case "double precision":
                case "float8":
                    return nullable ? typeof(double?) : typeof(double);
                case "bytea":
                    return typeof(byte[]);
                case "int4":
                case "int":
                case "integer":
                case "serial":
                case "serial4":
                    return nullable ? typeof(int?) : typeof(int);
                case "int2":
                case "smallint":
                case "smallserial":
                case "serial2":
                    return nullable ? typeof(short?) : typeof(short);
                case "uuid":
                    return nullable ? typeof(Guid?) : typeof(Guid);
                case "box":
                case "cidr":
                case "circle":
                case "inet":
                case "json":
                case "line":
                case "lseg":
                case "macaddr":
                case "path":
                case "point":
                case "polygon":
                case "tsquery":
                case "tsvector":
                case "txid_snapshot":
                case "xml":
                    // Network, geometric, text-search, snapshot and xml types become plain strings
                    // in .NET.
                    return typeof(string);
                case "interval":
                    // interval is mapped to TimeSpan for the CLR type.
                    return nullable ? typeof(TimeSpan?) : typeof(TimeSpan);
                default:
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// Returns all foreign key constraints in the database
        /// </summary>
        /// <returns></returns>
        public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints()
        {
            // key_column_usage gives each foreign key's local columns. referential_constraints
            // gives the unique constraint the key points at and its update and delete rules, and
            // constraint_column_usage on that constraint gives the referenced table and column.
            // is_deferrable, initially_deferred and match_type are selected but never read below.
            const string sql =
                @"SELECT 
  tc.constraint_name,
  tc.constraint_type,
  tc.table_name,
  kcu.column_name,
  tc.is_deferrable,
  tc.initially_deferred,
  rc.match_option AS match_type,
  rc.update_rule AS on_update,
  rc.delete_rule AS on_delete,
  ccu.table_name AS references_table,
  ccu.column_name AS references_field
FROM information_schema.table_constraints tc
LEFT JOIN information_schema.key_column_usage kcu
  ON tc.constraint_catalog = kcu.constraint_catalog
  AND tc.constraint_schema = kcu.constraint_schema
  AND tc.constraint_name = kcu.constraint_name
LEFT JOIN information_schema.referential_constraints rc
  ON tc.constraint_catalog = rc.constraint_catalog
  AND tc.constraint_schema = rc.constraint_schema
  AND tc.constraint_name = rc.constraint_name
LEFT JOIN information_schema.constraint_column_usage ccu
  ON rc.unique_constraint_catalog = ccu.constraint_catalog
  AND rc.unique_constraint_schema = ccu.constraint_schema
  AND rc.unique_constraint_name = ccu.constraint_name
WHERE tc.constraint_type = 'FOREIGN KEY'";

            var rows = Load(sql);
            var keys = new List<ForeignKeyConstraint>();
            // Each row becomes one entry, so a key over several columns produces several entries
            // with the same ConstraintName.
            foreach (var attributes in rows)
            {
                var key = new ForeignKeyConstraint();
                key.ConstraintName = attributes["constraint_name"].ToString();
                key.TableName = attributes["table_name"].ToString();
                key.ColumnName = attributes["column_name"].ToString();
                key.ParentTableName = attributes["references_table"].ToString();
                key.ParentColumnName = attributes["references_field"].ToString();

                // information_schema reports these rules as CASCADE, SET NULL, SET DEFAULT,
                // RESTRICT or NO ACTION.
                key.UpdateAction = GetAction(attributes["on_update"].ToString());
                key.DeleteAction = GetAction(attributes["on_delete"].ToString());

                keys.Add(key);
            }

            return keys;
        }

        /// <summary>
        /// Matches by substring after upper-casing. RESTRICT, NO ACTION and an empty string all end
        /// as NoAction.
        /// </summary>
        private ForeignKeyAction GetAction(string actionText)
        {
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
        /// Always throws NotSupportedException
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetCreateSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always throws NotSupportedException
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetCreateTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always throws NotSupportedException
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetDropSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always throws NotSupportedException
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetDropTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the Sql for paging in PostGreSql using LIMIT and OFFSET
        /// </summary>
        /// <param name="pagingParameters"></param>
        /// <returns></returns>
        public string GetPagingSql(PagingParameters pagingParameters)
        {
            // All three checks run before any SQL is built, so bad input never yields a partial
            // statement.
            if (string.IsNullOrEmpty(pagingParameters.TableName))
            {
                throw new ArgumentException("TableName is required", "pagingParameters");
            }

            // PageNumber counts from 1; page 1 is the first page.
            if (pagingParameters.PageNumber <= 0)
            {
                throw new ArgumentException("PageNumber must be > 0", "pagingParameters");
            }

            if (pagingParameters.PageSize <= 0)
            {
                throw new ArgumentException("PageSize must be > 0", "pagingParameters");
            }

            if (!MixedCase)
            {
                // This changes the caller's PagingParameters object, which keeps the lower-cased
                // TableName after the call returns.
                pagingParameters.TableName = pagingParameters.TableName.ToLower();
            }

            var sql = new StringBuilder();
            // The column list for SELECT comes from AnsiPagingLogic based on the paging
            // parameters.
            var logic = new AnsiPagingLogic();

            sql.Append("SELECT ");
            sql.AppendLine(logic.GetPagingColumns(pagingParameters));
            sql.AppendFormat("FROM {0}{1}", pagingParameters.TableName, Environment.NewLine);

            if (!string.IsNullOrEmpty(pagingParameters.WhereClause))
            {
                // The WHERE clause is appended as given with no keyword added, so callers must
                // include WHERE themselves, unlike in BuildTopRecordsSql.
                sql.AppendLine(pagingParameters.WhereClause);
            }

            if (!string.IsNullOrEmpty(pagingParameters.OrderByClause))
            {
                // PostgreSQL's row order is unpredictable without ORDER BY, so LIMIT/OFFSET pages
                // stay stable only when an order clause is supplied.
                sql.AppendLine(pagingParameters.OrderByClause);
            }

            // The first page needs no OFFSET.
            if (pagingParameters.PageNumber == 1)
            {
                sql.AppendFormat("LIMIT {0}{1}", pagingParameters.PageSize, Environment.NewLine);
            }
            else
            {
                // Example: page 3 with a page size of 20 gives offset 40, so "LIMIT 20 OFFSET 40"
                // returns rows 41 to 60.
                int offset = (pagingParameters.PageNumber - 1) * pagingParameters.PageSize;
                sql.AppendFormat("LIMIT {0} OFFSET {1}{2}", pagingParameters.PageSize, offset, Environment.NewLine);
            }

            return sql.ToString();
        }

        /// <summary>
        /// Extracts the database name from the connection string
        /// </summary>
        /// <returns></returns>
        public override string GetDatabaseNameFromConnectionString()
        {
            //Needs to be overriden since Pg uses Database= and not Initial Catalog=
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            // Upper-cases both sides for a case-insensitive match. Example:
            // "Host=h;Database=Sales;" gives "Sales".
            int index = ConnectionString.ToUpper()
                                        .IndexOf("Database=".ToUpper());
            if (index != -1)
            {
                string[] split = ConnectionString.Substring(index + "Database=".Length).Split(';');
                if (split.Length > 0)
                {
                    return split[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces the Database=xxxx to Database=database name
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public override string BuildDatabaseSpecificConnectionString(string databaseName)
        {
            //Needs to be overriden since Pg uses Database= and not Initial Catalog=
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            string currentDbName = GetDatabaseNameFromConnectionString();
            string connection = ConnectionString.Trim();

            // A trailing semicolon means the "Database=name;" pattern below can be found even when
            // Database is the last entry.
            if (!connection.EndsWith(";"))
            {
                connection = connection + ";";
            }

            if (!string.IsNullOrEmpty(currentDbName))
            {
                int iDir = connection.ToUpper().IndexOf("Database=".ToUpper());
                // Takes the key with its original casing, for example "database=", so the Replace
                // pattern matches the text exactly.
                string lowerCase = connection.Substring(iDir, "Database=".Length);
                // Example: "Host=h;database=Sales;" with databaseName Archive becomes
                // "Host=h;database=Archive;".
                return connection.Replace(lowerCase + currentDbName + ";",
                                          lowerCase + databaseName + ";");
            }

            // With no Database entry the key is appended without a trailing semicolon. Example:
            // "Host=h;" becomes "Host=h;Database=Archive".
            return connection + "Database=" + databaseName;
        }

        #endregion

        #region Protected Overrides

        /// <summary>
        /// Creates the parameter collection
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameterValues"></param>
        protected override void AddParameters(IDbCommand command, Dictionary<string, object> parameterValues)
        {
            // The dictionary is passed through Common.CleanParameters with this provider's prefix
            // before any parameter is created.
            parameterValues = Common.CleanParameters(parameterValues, ParameterPrefix);

            foreach (KeyValuePair<string, object> val in parameterValues)
            {
                //Add parameters
	            IDbDataParameter parameter = command.CreateParameter();
	            // Spaces are removed so the names match the placeholders LoadOne builds, such as
	            // @LastName for "Last Name".
	            parameter.ParameterName = val.Key.Replace(" ", string.Empty);

	            if (!MixedCase)
	            {
		            // When MixedCase is off, names are lower-cased, so keys that differ only in
		            // case end with the same parameter name.
		            parameter.ParameterName = parameter.ParameterName.ToLower();
	            }

	            // The value, and whatever type handling the base applies, is set by SetParameter
	            // before the parameter is added to the command.
	            SetParameter(parameter, val.Value);

                command.Parameters.Add(parameter);
            }

        }

        #endregion

        #region Index Methods

        /// <summary>
        /// Returns a list of indexes for a table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<Index> GetIndexesForTable(string tableName)
        {
            if (!MixedCase)
            {
                tableName = tableName.ToLower();
            }

            //Don't return the primary key
            var primaryKeyName = GetPrimaryKeyName(tableName);

            // Gives one row per index. The columns are joined with commas by array_agg, and ddl is
            // the CREATE INDEX text. Only tables visible on the search_path count, and pg_catalog
            // and pg_toast are left out. array_agg has no ORDER BY, so the column order in the
            // list follows the join.
            const string query =
                @"SELECT
     n.nspname  as schema
    ,t.relname  as table
    ,c.relname  as index
    ,i.indisunique AS is_unique    
    ,array_to_string(array_agg(a.attname), ',') as columns
    ,pg_get_indexdef(i.indexrelid) as ddl
FROM pg_catalog.pg_class c
    JOIN pg_catalog.pg_namespace n ON n.oid        = c.relnamespace
    JOIN pg_catalog.pg_index i ON i.indexrelid = c.oid
    JOIN pg_catalog.pg_class t ON i.indrelid   = t.oid
    JOIN pg_attribute a ON a.attrelid = t.oid AND a.attnum = ANY(i.indkey)
WHERE c.relkind = 'i'
      and n.nspname not in ('pg_catalog', 'pg_toast')
      and pg_catalog.pg_table_is_visible(c.oid)
      and t.relname = '{0}'
GROUP BY
    n.nspname
    ,t.relname
    ,c.relname
    ,i.indisunique
    ,i.indexrelid
ORDER BY
    n.nspname
    ,t.relname
    ,c.relname;";

            var rows = Load(string.Format(query, EscapeLiteral(tableName)));
            var indexes = new List<Index>();

            foreach (var attributes in rows)
            {
                // The aggregated column text is compared with the name from GetPrimaryKeyName.
                // Example: a key on id and an index whose columns are "id" makes the index be
                // skipped.
                if (attributes["columns"].ToString() == primaryKeyName)
                {
                    //Primary key index - skip
                    continue;
                }

                var indexName = attributes["index"].ToString();
                // The lookup by name keeps each index to one entry, even if the same index name
                // came back in more than one row.
                var index = indexes.FirstOrDefault(o => o.IndexName == indexName);
                if (index == null)
                {
                    index = new Index();
                    index.IndexName = indexName;
                    // indisunique comes back as a bool, whose ToString is "True", so the
                    // lower-case compare catches it. "1" is also accepted.
                    index.IsUnique = attributes["is_unique"].ToString().ToLower() == "true" ||
                                     attributes["is_unique"].ToString() == "1";

                    //Check for where clause
                    var indexOfWhere = attributes["ddl"].ToString().ToUpper().IndexOf("WHERE");
                    if (indexOfWhere > 0)
                    {
                        index.WhereClause = attributes["ddl"].ToString().Substring(indexOfWhere);
                    }

                    indexes.Add(index);

                    //columns is a string collection - comma sep
                    foreach (var column in attributes["columns"].ToString().Split(','))
                    {
                        var indexColumn = new IndexColumn();
                        indexColumn.ColumnName = column;
                        // The sort direction is not parsed from ddl; every column is marked
                        // ascending.
                        indexColumn.IsAscending = true;
                        index.IndexColumns.Add(indexColumn);
                    }
                }
            }

            foreach (var index in indexes)
            {
                // An index over exactly one column is flagged as a column index. Multi-column
                // indexes keep the default.
                if (index.IndexColumns.Count == 1)
                {
                    index.IsColumnIndex = true;
                }
            }

            return indexes;
        }

        /// <summary>
        /// Returns the name of the primary key index for a table
        /// </summary>
        private string GetPrimaryKeyName(string tableName)
        {
            if (!MixedCase)
            {
                tableName = tableName.ToLower();
            }

            // This is the same primary key lookup as GetPrimaryKeyColumnsForTable, but only the
            // first row is used. The ::regclass cast raises an error for a table name that does
            // not resolve.
            const string sql =
                @"SELECT a.attname
FROM   pg_index i
JOIN   pg_attribute a ON a.attrelid = i.indrelid
                     AND a.attnum = ANY(i.indkey)
WHERE  i.indrelid = '{0}'::regclass
AND    i.indisprimary";

            var rows = Load(string.Format(sql, EscapeLiteral(tableName)));
            if (rows.Count == 0)
            {
                // A table with no primary key gives an empty string. The column list of any index
                // in GetIndexesForTable always names at least one column, so it never equals this
                // empty string.
                return string.Empty;
            }

            // For a key over several columns, only the first column returned by the join is given.
            return rows[0]["attname"].ToString();
        }

        /// <summary>
        /// Not in the interface past IIndexProvider because not all providers support
        /// function based indexes or indexes that are on more than one table
        /// True if the index exists
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public bool IndexExists(string tableName, string indexName)
        {
            if (!MixedCase)
            {
                indexName = indexName.ToLower();
            }

            // Only the index name is matched. tableName is not used, so an index of that name on
            // any table and in any schema counts.
            string sql = string.Format(@"select * from pg_indexes WHERE indexname = '{0}'", EscapeLiteral(indexName));
            return RecordExists(sql);
        }

        /// <summary>
        /// Returns the Sql that can create an index
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetCreateIndexSql(string tableName, Index index)
        {
            // Builds the statement with IndexHelper's shared logic, passing this provider so the
            // helper can use its settings.
            return IndexHelper.GetDefaultIndexSql(this, tableName, index);
        }

        #endregion
    }
}
