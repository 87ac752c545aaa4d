/*
 * Generates and runs Oracle-dialect SQL for a data access layer that is otherwise
 * database-neutral, and reads table, column, key and index metadata back from the Oracle data
 * dictionary views. DDL builders such as the CREATE TABLE, sequence, trigger, column and index
 * methods each check IsBatchMode. When it is set, they wrap their statement in EXECUTE IMMEDIATE
 * '…'; so it can run inside the BEGIN … END; block returned by the batch methods. Auto-increment
 * keys use a SEQ_<table> sequence and a trg<table> trigger; the create, drop and identity methods
 * must agree on these names. Schema reads map Oracle type names to DbType and CLR types through
 * the GetDbType and GetFieldType pair.
 */
using KellermanSoftware.NetDataAccessLayer.Attributes;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Data.Common;
using System.Collections.Generic;
using KellermanSoftware.NetDataAccessLayer.Properties;
using Common = KellermanSoftware.Common;

namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    /// <summary>
    /// Base class for Oracle
    /// </summary>
    public abstract class BaseOracleProvider : BaseStoredProcedureProvider, IIdentity, ISequence, IRowNumberProvider, IPagingProvider, IIndexProvider
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="providerInvariantName"></param>
        /// <param name="assemblyName"></param>
        /// <param name="connectionTypeName"></param>
        /// <param name="commandTypeName"></param>
        protected BaseOracleProvider(string providerInvariantName, string assemblyName, string connectionTypeName, string commandTypeName) : base(providerInvariantName, assemblyName, connectionTypeName, commandTypeName)
        {
            // Oracle binds named parameters with a colon, for example :id, so every parameter name
            // built by the base class gets this prefix.
            this.ParameterPrefix = ":";
        }

        public override string DirtyReadClause
        {
            get { return string.Empty; }
        }

        public override string FriendlyProviderName
        {
            get { return "Oracle"; }
        }

        public override bool IsFileBasedDatabase
        {
            get { return false; }
        }

        public override string ParameterPrefix { get; set; }

        public override string DatabaseName
        {
            // Oracle connections do not switch between databases here; DatabaseName,
            // GetDatabaseNameFromConnectionString, DatabaseExists, CreateDatabase and
            // ChangeDatabase either return null or throw.
            get { return null; }
        }

        public override long CountRecordsInTable(string tableName)
        {
            // count(1) returns one numeric row, which ExecuteScalar hands back as an object, so it
            // is converted to long.
            string sql = "select count(1) from " + Wrap(tableName);

            return Convert.ToInt64(ExecuteScalar(sql));
        }

        public override string Wrap(string tableNameOrFieldName)
        {
            // Names pass through unchanged, with no quoting, so Oracle treats them as unquoted
            // identifiers and folds them to upper case.
            return tableNameOrFieldName;
        }

        public override string GetServerNameFromConnectionString()
        {
            if (String.IsNullOrEmpty(ConnectionString))
            {
                return null;
            }

            // The key is matched without regard to case by upper-casing both strings, but the
            // value is cut from the original string so its casing is kept. For example, "user
            // id=a;SERVER=db1;password=x" gives "db1".
            int index = ConnectionString.ToUpper().IndexOf("Server=".ToUpper());
            if (index != -1)
            {
                // Everything after "Server=" is taken and cut at the first semicolon. If the key
                // is last with nothing after it, the result is an empty string, not null.
                string pass = ConnectionString.Substring(index + "Server=".Length);
                string[] pieces = pass.Split(new char[] { ';' });
                if (pieces.Length > 0)
                {
                    return pieces[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a DbType to the Oracle column type used in generated DDL. isLongText only matters
        /// for String and AnsiString, where it turns NVARCHAR2 or VARCHAR2 into CLOB. For example,
        /// AnsiString with isLongText false gives VARCHAR2, and Int64 gives INTEGER.
        /// </summary>
        public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            if (dbType != null)
                switch (dbType.Value)
                {
                    case DbType.String:
                        {
                            if (isLongText) return "CLOB";

                            return "NVARCHAR2";
                        }
                    case DbType.StringFixedLength:
                        return "NCHAR";
                    case DbType.AnsiString:
                        {
                            if (isLongText) return "CLOB";

                            return "VARCHAR2";
                        }
                    case DbType.AnsiStringFixedLength:
                        return "CHAR";
                    case DbType.Double:
                    case DbType.Single:
                        return "FLOAT";
                    case DbType.Byte:
                        return "CLOB";
                    case DbType.UInt16:
                    case DbType.UInt32:
                    case DbType.UInt64:
                        return "INTEGER";
                    case DbType.Binary:
                        return "BLOB";
                    case DbType.Int16:
                    case DbType.Int32:
                    case DbType.Int64:
                    case DbType.SByte:
                        return "INTEGER";
                    case DbType.Currency:
                    case DbType.Decimal:
                    case DbType.VarNumeric:
                        return "NUMBER";
                    case DbType.Object:
                        return "INTERVAL DAY TO SECOND";
                    case DbType.Date:
                        return "DATE";
                    case DbType.DateTime:
                        return "TIMESTAMP";
                }


            // Reached for a null dbType and for any DbType without a case above, such as Boolean
            // or Guid. The caller gets NotSupportedException naming the type.
            throw new NotSupportedException(String.Format("DbType {0} is not supported by this provider.", dbType));
        }

        /// <summary>
        /// Appends one FOREIGN KEY clause for each non-key field that has a ForeignKeyTable,
        /// referencing that table's single PrimaryKey column.
        /// </summary>
        protected override void AddForeignKeyConstraints(StringBuilder sqlBuilder, Table table)
        {
            foreach (Field f in table.Fields)
            {
                if (f.IsPrimaryKey == false && f.ForeignKeyTable != null)
                {
                    // Each clause starts with a comma, so the builder must already hold a column
                    // or constraint definition before this runs.
                    sqlBuilder.AppendLine(",");

                    sqlBuilder.AppendFormat("FOREIGN KEY ({0}) REFERENCES {1} ({2}) ",
                        f.ColumnName, f.ForeignKeyTable.TableName, f.ForeignKeyTable.PrimaryKey.ColumnName);

                    // For updates, Cascade and SetDefault throw and SetNull emits ON UPDATE SET
                    // NULL; NoAction and a null action add nothing.
                    if (f.ForeignKeyUpdateAction != null)
                    {
                        switch (f.ForeignKeyUpdateAction.Value)
                        {
                            case ForeignKeyAction.Cascade:
                                throw new NotSupportedException("Oracle does not support ON UPDATE CASCADE");
                            case ForeignKeyAction.SetDefault:
                                throw new NotSupportedException("Oracle does not support ON UPDATE SET DEFAULT");
                            case ForeignKeyAction.SetNull:
                                sqlBuilder.Append("ON UPDATE SET NULL ");
                                break;
                        }
                    }

                    // For deletes, Cascade and SetNull emit their clause and SetDefault throws;
                    // NoAction and a null action add nothing.
                    if (f.ForeignKeyDeleteAction != null)
                    {
                        switch (f.ForeignKeyDeleteAction.Value)
                        {
                            case ForeignKeyAction.Cascade:
                                sqlBuilder.Append("ON DELETE CASCADE");
                                break;
                            case ForeignKeyAction.SetDefault:
                                throw new NotSupportedException("Oracle does not support ON DELETE SET DEFAULT");
                            case ForeignKeyAction.SetNull:
                                sqlBuilder.Append("ON DELETE SET NULL");
                                break;
                        }
                    }
                }
            }
        }

        public override string GetAddColumnSql(Table table, Field column)
        {
            StringBuilder builder = new StringBuilder();

            // In batch mode the ALTER TABLE is wrapped as dynamic SQL, because DDL cannot appear
            // directly inside the BEGIN … END; block.
            if (IsBatchMode)
            {
                builder.Append("EXECUTE IMMEDIATE '");
            }

            // GetColumnDefinitionSql is called with outputNullClause false, so an added column
            // never carries NOT NULL here.
            builder.AppendFormat("ALTER TABLE {0} ADD {1}",
                table.GetFullTableName(this), GetColumnDefinitionSql(column, false));

            if (IsBatchMode)
            {
                builder.Append("';");
            }

            return builder.ToString();
        }

        public override List<string> GetCreateTableSqlWithCompositeKey(Table table)
        {
            // Outside batch mode the base class builds the statements; only batch mode uses the
            // Oracle-specific builder below, wrapped in EXECUTE IMMEDIATE.
            if (!IsBatchMode)
            {
                return base.GetCreateTableSqlWithCompositeKey(table);
            }

            return new List<string>() {String.Format("EXECUTE IMMEDIATE '{0}';",
                    GetOracleCreateTableSqlWithCompositeKey(table))}; 
        }

        /// <summary>
        /// Gets the create table SQL with composite key.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public string GetOracleCreateTableSqlWithCompositeKey(Table table)
        {
            StringBuilder builder = new StringBuilder();

            // Create table CREATE TABLE table_name (
            builder.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));
            builder.AppendLine();

            // Create fields
            this.AddOtherFieldsThanPrimaryKey(builder, table);

            //Add any foreign key constraints
            this.AddConstraints(builder, table);

            //Comma
            builder.AppendLine(",");

            // The constraint name uses the bare TableName with a _PK suffix. For keys A and B on
            // ORDERS, the clause ends up as CONSTRAINT ORDERS_PK PRIMARY KEY (A,B) ENABLE).
            builder.AppendFormat("CONSTRAINT {0}_PK ", table.TableName);

            builder.AppendLine("PRIMARY KEY (");

            // Columns are comma-separated with no trailing comma. An empty CompositeKeys list
            // gives an empty PRIMARY KEY () list.
            for (int i = 0; i < table.CompositeKeys .Count; i++)
            {
                builder.AppendFormat("{0}", table.CompositeKeys[i].ColumnName );

                if (i < table.CompositeKeys.Count - 1)
                {
                    builder.Append(",");
                }
            }

            //close the parens
            builder.AppendLine(") ENABLE)");


            return builder.ToString();
        }

        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            List<string> statements = new List<string>();
            Field primaryKeyField = table.PrimaryKey;
            // Only the primary key column is written inline here. The remaining columns come from
            // AddOtherFieldsThanPrimaryKey, and the key itself is always declared NOT NULL.
            string typeName = this.GetDatabaseTypeForDbType(primaryKeyField.DatabaseType, primaryKeyField.IsLongText);

            string sLength = null;
            // Only variable-length string keys get a length, defaulting to 255 when none is set.
            // For example, an AnsiString key named CODE becomes CODE VARCHAR2(255).
            if (primaryKeyField.DatabaseType == DbType.AnsiString || primaryKeyField.DatabaseType == DbType.String)
            {
                sLength = String.Format("({0})", primaryKeyField.Length ?? 255);
            }

            StringBuilder builder = new StringBuilder();

            if (IsBatchMode)
            {
                builder.Append("EXECUTE IMMEDIATE '");
            }
            builder.AppendFormat("CREATE TABLE {0} ({1} {2}{3} NOT NULL ENABLE",
                table.GetFullTableName(this), primaryKeyField.ColumnName, typeName, sLength);

            //Format is NAME DATATYPE(LENGTH) NOT NULL,

            if (table.Fields.Count > 1)
            {
                //More than one field, need another comma for the primary key
                builder.AppendLine(",");
            }

            //We aren't the primary key, those are first. We are the 2nd+ field now
            this.AddOtherFieldsThanPrimaryKey(builder, table);

            //Comma
            builder.AppendLine(",");
            // The primary key constraint comes after all columns. The foreign key clauses are then
            // appended after it, each bringing its own leading comma.
            builder.AppendFormat("CONSTRAINT {0}_PK PRIMARY KEY({1}) ENABLE", table.GetFullTableName(this), primaryKeyField.ColumnName);


            this.AddForeignKeyConstraints(builder, table);


            //Close the create table
            builder.Append(")");
            if (IsBatchMode)
            {
                builder.Append("';");
            }
            // The table statement goes first, so the table exists before the sequence and trigger
            // statements that refer to it run.
            statements.Add(builder.ToString());

            //Add the sequence for auto-incrememnt primary keys
            if (primaryKeyField.KeyType == PrimaryKeyType.Identity || primaryKeyField.KeyType == PrimaryKeyType.Sequence)
            {
                // Identity and Sequence keys both get SEQ_<table> and a BEFORE INSERT trigger that
                // fills the key column from it. The sequence is added before the trigger because
                // the trigger body selects from the sequence.
                statements.Add(this.GetCreateSequenceSql(table.GetFullTableName(this)));
                statements.Add(this.GetCreateTriggerSql(table.GetFullTableName(this), primaryKeyField.ColumnName));
            }


            return statements;
        }

        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            StringBuilder builder = new StringBuilder();
            // Builds "NAME TYPE[(LENGTH)][ NOT NULL]". For example, an AnsiString column NAME with
            // Length 100, not nullable, and outputNullClause true gives "NAME VARCHAR2(100) NOT
            // NULL".
            string typeName = this.GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText);
            builder.AppendFormat("{0} {1}", column.ColumnName, typeName);

            // The length is appended only when one is set and the type takes one, for example
            // VARCHAR2(100). Otherwise, the bare type name is used.
            if (column.Length != null && typeName != "CLOB" && typeName != "BLOB" && typeName != "INTEGER"
                && typeName != "DATE" && typeName != "INTERVAL DAY TO SECOND")
            {
                builder.AppendFormat("({0})", column.Length);
            }

            if (outputNullClause)
            {
                // Key and composite-key columns get NOT NULL even when AllowDbNull is true.
                if (!column.AllowDbNull || (column.IsPrimaryKey) || column.IsCompositeKey)
                {
                    builder.Append(" NOT NULL");
                }
            }

            return builder.ToString();
        }

        public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints()
        {
            // One row per foreign key column. The constraint join finds the child column and its
            // DELETE_RULE, and r_constraint_name leads to the parent key's column. The all_* views
            // cover every schema the connection can see.
            string sql = @"SELECT DISTINCT a.table_name CHILD_TABLE, 
a.column_name CHILD_COLUMN, 
a.CONSTRAINT_NAME, 
b.table_name PARENT_TABLE, 
b.column_name PARENT_COLUMN,
c.DELETE_RULE
FROM all_cons_columns a
JOIN all_constraints c ON a.owner = c.owner AND a.constraint_name = c.constraint_name
join all_cons_columns b on c.owner = b.owner and c.r_constraint_name = b.constraint_name
WHERE c.constraint_type = 'R'";

            List<Dictionary<string, object>> records = Load(sql);
            List<ForeignKeyConstraint> fk = new List<ForeignKeyConstraint>();

            foreach (Dictionary<string, object> record in records)
            {
                ForeignKeyConstraint foreignKey = new ForeignKeyConstraint();
                foreignKey.ConstraintName = record["CONSTRAINT_NAME"].ToString();
                foreignKey.TableName = record["CHILD_TABLE"].ToString();
                foreignKey.ColumnName = record["CHILD_COLUMN"].ToString();
                foreignKey.ParentTableName = record["PARENT_TABLE"].ToString();
                foreignKey.ParentColumnName = record["PARENT_COLUMN"].ToString();
                // The query reads only DELETE_RULE, so the update action is fixed to NoAction for
                // every key read back.
                foreignKey.UpdateAction = ForeignKeyAction.NoAction;
                foreignKey.DeleteAction = this.GetAction(record["DELETE_RULE"].ToString());

                fk.Add(foreignKey);
            }

            return fk;
        }

        /// <summary>
        /// Gets the foreign key action from a row when pulling the schema of the table.
        /// </summary>
        /// <param name="actionText">The action text.</param>
        /// <returns></returns>
        private ForeignKeyAction GetAction(string actionText)
        {
            // Upper-casing first makes the substring checks ignore case. CASCADE is tested before
            // the SET rules, and any other text, such as NO ACTION, falls through to NoAction.
            actionText = actionText.ToUpper();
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

        public override string GetCreateSequenceSql(string tableName)
        {
            StringBuilder builder = new StringBuilder();
            if (IsBatchMode)
            {
                builder.Append("EXECUTE IMMEDIATE '");
            }
            builder.AppendFormat("CREATE SEQUENCE SEQ_{0} ", tableName);
            // Numbers start at 1 and rise by 1. CACHE 10 keeps ten values in memory, so values
            // lost from the cache can leave gaps in the keys.
            builder.Append("MINVALUE 1 START WITH 1 INCREMENT BY 1 CACHE 10");
            if (IsBatchMode)
            {
                builder.Append("';");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Uses ID as the key column. Tables whose identity column has another name need the
        /// two-argument overload, which the primary key path uses.
        /// </summary>
        public override string GetCreateTriggerSql(string tableName)
        {
            return GetCreateTriggerSql(tableName, "ID");
        }

        public override string GetDropTableSql(string tableName)
        {
            return String.Format("DROP TABLE {0}", tableName);
        }

        public override string GetDropSequenceSql(string tableName)
        {
            return String.Format("DROP SEQUENCE SEQ_{0}", tableName);
        }

        /// <summary>
        /// The names trg&lt;table&gt; and SEQ_&lt;table&gt; must match those produced by
        /// GetCreateTriggerSql and GetCreateSequenceSql, or the drops will miss their objects.
        /// </summary>
        public override string GetDropTriggerSql(string tableName)
        {
            return String.Format("DROP TRIGGER trg{0}", tableName);
        }

        public override string GetTruncateSql(string tableName)
        {
            return "TRUNCATE TABLE " + tableName;
        }

        /// <summary>
        /// CURRVAL is valid only in a session that has already drawn NEXTVAL from this sequence.
        /// Here, the insert trigger does that, so GetIdentity must follow an insert on the same
        /// connection.
        /// </summary>
        public string GetIdentitySql(string tableName)
        {
            return String.Format("SELECT SEQ_{0}.CURRVAL FROM DUAL", tableName);
        }

        public object GetIdentity(string tableName)
        {
            return ExecuteScalar(GetIdentitySql(tableName));
        }

        public override List<string> GetDatabases()
        {
            List<string> list = new List<string>();

            // ora_database_name returns a single row, so the list normally holds one name, taken
            // from every column of that row.
            string sql = "select ora_database_name from dual";

            foreach (Dictionary<string, object> record in Load(sql))
                foreach (string key in record.Keys)
                {
                    list.Add(record[key].ToString());
                }

            return list;
        }

        public override List<Table> GetDatabaseTables()
        {
            // we need user connection for select
            OpenConnection();

            List<Table> tables = new List<Table>();

            // Names containing a dollar sign are filtered out here and in the column query below,
            // so the two result sets line up.
            string sql = @"select table_name from user_tables where table_name not like '%$%'";

            foreach (Dictionary<string, object> record in Load(sql))
            {
                Table table = new Table();
                table.TableName = record["TABLE_NAME"].ToString();
                tables.Add(table);
            }

            sql = "select * from user_tab_columns where table_name not like '%$%'";

            foreach (Dictionary<string, object> record in Load(sql))
            {
                Dictionary<string, object> localRecord = record;

                // Each column row is attached to the table found by name. Rows whose table was not
                // loaded by the first query are skipped.
                Table table = tables.Find(t => t.TableName == localRecord["TABLE_NAME"].ToString());
                if (table != null)
                {
                    string columnName = Util.cStr(record["COLUMN_NAME"]);
                    bool nullable = Util.cBool(record["NULLABLE"]);
                    string dataType = Util.cStr(record["DATA_TYPE"]);

                    // A NUMBER column with DATA_SCALE 0 and a null DATA_PRECISION is reported as
                    // INTEGER instead. GetDbType then maps it to Int32 and GetFieldType maps it to
                    // Int64 rather than Decimal.
                    if (dataType == "NUMBER")
                    {
                        if (record["DATA_SCALE"] != DBNull.Value)
                            if (record["DATA_SCALE"].ToString() == "0")
                                if (record["DATA_PRECISION"] == DBNull.Value)
                                    dataType = "INTEGER";
                    }

                    Field field = new Field
                    {
                        ColumnName = columnName,
                        AllowDbNull = nullable,
                        DatabaseType = GetDbType(table.TableName, columnName, dataType),
                        FieldType = GetFieldType(table.TableName, columnName, dataType, nullable),
                        ProviderDataType = dataType
                    };


                    //http://forums.oracle.com/forums/thread.jspa?messageID=569555

                    if (field.FieldType == typeof(string))
                    {
                        // String lengths come from CHAR_LENGTH, a length in characters. A value of
                        // zero or below, as returned for types without a declared length, is
                        // replaced with int.MaxValue to mean unbounded.
                        field.Length = Util.cInt(record["CHAR_LENGTH"]);

                        if (field.Length <= 0)
                        {
                            field.Length = int.MaxValue;
                        }
                    }


                    table.Fields.Add(field);

                }
            }
            // Keys are marked only after every table has all its fields, since the marking looks
            // up columns on the loaded tables.
            MarkPrimaryKeys(tables);
            MarkForeignKeys(tables);

            return tables;
        }

        public override bool TableExists(string tableName)
        {
            // The name is upper-cased because user_tables stores unquoted identifiers in upper
            // case, and its quotes are doubled before it is placed in the literal. ExecuteScalar
            // yields null or DBNull when no row matches.
            string sql = String.Format("select table_name from user_tables where table_name like '{0}'",
                EscapeLiteral(tableName.ToUpper()));

            object result = ExecuteScalar(sql);

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return true;
        }

        public override bool StoredProcedureExists(string storedProcedureName)
        {
            // user_objects covers every object type the user owns, so any object with this name
            // counts as a match.
            string sql = String.Format("select 1 from user_objects where object_name like '{0}'",
                EscapeLiteral(storedProcedureName.ToUpper()));

            object result = ExecuteScalar(sql);

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return true;
        }

        public override DateTime GetDatabaseServerDate()
        {
            return Util.cDate(ExecuteScalar("SELECT SYSDATE FROM DUAL"));
        }

        public override bool DatabaseExists(string databaseName)
        {
            throw new NotSupportedException();
        }

        public override void CreateDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the db type.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="typeString">The type string.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            typeString = typeString.ToLower();

            // Type names with precision suffixes are collapsed to one key by prefix. For example,
            // "TIMESTAMP(6) WITH TIME ZONE" becomes "timestamp" and "INTERVAL DAY(2) TO SECOND(6)"
            // becomes "interval day to second".
            if (typeString.StartsWith("interval day"))
            {
                typeString = "interval day to second";

            }
            else if (typeString.StartsWith("interval year"))
            {
                typeString = "interval year to month";

            }
            else if (typeString.StartsWith("timestamp"))
            {
                typeString = "timestamp";
            }

            // Any type name not listed, such as xmltype, throws with the table and field names so
            // the failing column can be found.
            switch (typeString)
            {
                case "long":
                case "rowid":
                case "varchar2":
                    return DbType.AnsiString;
                case "char":
                    return DbType.AnsiStringFixedLength;
                case "nchar":
                    return DbType.StringFixedLength;
                case "nvarchar2":
                case "nclob":
                    return DbType.String;
                case "date":
                    return DbType.Date;
                case "timestamp":
                case "timestamp with local timezone":
                case "timestamp with timezone":
                    return DbType.DateTime;
                case "float":
                    return DbType.Double;
                case "integer":
                    return DbType.Int32;
                case "interval year to month":
                    return DbType.Int32;
                case "interval day to second":
                    return DbType.Object;
                case "long raw":
                case "raw":
                case "bfile":
                case "blob":
                    return DbType.Binary;
                case "number":
                    return DbType.Decimal;
                case "unsigned integer":
                    return DbType.UInt32;
                case "clob":
                    return DbType.Byte;
                default:
                    throw new Exception(String.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="typeString">The type string.</param>
        /// <param name="nullable">If set to <c>true</c> [nullable].</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            // Uses the same prefix collapsing as GetDbType so both methods accept the same type
            // names.
            typeString = typeString.ToLower();

            if (typeString.StartsWith("interval day"))
            {
                typeString = "interval day to second";
            }
            else if (typeString.StartsWith("interval year"))
            {
                typeString = "interval year to month";
            }
            else if (typeString.StartsWith("timestamp"))
            {
                typeString = "timestamp";
            }

            switch (typeString)
            {
                case "bfile":
                case "blob":
                case "long raw":
                case "raw":
                    return typeof(byte[]);
                case "char":
                case "clob":
                case "long":
                case "nchar":
                case "nclob":
                case "nvarchar2":
                case "rowid":
                case "varchar2":
                    return typeof(string);
                case "date":
                case "timestamp":
                case "timestamp with local timezone":
                case "timestamp with timezone":
                    // Value types become nullable when the column allows nulls. For example, a
                    // nullable DATE maps to DateTime?, while string and byte[] are returned as
                    // they are.
                    return nullable ? typeof(DateTime?) : typeof(DateTime);
                case "float":
                case "number":
                case "unsigned integer":
                    return nullable ? typeof(Decimal?) : typeof(Decimal);
                case "integer":
                    return nullable ? typeof(Int64?) : typeof(Int64);
                case "interval year to month":
                    return nullable ? typeof(Int32?) : typeof(Int32);
                case "interval day to second":
                    return nullable ? typeof(TimeSpan?) : typeof(TimeSpan);
                default:
                    throw new Exception(String.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
            }
        }

        /// <summary>
        /// Gets the row number should be appended to a select statement.
        /// </summary>
        /// <param name="maxRecords">The max records.</param>
        /// <returns></returns>
        public string GetRowNumberClause(long maxRecords)
        {
            // Gives a condition for the caller's WHERE clause. For example, 50 gives "ROWNUM <=
            // 50", which limits the rows before any ORDER BY in the same query is applied.
            return String.Format("ROWNUM <= {0}", maxRecords);
        }

        /// <summary>
        /// Gets the paging SQL.
        /// </summary>
        /// <param name="pagingParameters">The paging parameters.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public string GetPagingSql(PagingParameters pagingParameters)
        {
            // All three checks run before any SQL is built. A missing table name, or a page number
            // or size of zero or below, raises ArgumentException.
            if (String.IsNullOrEmpty(pagingParameters.TableName))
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

            sql.Append("SELECT ");

            sql.AppendLine((new AnsiPagingLogic()).GetPagingColumns(pagingParameters));
            sql.Append("FROM (SELECT ");


            // The column list from AnsiPagingLogic is split on commas and trimmed, so each column
            // can be prefixed with TEMP_TABLE in the middle query and listed bare in the inner
            // query.
            var cols = (new AnsiPagingLogic()).GetPagingColumns(pagingParameters).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < cols.Length; i++)
            {
                sql.AppendFormat("TEMP_TABLE.{0}", cols[i].Trim());

                if (i < cols.Length - 1)
                {
                    sql.Append(",");
                }
            }


            // ROWNUM is taken in the middle query over the already filtered and ordered inner
            // query, so the numbers follow the ORDER BY. The outer query then filters on that
            // alias, which a single-level ROWNUM test could not do for later pages.
            sql.Append(", ROWNUM AS ROWNUMBER FROM (");

            sql.Append("SELECT ");

            for (int i = 0; i < cols.Length; i++)
            {
                sql.Append(cols[i].Trim());

                if (i < cols.Length - 1)
                {
                    sql.Append(",");
                }
            }

            sql.AppendLine();
            sql.AppendFormat("FROM {0}", pagingParameters.TableName);


            if (!String.IsNullOrEmpty(pagingParameters.WhereClause))
            {
                sql.AppendFormat(" {0}", pagingParameters.WhereClause);
            }

            if (!String.IsNullOrEmpty(pagingParameters.OrderByClause))
            {
                sql.AppendFormat(" {0}", pagingParameters.OrderByClause);
            }

            // This closes both subqueries; the outer WHERE below filters on ROWNUMBER.
            sql.AppendLine(") TEMP_TABLE)");



            if (pagingParameters.PageNumber == 1)
            {
                // Page 1 with PageSize 10 keeps ROWNUMBER < 11, that is, rows 1 to 10.
                sql.AppendFormat("WHERE ROWNUMBER < {0}", (pagingParameters.PageSize + 1));
            }
            else
            {
                // For later pages, the range covers both ends. For example, PageSize 10 and
                // PageNumber 3 give min 10*2+1 = 21 and max 30.
                int min = pagingParameters.PageSize * (pagingParameters.PageNumber - 1) + 1;
                int max = pagingParameters.PageSize * pagingParameters.PageNumber;

                sql.AppendFormat("WHERE ROWNUMBER BETWEEN {0} AND {1}", min, max);
            }

            sql.AppendLine();

            return sql.ToString();
        }

        /// <summary>
        /// Return the SQL to start a batch of statements
        /// </summary>
        /// <returns></returns>
        protected override string GetStartBatchSql()
        {
            // With the "END;" from GetEndBatchSql this forms one anonymous PL/SQL block, which is
            // why batch-mode DDL is wrapped in EXECUTE IMMEDIATE.
            return "BEGIN";
        }


        /// <summary>
        /// Return the SQL to mark a batch as completed
        /// </summary>
        /// <returns></returns>
        protected override string GetEndBatchSql()
        {
            return "END;";
        }

        /// <summary>
        /// Attempts to pull the database name from the connection string
        /// </summary>
        /// <returns>Null if the database name could not be obtained</returns>
        public override string GetDatabaseNameFromConnectionString()
        {
            return null;
        }

        /// <summary>
        /// Returns a connection string that is designed to connect to specific database
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public override string BuildDatabaseSpecificConnectionString(string databaseName)
        {
            // The connection string is returned unchanged because this provider has no separate
            // database name to insert.
            return this.ConnectionString;
        }

        /// <summary>
        /// Gets the create trigger SQL.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="identityName">Name of the identity.</param>
        /// <returns></returns>
        private string GetCreateTriggerSql(string tableName, string identityName)
        {
            StringBuilder builder = new StringBuilder();
            if (IsBatchMode)
            {
                builder.Append("EXECUTE IMMEDIATE '");
            }
            // For table ORDERS and key ID this gives "CREATE OR REPLACE TRIGGER trgORDERS BEFORE
            // INSERT ON ORDERS FOR EACH ROW BEGIN SELECT SEQ_ORDERS.NEXTVAL INTO :NEW.ID FROM
            // DUAL; END;". CREATE OR REPLACE lets it run again over an existing trigger.
            builder.AppendFormat("CREATE OR REPLACE TRIGGER trg{0} ", tableName);
            builder.AppendFormat("BEFORE INSERT ON {0} ", tableName);
            builder.Append("FOR EACH ROW BEGIN ");
            // Every inserted row gets its key from the sequence before it is written, overwriting
            // any value supplied for that column.
            builder.AppendFormat("SELECT SEQ_{0}.NEXTVAL INTO :NEW.{1} FROM DUAL; ", tableName, identityName);
            builder.Append("END;");
            if (IsBatchMode)
            {
                builder.Append("';");
            }

            return builder.ToString();
        }

        protected override List<string> GetPrimaryKeyColumnsForTable(string tableName)
        {
            // Returns every column of the table's primary key constraint, in the order the view
            // returns them. GetPrimaryKeyName, by contrast, returns a single name and excludes
            // SEQ.
            const string SQL = @"SELECT COLUMN_NAME FROM all_cons_columns WHERE constraint_name = (
  SELECT constraint_name FROM all_constraints 
  WHERE UPPER(table_name) = UPPER('{0}') AND CONSTRAINT_TYPE = 'P')";

            List<System.Collections.Generic.Dictionary<string, object>> records = Load(String.Format(SQL, EscapeLiteral(tableName)));

            List<string> columns = new List<string>();

            foreach (var record in records)
            {
                columns.Add(record["COLUMN_NAME"].ToString());
            }

            return columns;
        }

        public List<Index> GetIndexesForTable(string tableName)
        {
            // The key column name is looked up first so its index entries can be excluded below.
            // It is an empty string when the table has no primary key.
            string primaryKey = GetPrimaryKeyName(tableName);

            const string SQL =
                @"SELECT a.INDEX_NAME,
	a.COLUMN_NAME,
	b.UNIQUENESS,
	a.DESCEND
FROM ALL_IND_COLUMNS a, 
	ALL_INDEXES b
WHERE a.INDEX_NAME=b.INDEX_NAME 
	AND a.TABLE_NAME = UPPER('{0}')
    AND a.COLUMN_NAME <> 'SEQ'
    AND a.INDEX_NAME <> 'SEQ'";

            List<Dictionary<string, object>> records = Load(String.Format(SQL, EscapeLiteral(tableName)));

            List<Index> tableIndexes = new List<Index>();

            foreach (Dictionary<string, object> record in records)
            {
                // Rows for the key column are dropped, so an index on the key alone disappears,
                // and a composite index that includes it keeps only its other columns.
                if (record["COLUMN_NAME"].ToString() == primaryKey)
                {
                    continue;
                }

                string indexName = record["INDEX_NAME"].ToString();
                // The query returns one row per index column, so rows are grouped by INDEX_NAME.
                // The first row of each index sets IsUnique, and later rows only add columns.
                Index index = tableIndexes.FirstOrDefault(o => o.IndexName == indexName);

                if (index == null)
                {
                    index = new Index();
                    index.IndexName = indexName;
                    index.IsUnique = (record["UNIQUENESS"].ToString() == "UNIQUE");

                    tableIndexes.Add(index);
                }

                IndexColumn column = new IndexColumn();
                column.ColumnName = record["COLUMN_NAME"].ToString();
                // DESCEND holds ASC or DESC for each index column, and only ASC counts as
                // ascending.
                column.IsAscending = (record["DESCEND"].ToString() == "ASC");
                index.IndexColumns.Add(column);
            }

            //Flag really simple indexes
            foreach (Index index in tableIndexes)
            {
                // An index left with exactly one column after the key filtering is flagged as a
                // column index.
                if (index.IndexColumns.Count == 1)
                {
                    index.IsColumnIndex = true;
                }
            }

            return tableIndexes;
        }

        private string GetPrimaryKeyName(string tableName)
        {
            const string SQL =
                @"SELECT column_name FROM all_cons_columns WHERE constraint_name = (
  SELECT constraint_name FROM all_constraints 
  WHERE UPPER(table_name) = UPPER('{0}') AND CONSTRAINT_TYPE = 'P') AND column_name <> 'SEQ'";

            List<Dictionary<string, object>> records = Load(String.Format(SQL, EscapeLiteral(tableName)));


            if (records.Count == 0)
            {
                return String.Empty;
            }

            // The dictionary key is checked in both cases because its casing depends on how Load
            // builds the record. Only the first row is used, so a composite key yields one of its
            // columns.
            if (records[0].ContainsKey("column_name"))
            {
                return records[0]["column_name"].ToString();
            }

            if (records[0].ContainsKey("COLUMN_NAME"))
            {
                return records[0]["COLUMN_NAME"].ToString();
            }

            return String.Empty;
        }

        public bool IndexExists(string tableName, string indexName)
        {
            // Only the index name is matched, without regard to case, across all of the user's
            // indexes; tableName is not part of the query.
            string sql =
                String.Format("select * from user_indexes where UPPER(index_name) = UPPER('{0}')", indexName.Replace("'", "''"));

            return RecordExists(sql);
        }

        public string GetCreateIndexSql(string tableName, Index index)
        {
            StringBuilder builder = new StringBuilder();

            // The SQL from IndexHelper is wrapped for batch mode in the same way as the other DDL
            // builders.
            if (IsBatchMode)
            {
                builder.Append("EXECUTE IMMEDIATE '");
            }

            builder.AppendFormat(IndexHelper.GetDefaultIndexSql(this, tableName, index));

            if (IsBatchMode)
            {
                builder.Append("';");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a SQL string literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string EscapeLiteral(string value)
        {
            // For example, O'Brien becomes O''Brien. A null value stays null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
