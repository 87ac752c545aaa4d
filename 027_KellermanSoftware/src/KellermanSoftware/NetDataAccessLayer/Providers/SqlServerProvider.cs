/*
 * Builds and runs the SQL Server dialect for the data access layer. It produces DDL strings
 * (create table, add column, unique and primary key constraints), maps between SQL Server type
 * names, DbType values and CLR types, and reads schema metadata from the catalog views to build
 * Table, Field, ForeignKeyConstraint and Index objects. Connection-string parsing is shared by
 * database creation, which points the provider at master and then restores the caller's connection
 * string. Paging uses TOP for the first page and a ROW_NUMBER subquery for later pages.
 */
namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    #region Using Directives

    using Attributes;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using KellermanSoftware.Common;

    #endregion

    /// <summary>
    /// A provider for Microsoft SQL Server
    /// </summary>
    public class SqlServerProvider : BaseStoredProcedureProvider, IIdentity, ITopProvider, IPagingProvider, IIndexProvider
    {
        #region Properties

        /// <summary>
        /// Table hint that other code can append after a table name so reads do not take shared
        /// locks and may see uncommitted rows.
        /// </summary>
        public override string DirtyReadClause => "(nolock)";

        /// <summary>
        /// Get the friendly provider name
        /// </summary>
        public override string FriendlyProviderName
        {
            get { return "SQL Server";}
        }

        /// <summary>
        /// SQL Server is a server database, so callers treat it as reached through a connection and
        /// not as a local file.
        /// </summary>
        public override bool IsFileBasedDatabase => false;

        public sealed override string ParameterPrefix { get; set;  }

        #endregion

        #region Constructor

        /// <summary>
        /// The four strings name the System.Data.SqlClient provider, the System.Data assembly, and
        /// the SqlConnection and SqlCommand classes that the base provider is given.
        /// </summary>
        public SqlServerProvider()
            : base(
                "System.Data.SqlClient",
                "System.Data",
                "System.Data.SqlClient.SqlConnection",
                "System.Data.SqlClient.SqlCommand")
        {
            ParameterPrefix = "@";
        }

        #endregion

        #region Public Totals

        /// <summary>
        /// Count the number of records in a table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override long CountRecordsInTable(string tableName)
        {
            // Sums row_count from partition stats instead of scanning the table. index_id 0 is a
            // heap and index_id 1 is the clustered index, so each row is counted once and not
            // again for every nonclustered index. When OBJECT_ID finds no table, no rows match,
            // SUM yields NULL and COALESCE turns it into 0. Single quotes in the name are doubled
            // because the name is placed inside a string literal.
            string sql = string.Format("SELECT COALESCE(SUM (row_count),0)" +
                                       "\r\nFROM sys.dm_db_partition_stats" +
                                       "\r\nWHERE object_id=OBJECT_ID('{0}')" +
                                       "   \r\nAND (index_id=0 or index_id=1);", tableName.Replace("'","''"));

            // ExecuteScalar returns the single summed value. It is widened to long because row
            // counts can exceed the int range.
            return Convert.ToInt64(ExecuteScalar(sql));
        }

        /// <summary>
        /// Returns null when there is no connection string or when neither key is present.
        /// </summary>
        public override string GetServerNameFromConnectionString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            //Find the server name from the connection string
            int pos = ConnectionString.ToUpper().IndexOf("Server=".ToUpper());

            // The key is matched case-insensitively by upper-casing both sides. The value is the
            // text after "Server=" up to the next semicolon, or to the end of the string. For
            // example, "Server=db1;Database=Shop" gives "db1".
            if (pos != -1)
            {
                string[] pieces = ConnectionString.Substring(pos + "Server=".Length).Split(';');

                if (pieces.Length > 0)
                {
                    return pieces[0];
                }
            }
            else
            {
                // "Data Source=" is only consulted when "Server=" does not appear anywhere in the
                // string. For example, "Data Source=.\SQLEXPRESS;Initial Catalog=Shop" gives
                // ".\SQLEXPRESS".
                pos = ConnectionString.ToUpper().IndexOf("Data Source=".ToUpper());

                if (pos != -1)
                {
                    string[] pieces = ConnectionString.Substring(pos + "Data Source=".Length).Split(';');

                    if (pieces.Length > 0)
                    {
                        return pieces[0];
                    }
                }
            }

            return null;
        }

        #endregion

        #region Schema

        /// <summary>
        /// Get the database type for a .NET framework DbType
        /// </summary>
        /// <param name="dbType"></param>
        /// <param name="isLongText">If the text is long we need to pick a different type</param>
        public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            // A null dbType skips the switch and reaches the throw below, as does any DbType with
            // no case, such as Xml, DateTime2 or Byte.
            if (dbType != null)
            {
                switch (dbType)
                {
                    case DbType.Int64:
                        return "BigInt";
                    case DbType.Int32:
                        return "Int";
                    case DbType.Int16:
                        return "SmallInt";
                    case DbType.AnsiString:
                        return isLongText ? "Text" : "Varchar";
                    case DbType.AnsiStringFixedLength:
                        return "Char";
                    case DbType.StringFixedLength:
                        return "NChar";
                    case DbType.String:
                        return isLongText ? "NText" : "NVarChar";
                    case DbType.Double:
                        return "Float";
                    case DbType.Single:
                        return "Real";
                    case DbType.Boolean:
                        return "Bit";
                    case DbType.Currency:
                    case DbType.Decimal:
                        return "Decimal";
                    case DbType.Date:
                        return "SmallDateTime";
                    case DbType.DateTime:
                        return "DateTime";
                    case DbType.Binary:
                        return "Image";
                    case DbType.Guid:
                        return "UniqueIdentifier";
                }
            }

            // This is reached both for null and for unmapped DbType values. The message shows an
            // empty type name when dbType is null.
            throw new NotSupportedException(string.Format("DbType {0} is not supported by this provider.", dbType));
        }

        /// <summary>
        /// Builds one CREATE TABLE statement for a table with a single primary key column. It is
        /// returned as a one-element list so callers can treat it like providers that need several
        /// statements.
        /// </summary>
        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            Field primaryKey = table.PrimaryKey;
            // Sequence keys also get IDENTITY, because SQL Server generates the key with an
            // identity column and this provider does not create sequences or triggers.
            bool isIdentity = (primaryKey.KeyType == PrimaryKeyType.Identity ||
                               primaryKey.KeyType == PrimaryKeyType.Sequence);
            // This throws NotSupportedException if the key's DbType has no SQL Server mapping.
            string dbType = GetDatabaseTypeForDbType(primaryKey.DatabaseType, primaryKey.IsLongText);
            string size = null;

            // Only variable-length string keys get a size. Varchar and NVarChar need one to be
            // usable as a key, and 255 is used when no Length is set.
            if (primaryKey.DatabaseType == DbType.AnsiString ||
                primaryKey.DatabaseType == DbType.String)
            {
                // For example, Length 50 gives "(50)" and a null Length gives "(255)".
                size = string.Format("({0})", primaryKey.Length ?? 255);
            }

            StringBuilder sql = new StringBuilder();

            sql.AppendFormat("CREATE TABLE {0} ", table.GetFullTableName(this));
            // For an Int identity key named Id this emits "([Id] Int IDENTITY(1, 1) NOT NULL". The
            // size and identity parts become empty text when their values are null.
            sql.AppendFormat("([{0}] {1}{2}{3} NOT NULL",
                              primaryKey.ColumnName,
                              dbType,
                              size,
                              isIdentity ? " IDENTITY(1, 1)" : null);

            //If there is only one field, then don't put a comma after the primary key
            if (table.Fields.Count > 1)
            {
                // The comma that separates the key column from the next definition is only written
                // when other columns follow.
                sql.AppendLine(","
                                );
            }

            // This runs after the key column, so the remaining columns appear in the statement
            // after it. Then AddConstraints appends the unique and foreign key constraints, each
            // preceded by its own comma.
            AddOtherFieldsThanPrimaryKey(sql, table);
            AddConstraints(sql, table);

            // This comma always precedes the primary key constraint, whatever was appended before
            // it.
            sql.AppendLine(",");

            // The constraint is named after the key column, for example PK_Id. Composite keys are
            // named after the table instead.
            sql.AppendFormat("CONSTRAINT [PK_{0}] ", primaryKey.ColumnName);
            sql.AppendFormat("PRIMARY KEY CLUSTERED([{0}] ASC) ", primaryKey.ColumnName);
            // The clustered key options close the column list with ")" and then place both the
            // index and the table on the PRIMARY filegroup.
            sql.AppendLine("WITH (PAD_INDEX  = OFF," +
                            "\r\nSTATISTICS_NORECOMPUTE  = OFF," +
                            "\r\nIGNORE_DUP_KEY = OFF," +
                            "\r\nALLOW_ROW_LOCKS = ON," +
                            "\r\nALLOW_PAGE_LOCKS = ON)" +
                            "\r\nON [PRIMARY]) ON [PRIMARY];");

            return new List<string>{sql.ToString()};
        }

        public override List<string> GetCreateTableSqlWithCompositeKey(Table table)
        {
            StringBuilder sql = new StringBuilder();

            // Unlike the single-key version, no column is written first. Every column, the key
            // columns included, comes from the fields call, followed by the constraints.
            sql.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));

            AddOtherFieldsThanPrimaryKey(sql, table);
            AddConstraints(sql, table);

            sql.AppendLine(",");

            // The constraint is named after the table, for example PK_OrderLine.
            sql.AppendFormat("CONSTRAINT [PK_{0}] ", table.TableName);
            sql.Append("PRIMARY KEY CLUSTERED (");

            // Each composite key column is listed ascending, in CompositeKeys order, with commas
            // only between entries. For example, keys OrderId and LineNo give "[OrderId]
            // ASC,[LineNo] ASC".
            for (int index = 0; index < table.CompositeKeys.Count; index++)
            {
                Field keyColumn = table.CompositeKeys[index];

                sql.AppendFormat("[{0}] ASC", keyColumn.ColumnName);

                if (index < table.CompositeKeys.Count - 1)
                {
                    sql.Append(",");
                }
            }

            sql.Append(") ");

            // These are the same index options as the single-key statement, split over several
            // appends, and the statement also ends with the PRIMARY filegroup clauses.
            sql.AppendLine("WITH (PAD_INDEX  = OFF," +
                            "\r\nSTATISTICS_NORECOMPUTE  = OFF," +
                            "\r\nIGNORE_DUP_KEY = OFF," +
                            "\r\nALLOW_ROW_LOCKS = ON,");

            sql.Append("ALLOW_PAGE_LOCKS = ON) ");

            sql.AppendLine("ON [PRIMARY]) ON [PRIMARY];");

            return new List<string>{sql.ToString()};
        }

        /// <summary>
        /// Produces "name Type(size) [NOT NULL]" for a column.
        /// </summary>
        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            StringBuilder sql = new StringBuilder();

            // The column name is written as given, followed by the mapped type. An unmapped DbType
            // throws here.
            sql.AppendFormat("{0} {1}", column.ColumnName, GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText));

            //Numberic types need additional configuration
            if (column.DatabaseType == DbType.Decimal)
            {
                // Decimal columns always get precision 18 and scale 2, and any Length is ignored.
                // Currency maps to Decimal too, but it falls through to the Length branch because
                // only DbType.Decimal is checked.
                sql.Append("(18, 2)");
            }
            else if (column.Length != null)
            {
                // For example, an NVarChar column with Length 100 becomes "Name NVarChar(100)".
                sql.AppendFormat("({0})", column.Length);
            }

            // When the caller asks for no null clause, or the column is nullable and not a key,
            // nothing is appended and SQL Server's default nullability applies.
            if (outputNullClause)
            {
                //If the field is nullable, we need to reflect that in the sql
                if (!column.AllowDbNull || column.IsPrimaryKey || column.IsCompositeKey)
                {
                    // Key columns are forced to NOT NULL even if AllowDbNull is true, because
                    // primary key columns cannot hold nulls.
                    sql.Append(" NOT NULL");
                }
            }

            return sql.ToString();
        }

        public override string GetAddColumnSql(Table table, Field column)
        {
            StringBuilder sql = new StringBuilder();

            // The base class produces the ADD COLUMN statement. The unique constraint is appended
            // as a second statement in the same string.
            sql.Append(base.GetAddColumnSql(table, column));

            // Key columns are excluded because the primary key already enforces uniqueness for
            // them.
            if (!column.IsPrimaryKey && !column.IsCompositeKey && column.Unique)
            {
                sql.AppendLine();
                // The constraint is named UQ_ followed by the column name, matching the name
                // AddConstraints uses in CREATE TABLE. For Email on dbo.Person this gives "ALTER
                // TABLE dbo.Person ADD CONSTRAINT UQ_Email UNIQUE(Email);".
                sql.AppendFormat("ALTER TABLE {0} ADD CONSTRAINT UQ_{1} UNIQUE({1});", table.GetFullTableName(this), column.ColumnName);
            }

            return sql.ToString();
        }

        public override string GetDropTableSql(string tableName)
        {
            // The table name is concatenated as given, with no quoting or brackets added.
            return "DROP TABLE " + tableName;
        }

        public override string GetTruncateSql(string tableName)
        {
            // TRUNCATE removes every row. In SQL Server it also resets an IDENTITY column's seed.
            return "TRUNCATE TABLE " + tableName;
        }

        public string GetIdentitySql(string tableName)
        {
            // @@IDENTITY returns the last identity value generated in the current session, for any
            // table.
            return "SELECT @@IDENTITY";
        }

        public object GetIdentity(string tableName)
        {
            // This must run on the same connection and session as the INSERT, or @@IDENTITY will
            // not see its value.
            return ExecuteScalar(GetIdentitySql(tableName));
        }

        /// <summary>
        /// Get all the databases for the current connection
        /// </summary>
        public override List<string> GetDatabases()
        {
            // GetSchema needs an open connection, so the connection is opened before the cast and
            // the call.
            OpenConnection();
            List<string> results = new List<string>();
            // The "Databases" schema collection of the ADO.NET connection returns one row per
            // database visible on the server.
            DataTable databaseTable = ((DbConnection)Connection).GetSchema("Databases");

            foreach (DataRow row in databaseTable.Rows)
            {
                // Only the database_name column is used, as text.
                results.Add(row["database_name"].ToString());
            }

            return results;
        }

        public override List<Table> GetDatabaseTables()
        {
            OpenConnection();

            //Create a list of all the tables and columns
            List<Table> list = new List<Table>();

            // Only base tables are read, so views are excluded, and the sysdiagrams support table
            // is skipped. The ordering by table and then ordinal position is what lets the loop
            // below group columns by table.
            const string tableSQL = "SELECT t.TABLE_NAME, COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, IS_NULLABLE, COLUMN_DEFAULT" +
                                    "\r\nFROM information_schema.tables t" +
                                    "\r\ninner join INFORMATION_SCHEMA.COLUMNS c on t.TABLE_NAME = c.TABLE_NAME" +
                                    "\r\nWHERE t.TABLE_TYPE='BASE TABLE' AND t.TABLE_NAME <> 'sysdiagrams'" +
                                    "\r\norder by t.TABLE_NAME, c.ORDINAL_POSITION";

            // Each row is one column of one table, as a dictionary keyed by the selected column
            // names.
            List<Dictionary<string, object>> data = Load(tableSQL);

            // This holds the table currently being filled. Because rows arrive sorted by table
            // name, a new Table starts whenever the name differs from the previous row.
            Table cTable = null;

            foreach (Dictionary<string, object> row in data)
            {
                //If we don't have a table or if the table name
                //changed, then create a new table
                if (cTable == null || cTable.TableName != row["TABLE_NAME"].ToString())
                {
                    // Each distinct table name, in sorted order, produces one Table added to the
                    // result.
                    cTable = new Table();
                    cTable.TableName = row["TABLE_NAME"].ToString();
                    list.Add(cTable);
                }

                Field field = new Field();
                field.ColumnName = Util.cStr(row["COLUMN_NAME"]);
                // IS_NULLABLE arrives as text from INFORMATION_SCHEMA and is converted with
                // Util.cBool.
                field.AllowDbNull = Util.cBool(row["IS_NULLABLE"]);

                string typeString = Util.cStr(row["DATA_TYPE"]);

                // The DbType and the CLR type both come from the raw DATA_TYPE name. A type name
                // that neither switch knows throws and aborts the whole schema read.
                field.DatabaseType = GetDbType(cTable.TableName, field.ColumnName, typeString);
                field.FieldType = GetFieldType(cTable.TableName, field.ColumnName, typeString, field.AllowDbNull);
                field.ProviderDataType = typeString;

                //Grab the default value if it exists
                string defaultValue = Util.cStr(row["COLUMN_DEFAULT"]);

                // Defaults are stored as SQL Server returns them, for example "((0))" or
                // "(getdate())". An empty or null default leaves DefaultValue unset.
                if (!string.IsNullOrEmpty(defaultValue))
                {
                    field.DefaultValue = defaultValue;
                }

                // Geography and hierarchyid are read as strings, so they are given fixed lengths
                // of 255 and 4000 instead of the catalog's length.
                if (field.ProviderDataType == "geography")
                {
                    field.Length = 255;
                }
                else if (field.ProviderDataType == "hierarchyid")
                {
                    field.Length = 4000;
                }
                else if (field.FieldType == typeof(string))
                {
                    // For (max) types such as nvarchar(max), CHARACTER_MAXIMUM_LENGTH is -1, so
                    // the check below turns it into int.MaxValue.
                    field.Length = Util.cInt(row["CHARACTER_MAXIMUM_LENGTH"]);

                    // A zero or negative length, including a missing value converted by Util.cInt,
                    // is treated as unbounded.
                    if (field.Length <= 0)
                    {
                        field.Length = int.MaxValue;
                    }

                    // Text and ntext are unbounded types whatever length the catalog reports, so
                    // they are also set to int.MaxValue.
                    if (field.ProviderDataType.ToLower() == "text" || field.ProviderDataType.ToLower() == "ntext")
                    {
                        field.Length = int.MaxValue;
                    }
                    
                }

                cTable.Fields.Add(field);
            }

            // Keys are marked only after every table and field exists, so the marking calls can
            // look up fields across all tables.
            MarkPrimaryKeys(list);
            MarkForeignKeys(list);

            return list;
        }

        public override bool TableExists(string tableName)
        {
            // A row exists only for a base table with that exact name, and views are not matched.
            const string sql = "SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_NAME='{0}'";

            // Quotes are doubled before the name goes into the literal. A null name is formatted
            // as an empty string, so it matches no table.
            object result = ExecuteScalar(string.Format(sql, tableName == null ? null : tableName.Replace("'", "''")));

            // With no matching row ExecuteScalar gives null, and either null or DBNull means the
            // table was not found.
            return result != null && result != DBNull.Value;
        }

        public override bool StoredProcedureExists(string storedProcedureName)
        {
            // In sysobjects, type 'P' marks a stored procedure, so functions and tables of the
            // same name do not count.
            const string sql = "SELECT name FROM sysobjects WHERE name = '{0}' AND type = 'P'";

            object result = ExecuteScalar(string.Format(sql, storedProcedureName == null ? null : storedProcedureName.Replace("'", "''")));

            return result != null && result != DBNull.Value;
        }

        public override DateTime GetDatabaseServerDate()
        {
            // The date comes from the database server's clock, not from the client machine.
            const string sql = "SELECT GETDATE()";
            return Util.cDate(ExecuteScalar(sql));
        }

        /// <summary>
        /// Return true if the database exists
        /// </summary>
        public override bool DatabaseExists(string databaseName)
        {
            // This throws instead of returning false, because without a connection string there is
            // nothing to query.
            if (string.IsNullOrEmpty(ConnectionString))
            {
                throw new InvalidOperationException("Connection string is empty");
            }

            // db_id returns NULL for an unknown database, which arrives as DBNull and yields
            // false.
            object result = ExecuteScalar(string.Format("SELECT db_id('{0}')", databaseName == null ? null : databaseName.Replace("'", "''")));

            return result != null && result != DBNull.Value;
        }

        /// <summary>
        /// Create a new database with the supplied name
        /// </summary>
        public override void CreateDatabase(string databaseName)
        {
            // The connection is closed first, so the next command opens a new connection with the
            // master connection string.
            CloseConnection();

            // An existing connection's string is preferred over the ConnectionString property.
            // That string is also what the finally block restores.
            string connectionString = Connection == null
                                      ? ConnectionString
                                      : Connection.ConnectionString;

            if (string.IsNullOrEmpty(connectionString))
            {
                throw new InvalidOperationException("Connection string is empty");
            }

            //This will only work if you connect to the master database
            SwitchToMaster(connectionString);

            // Right brackets in the name are doubled so the name stays inside the [ ] quoting. For
            // example, a]b becomes [a]]b].
            try
            {
                ExecuteNonQuery(string.Format("CREATE DATABASE [{0}]", databaseName == null ? null : databaseName.Replace("]", "]]")));
            }
            finally
            {
                // The original connection string is restored, also when the create fails, so the
                // provider is back on the caller's database.
                ConnectionString = connectionString;
            }
        }

        /// <summary>
        /// Change the currently selected database
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            // Switching databases on the open connection is not offered.
            // BuildDatabaseSpecificConnectionString produces a connection string for another
            // database instead.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the database type from a self documenting config/attribute friendly SQL Server forced enum
        /// </summary>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            // Matching is case-insensitive because the type name is lower-cased first. A null
            // typeString throws NullReferenceException here.
            typeString = typeString.ToLower();
            switch (typeString)
            {
                // SQL Server type names map onto the closest DbType. Several names share one
                // DbType, for example money, smallmoney and numeric all become Decimal.
                case "bigint":
                case "timespan":
                    return DbType.Int64;

                case "bit":
                    return DbType.Boolean;

                case "char":
                    return DbType.AnsiStringFixedLength;

                case "datetime":
                case "timestamp":
                case "date":
                case "time":
                    return DbType.DateTime;

                case "smalldatetime":
                    return DbType.Date;

                case "decimal":
                case "money":
                case "smallmoney":
                case "numeric":
                    return DbType.Decimal;

                case "float":
                    return DbType.Double;

                case "image":
                case "binary":
                case "varbinary":
                    return DbType.Binary;

                case "int":
                    return DbType.Int32;

                case "nchar":
                    return DbType.StringFixedLength;

                case "ntext":
                    return DbType.String;

                case "nvarchar":
                case "text":
                case "varchar":
                case "geography":
                case "hierarchyid":
                    // The Unicode nvarchar type is grouped with varchar as AnsiString, and
                    // geography and hierarchyid are grouped with them too. Ntext alone maps to the
                    // Unicode String type.
                    return DbType.AnsiString;

                case "real":
                    return DbType.Single;

                case "smallint":
                case "tinyint":
                    return DbType.Int16;

                case "uniqueidentifier":
                    return DbType.Guid;

                case "xml":
                    return DbType.Xml;

                case "datetimeoffset":
                    return DbType.DateTimeOffset;

                case "datetime2":
                    return DbType.DateTime2;
                case "sql_variant":
                    return DbType.Object;
                default:
                    // Any name not listed, for example a user-defined type, throws a plain
                    // Exception naming the type, field and table.
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1}" +
                                                      " in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// Get the type of System object to allocate (int, string, etc.) for a particular database string type.
        /// Nullable types are the basic type with a ? (e.g. int?)
        /// </summary>
        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            // Value types become their Nullable form when nullable is true, for example int gives
            // Int32 or Int32?. Reference results such as string and byte[] are the same either
            // way.
            typeString = typeString.ToLower();
            switch (typeString)
            {
                case "bigint":
                case "timestamp":
                    return !nullable ? typeof(Int64) : typeof(Int64?);

                case "bit":
                    return !nullable ? typeof(bool) : typeof(bool?);

                case "tinyint":
                    return !nullable ? typeof(Byte) : typeof(Byte?);

                case "char":
                case "nchar":
                case "ntext":
                case "nvarchar":
                case "text":
                case "varchar":
                case "geography":
                case "hierarchyid":
                    // All character types, plus geography and hierarchyid, are read as plain
                    // strings.
                    return typeof(string);
                case "smalldatetime":
                case "datetime":
                case "datetime2":
                case "date":
                case "time":
                    return !nullable ? typeof(DateTime) : typeof(DateTime?);

                case "decimal":
                case "money":
                case "smallmoney":
                case "numeric":
                    return !nullable ? typeof(decimal) : typeof(decimal?);

                case "real":
                case "float":
                    return !nullable ? typeof(Double) : typeof(Double?);

                case "image":
                case "binary":
                case "varbinary":
                    // Binary types map to byte[] whether or not the column allows nulls, since an
                    // array can already be null.
                    return typeof(byte[]);

                case "int":
                    return !nullable ? typeof(Int32) : typeof(Int32?);

                case "smallint":
                    return !nullable ? typeof(Int16) : typeof(Int16?);

                case "uniqueidentifier":
                    return !nullable ? typeof(Guid) : typeof(Guid?);

                case "datetimeoffset":
                    return !nullable ? typeof(DateTimeOffset) : typeof(DateTimeOffset?);

                case "timespan":
                    return !nullable ? typeof(TimeSpan) : typeof(TimeSpan?);

                case "xml":
                    // Xml gets no CLR type, so callers must handle a null FieldType for xml
                    // columns.
                    return null;
                case "sql_variant":
                    return typeof(object);
                default:
                    throw new Exception(string.Format("Unknown Column Type {0} for field {1}" +
                                                      " in table {2}", typeString, fieldName, tableName));
            }
        }

        protected override List<string> GetPrimaryKeyColumnsForTable(string tableName)
        {
            // Key columns are returned in their ordinal order within the constraint, so a
            // composite key keeps its declared column order.
            const string sql = "SELECT column_name" +
                                "\r\nFROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS TC" +
                                "\r\nINNER JOIN" +
                                "\r\n    INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS KU" +
                                "\r\n          ON TC.CONSTRAINT_TYPE = 'PRIMARY KEY' AND" +
                                "\r\n             TC.CONSTRAINT_NAME = KU.CONSTRAINT_NAME AND " +
                                "\r\n             KU.table_name=@TABLENAME" +
                                "\r\nORDER BY KU.ORDINAL_POSITION";
            // The table name goes through a parameter instead of string formatting, so it needs no
            // quote escaping.
            var parameters = new Dictionary<string, object>();
            parameters.Add("TABLENAME", tableName);

            // This returns one row per key column. A table without a primary key gives an empty
            // list.
            List<Dictionary<string, object>> data = Load(sql, parameters);
            List<string> keys = new List<string>();

            foreach (Dictionary<string, object> row in data)
            {
                keys.Add(row["column_name"].ToString());
            }

            return keys;
        }

        #endregion

        #region Constraints

        public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints()
        {
            // Each row pairs a foreign key column (ccu) with the column of the unique or primary
            // key it references (kcu), found through REFERENTIAL_CONSTRAINTS. The rules columns
            // give the ON UPDATE and ON DELETE behaviour.
            const string sql = "SELECT " +
                               "\r\n    ccu.constraint_name AS ConstraintName," +
                               "\r\n    ccu.table_name AS TableName," +
                               "\r\n    ccu.column_name AS ColumnName," +
                               "\r\n    kcu.table_name AS ParentTableName," +
                               "\r\n    kcu.column_name AS ParentColumnName," +
                               "\r\n    rc.UPDATE_RULE," +
                               "\r\n    rc.DELETE_RULE" +
                               "\r\nFROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE ccu" +
                               "\r\n    INNER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS rc" +
                               "\r\n        ON ccu.CONSTRAINT_NAME = rc.CONSTRAINT_NAME " +
                               "\r\n    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE kcu " +
                               "\r\n        ON kcu.CONSTRAINT_NAME = rc.UNIQUE_CONSTRAINT_NAME  " +
                               "\r\nORDER BY ccu.table_name, ccu.COLUMN_NAME";


            // The whole database is read in one query, ordered by table and column.
            List<Dictionary<string, object>> data = Load(sql);

            List<ForeignKeyConstraint> list = new List<ForeignKeyConstraint>();

            foreach (Dictionary<string, object> row in data)
            {
                ForeignKeyConstraint constraint = new ForeignKeyConstraint();
                constraint.ConstraintName = row["ConstraintName"].ToString();

                constraint.TableName = row["TableName"].ToString();
                constraint.ColumnName = row["ColumnName"].ToString();

                constraint.ParentTableName = row["ParentTableName"].ToString();
                constraint.ParentColumnName = row["ParentColumnName"].ToString();

                // The rule text, for example "CASCADE" or "NO ACTION", is turned into the enum by
                // GetAction.
                constraint.UpdateAction = GetAction(row["UPDATE_RULE"].ToString());
                constraint.DeleteAction = GetAction(row["DELETE_RULE"].ToString());

                list.Add(constraint);
            }

            return list;
        }

        /// <summary>
        /// The match is by substring and checked in order Cascade, SetDefault, SetNull. Anything
        /// else, including "NO ACTION", gives NoAction.
        /// </summary>
        private ForeignKeyAction GetAction(string actionText)
        {
            if (actionText.Contains("CASCADE"))
            {
                return ForeignKeyAction.Cascade;
            }

            if (actionText.Contains("SET DEFAULT"))
            {
                return ForeignKeyAction.SetDefault;
            }

            if (actionText.Contains("SET NULL"))
            {
                return ForeignKeyAction.SetNull;
            }

            return ForeignKeyAction.NoAction;
        }

        /// <summary>
        /// Not supported because this provider generates keys with IDENTITY columns.
        /// </summary>
        public override string GetCreateSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported, for the same reason as sequences: keys are generated by IDENTITY columns.
        /// </summary>
        public override string GetCreateTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        public override string GetDropSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        public override string GetDropTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the top clause for a SELECT TOP statement
        /// </summary>
        public string GetTopClause(long maxRecords)
        {
            // For example, 10 gives "TOP 10". The caller places it directly after SELECT.
            return string.Format("TOP {0}", maxRecords);
        }

        /// <summary>
        /// Return the paging SQL fragment for this database type
        /// </summary>
        public string GetPagingSql(PagingParameters pagingParameters)
        {
            // All three checks throw ArgumentException before any SQL is built.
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

            StringBuilder sql = new StringBuilder();

            // The first page needs no row numbering, so TOP with the page size is enough.
            // WhereClause and OrderByClause are appended as given and must already include their
            // WHERE and ORDER BY keywords.
            if (pagingParameters.PageNumber == 1)
            {
                //The first page
                sql.AppendFormat("SELECT TOP {0} ", pagingParameters.PageSize);
                sql.AppendLine(new AnsiPagingLogic().GetPagingColumns(pagingParameters));
                sql.AppendFormat("FROM [{0}]{1}", pagingParameters.TableName, Environment.NewLine);

                if (!string.IsNullOrEmpty(pagingParameters.WhereClause))
                {
                    sql.AppendLine(pagingParameters.WhereClause);
                }

                if (!string.IsNullOrEmpty(pagingParameters.OrderByClause))
                {
                    sql.AppendLine(pagingParameters.OrderByClause);
                }
            }
            else
            {
                //Paging through the table
                if (string.IsNullOrEmpty(pagingParameters.OrderByClause) && string.IsNullOrEmpty(pagingParameters.PrimaryKeyName))
                {
                    // ROW_NUMBER needs an ORDER BY, so later pages require either an explicit
                    // order or a primary key to order by.
                    throw new ArgumentException("PrimaryKeyName is required if OrderByClause is not set", "pagingParameters");
                }

                // When only the primary key name is given, this becomes "ORDER BY Id".
                string orderBy = string.IsNullOrEmpty(pagingParameters.OrderByClause) ?
                    string.Format("ORDER BY {0}", pagingParameters.PrimaryKeyName) : pagingParameters.OrderByClause;

                // Row numbers start at 1. For example, PageSize 20 and PageNumber 3 give
                // firstRecord 41 and lastRecord 60.
                int firstRecord = (pagingParameters.PageSize * (pagingParameters.PageNumber - 1)) + 1;
                int lastRecord = (pagingParameters.PageSize * pagingParameters.PageNumber);

                sql.Append("SELECT ");

                // The column list is split on commas, empty entries are dropped, and each name is
                // trimmed. This lets the outer and inner SELECTs qualify each column separately.
                string[] columns = new AnsiPagingLogic().GetPagingColumns(pagingParameters).Split(new char []{','}, StringSplitOptions.RemoveEmptyEntries);

                for (int index = 0; index < columns.Length; index++)
                {
                    string column = columns[index];
                    // The outer query reads from the TEMP_TABLE alias, so the helper ROW_NUMBER
                    // column is left out of the results.
                    sql.AppendFormat("TEMP_TABLE.{0}", column.Trim());

                    if (index < columns.Length - 1)
                    {
                        sql.Append(",");
                    }
                }

                sql.AppendLine();
                // The row number is computed inside the subquery, using the same ordering as the
                // page, so numbering follows the caller's sort.
                sql.AppendFormat("FROM (SELECT ROW_NUMBER() OVER({0}) AS ROW_NUMBER, ", orderBy);

                for (int index = 0; index < columns.Length; index++)
                {
                    string column = columns[index];
                    // Inside the subquery, each column is qualified with the table name.
                    sql.AppendFormat("{0}.{1}", pagingParameters.TableName, column.Trim());

                    if (index < columns.Length - 1)
                    {
                        sql.Append(",");
                    }
                }

                sql.AppendLine();
                sql.AppendFormat("FROM [{0}]", pagingParameters.TableName);

                if (!string.IsNullOrEmpty(pagingParameters.WhereClause))
                {
                    // The filter goes inside the subquery, so rows are numbered after filtering
                    // and pages contain only matching rows.
                    sql.AppendFormat(" {0}", pagingParameters.WhereClause);
                }

                // SQL Server requires an alias on a derived table, so the subquery is named
                // TEMP_TABLE.
                sql.AppendLine(") AS TEMP_TABLE");
                // BETWEEN is inclusive, so each page returns exactly PageSize rows, or fewer on
                // the last page.
                sql.AppendFormat("WHERE ROW_NUMBER BETWEEN {0} AND {1}{2}", firstRecord, lastRecord, Environment.NewLine);
                sql.AppendLine("ORDER BY ROW_NUMBER");
            }

            return sql.ToString();
        }

        /// <summary>
        /// Returns null for an empty connection string, or when neither key is present.
        /// </summary>
        public override string GetDatabaseNameFromConnectionString()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            //Find the database name from the connection string
            int pos = ConnectionString.ToUpper().IndexOf("Initial Catalog=".ToUpper(), StringComparison.Ordinal);

            // "Initial Catalog=" takes priority, and "Database=" is only searched when it is
            // absent. The value runs to the next semicolon, for example "Server=s;Initial
            // Catalog=Shop;" gives "Shop".
            if (pos != -1)
            {
                string[] pieces = ConnectionString.Substring(pos + "Initial Catalog=".Length).Split(';');

                if (pieces.Length > 0)
                {
                    return pieces[0];
                }
            }
            else
            {
                pos = ConnectionString.ToUpper().IndexOf("Database=".ToUpper(), StringComparison.Ordinal);

                if (pos != -1)
                {
                    string[] pieces = ConnectionString.Substring(pos + "Database=".Length).Split(';');

                    if (pieces.Length > 0)
                    {
                        return pieces[0];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null without a connection string. Otherwise it returns the connection string
        /// with the database replaced by, or set to, databaseName.
        /// </summary>
        public override string BuildDatabaseSpecificConnectionString(string databaseName)
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            // This reads the current name from the ConnectionString property, with the same key
            // priority as GetDatabaseNameFromConnectionString.
            string current = GetDatabaseNameFromConnectionString();
            string connectionString = ConnectionString.Trim();

            // A trailing semicolon is added so that "key=value;" can be matched for the last pair
            // too.
            if (!connectionString.EndsWith(";"))
            {
                connectionString += ";";
            }
            
            if (!string.IsNullOrEmpty(current))
            {
                //Change the database name in the current connection string
                int pos = connectionString.ToUpper().IndexOf("Database=".ToUpper());

                // The key text is copied from the string itself, so the replacement keeps its
                // original casing. For example, "Server=s;database=A;" with B gives
                // "Server=s;database=B;".
                if (pos != -1)
                {
                    string databaseText = connectionString.Substring(pos, "Database=".Length);

                    return connectionString.Replace(databaseText + current + ";", databaseText + databaseName + ";");
                }
                
                // Otherwise the name came from Initial Catalog. For example, "Server=s;Initial
                // Catalog=A" becomes "Server=s;Initial Catalog=B;".
                pos = connectionString.ToUpper().IndexOf("Initial Catalog=".ToUpper());
                string catalogText = connectionString.Substring(pos, "Initial Catalog=".Length);

                return connectionString.Replace(catalogText + current + ";",
                    catalogText + databaseName + ";");
            }
            
            // When no database was named, a Database pair is appended after the semicolon added
            // above, without a trailing semicolon.
            return connectionString + "Database=" + databaseName;
        }

        /// <summary>
        /// This sets ConnectionString to a copy of the given string pointing at master. If no
        /// database name is found, ConnectionString is left unchanged.
        /// </summary>
        private void SwitchToMaster(string connectionString)
        {
            // The name is read from the ConnectionString property, not from the connectionString
            // argument, so the two are expected to name the same database.
            string databaseName = GetDatabaseNameFromConnectionString();

            //We can't create a database if we are connected to it
            if (!string.IsNullOrEmpty(databaseName))
            {
                // Only the value of Initial Catalog= or Database= is replaced with master.
                ConnectionString = Regex.Replace(connectionString, "(Initial Catalog=|Database=)" + Regex.Escape(databaseName) + "(?=;|$)",
                    "${1}master", RegexOptions.IgnoreCase);
            }
        }

        /// <summary>
        /// This overrides the base constraint step used by both CREATE TABLE builders.
        /// </summary>
        protected override void AddConstraints(StringBuilder sqlBuilder, Table table)
        {
            // Every entry appended here starts with its own comma, so callers must have written at
            // least one column definition before this call.
            foreach (Field column in table.Fields)
            {
                // The condition and the UQ_ column naming match GetAddColumnSql, so a unique
                // column gets the same constraint whether it is created with the table or added
                // later.
                if (!column.IsPrimaryKey && !column.IsCompositeKey && column.Unique)
                {
                    sqlBuilder.AppendLine(",");
                    sqlBuilder.AppendFormat("CONSTRAINT UQ_{0} UNIQUE({0})", column.ColumnName);
                }
            }

            // Foreign key constraints follow the unique constraints, through the base
            // implementation.
            AddForeignKeyConstraints(sqlBuilder, table);
        }

        /// <summary>
        /// Get all indexes for a table
        /// </summary>
        public List<Index> GetIndexesForTable(string tableName)
        {
            // The query returns one row per column of each index on the table, skipping the
            // primary key index. The table is matched by name only.
            const string sql = @"select tab.[name] as [table_name],
	idx.[name] as [index_name],
	allc.[name] as [column_name],
	idx.[is_unique],
	idx.[is_primary_key],
	idx.[is_unique_constraint],
	idxc.[is_descending_key],
    idx.filter_definition
from sys.[tables] as tab
INNER JOIN sys.[indexes] idx on tab.[object_id] = idx.[object_id]
INNER JOIN sys.[index_columns] idxc on idx.[object_id] = idxc.[object_id]
	and idx.[index_id] = idxc.[index_id]
INNER JOIN sys.[all_columns] allc on tab.[object_id] = allc.[object_id]
	and idxc.[column_id] = allc.[column_id] 
WHERE idx.[is_primary_key] = 0 AND tab.[name] = @TableName";

            // The table name is bound as the @TableName parameter instead of being formatted into
            // the SQL.
            var parameters = new Dictionary<string, object> { { "TableName", tableName } };

            List<Dictionary<string, object>> indexRows = Load(sql, parameters);

            List<Index> results = new List<Index>();

            foreach (Dictionary<string, object> row in indexRows)
            {
                string indexName = row["index_name"].ToString();
                // Rows are grouped into Index objects by name with a linear search, so they do not
                // need to arrive sorted. The first row seen for an index sets its uniqueness and
                // filter.
                Index cIndex = results.FirstOrDefault(o => o.IndexName == indexName);

                if (cIndex == null)
                {
                    cIndex = new Index();
                    cIndex.IndexName = indexName;
                    cIndex.IsUnique = Util.cBool(row["is_unique"]);
                    // For an unfiltered index, filter_definition is NULL, and its ToString gives
                    // an empty WhereClause.
                    cIndex.WhereClause = row["filter_definition"].ToString();

                    results.Add(cIndex);
                }

                IndexColumn column = new IndexColumn();
                column.ColumnName = row["column_name"].ToString();
                // Each column's direction comes from is_descending_key, so an ascending column
                // stores true.
                column.IsAscending = !Util.cBool(row["is_descending_key"]);
                
                cIndex.IndexColumns.Add(column);
            }

            // This runs after grouping, when the full column count of each index is known. An
            // index with exactly one column is flagged as a column index.
            foreach (Index cIndex in results)
            {
                if (cIndex.IndexColumns.Count == 1)
                {
                    cIndex.IsColumnIndex = true;
                }
            }

            return results;
        }

        /// <summary>
        /// Return true if the index exists
        /// </summary>
        public bool IndexExists(string tableName, string indexName)
        {
            // SYSINDEXES is searched by index name only, with quotes doubled in the literal.
            string sql = string.Format("SELECT * FROM SYSINDEXES WHERE NAME = '{0}'", indexName == null ? null : indexName.Replace("'", "''"));

            // RecordExists is given the SELECT and returns its result as the answer.
            return RecordExists(sql);
        }

        /// <summary>
        /// Get the sql to create a SQL Server index
        /// </summary>
        public string GetCreateIndexSql(string tableName, Index index)
        {
            // The CREATE INDEX text is built by the shared IndexHelper, with this provider passed
            // as the dialect.
            return IndexHelper.GetDefaultIndexSql(this, tableName, index);
        }

        #endregion
    }
}
