using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common; 
using System.Text;
using System.IO;
using System.Linq;
using System.ComponentModel;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using KellermanSoftware.NetDataAccessLayer.LoadWithChildren;
using KellermanSoftware.NetDataAccessLayer.Providers;



namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    /// <summary>
    /// Database provider for VistaDB 4.x databases
    /// </summary>
	public class VistaDb4Provider : BaseStoredProcedureProvider, IIdentity, ITopProvider, IPagingProvider, IIndexProvider
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public VistaDb4Provider() : base("VistaDB.4", "VistaDB.4", "VistaDB.Provider.VistaDBConnection", "VistaDB.Provider.VistaDBCommand")
        {
            // Set here because the property is sealed, so a derived class cannot replace how the
            // prefix is stored; every generated parameter name starts with "@".
            ParameterPrefix = "@";
        }

        /// <summary>
        /// Locking hint that returns uncommitted data
        /// </summary>
        public override string DirtyReadClause
        {
            // An empty clause means no locking hint is added to generated queries for this
            // provider.
            get { return string.Empty; }
        }

        /// <summary>
        /// User friendly provider name
        /// </summary>
        public override string FriendlyProviderName
        {
            get { return "VistaDb"; }
        }

        /// <summary>
        /// True because the database is stored in a file
        /// </summary>
        public override bool IsFileBasedDatabase
        {
            get { return true; }
        } 


        /// <summary>
        /// Get/Set the parameter prefix
        /// </summary>
        public override sealed string ParameterPrefix { get; set; }


        /// <summary>
        /// The name of the database
        /// </summary>
        public override string DatabaseName { get { return GetDatabaseNameFromConnectionString(); } }

        /// <summary>
        /// Get the server name
        /// </summary>
        /// <returns></returns>
        public override string GetServerNameFromConnectionString()
        {
            // A file-based database has no server part in its connection string, so callers must
            // accept null here.
            return null;
        }

        /// <summary>
        /// Gets the top clause
        /// </summary>
        /// <param name="maxRecords"></param>
        /// <returns></returns>
        public string GetTopClause(long maxRecords)
        {
            // A T-SQL style prefix placed right after SELECT, for example maxRecords 50 gives "TOP
            // 50". The value is formatted as given, with no check for zero or negative.
            return string.Format("TOP {0}", maxRecords);
        }

        /// <summary>
        /// VistaDB does not support all the date types supported by SQL Server.
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            // A null dbType falls through the switch to the NotSupportedException below, as does
            // any DbType not listed.
            if (dbType != null)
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

                    // Date is stored as SmallDateTime, and Decimal and Currency share one type. A
                    // column read back by GetDbType may not return the DbType it was created with.
                    case DbType.Date:
                        return "SmallDateTime";

                    case DbType.Currency:
                    case DbType.Decimal:
                        return "Decimal";

                    // Single maps to Real and Double maps to Float. GetDbType reverses this
                    // pairing, so a round trip keeps the same DbType.
                    case DbType.Single:
                        return "Real";

                    case DbType.Binary:
                        return "Image";

                    case DbType.StringFixedLength:
                        return "NChar";

                    // isLongText picks the unbounded text type; otherwise the caller supplies a
                    // length for the variable-length type.
                    case DbType.String:
                        return isLongText ? "NTEXT" : "NVarChar";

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

            throw new NotSupportedException(string.Format("DbType {0} is not supported by this provider.", dbType));
        }


        /// <summary>
        /// Creates the table SQL which will be included in the CreateTable method. Identity and Sequence are not supported.
        /// </summary>
        /// <returns></returns>
        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            // Assumes the table has a single primary key. Tables with a composite key go through
            // GetCreateTableSqlWithCompositeKey instead.
            var primaryKey = table.PrimaryKey;

            // Sequence keys are also emitted as IDENTITY(1, 1), because this provider throws for
            // every sequence method.
            bool isIdentity = primaryKey.KeyType == PrimaryKeyType.Identity ||
                              primaryKey.KeyType == PrimaryKeyType.Sequence;

            string dbType = GetDatabaseTypeForDbType(primaryKey.DatabaseType, primaryKey.IsLongText);

            string length = null;

            //We can specify a length for these two
            if (primaryKey.DatabaseType == DbType.AnsiString || primaryKey.DatabaseType == DbType.String)
                length = string.Format("({0})", primaryKey.Length ?? 255);

            StringBuilder sbOutput = new StringBuilder();

            sbOutput.AppendFormat("CREATE TABLE {0} ({1} {2}{3} NOT NULL ",
                                  table.GetFullTableName(this), primaryKey.ColumnName, dbType,
                                  length);

            //primary key
            if (isIdentity)
                sbOutput.Append("IDENTITY(1, 1) ");

            sbOutput.Append("PRIMARY KEY");

            // The comma is needed only when other columns follow the key. With a single field,
            // AddOtherFieldsThanPrimaryKey is expected to append nothing.
            if (table.Fields.Count > 1)
                sbOutput.AppendLine(",");

            // Column definitions must be appended before the foreign key constraints so that the
            // constraints can refer to them.
            AddOtherFieldsThanPrimaryKey(sbOutput, table);

            AddForeignKeyConstraints(sbOutput, table);

            // Closes the column list opened in the CREATE TABLE format string.
            sbOutput.AppendLine(");");

            return new List<string> { sbOutput.ToString() };
        }

        /// <summary>
        /// Creates the table SQL which will be included in the CreateTable method for tables with a composite key
        /// </summary>
        /// <returns></returns>
        public override List<string> GetCreateTableSqlWithCompositeKey(Table table)
        {
            StringBuilder sbOutput = new StringBuilder();

            sbOutput.AppendFormat("CREATE TABLE {0} (",
                                  table.GetFullTableName(this));

            AddOtherFieldsThanPrimaryKey(sbOutput, table);

            // Foreign key and other constraints go after all column definitions and before the
            // primary key constraint.
            AddConstraints(sbOutput, table);

            sbOutput.AppendLine(",");

            // The constraint is named from the bare table name, for example table Order gives
            // [PK_Order].
            sbOutput.AppendFormat("CONSTRAINT [PK_{0}] ", table.TableName);
            sbOutput.AppendLine("PRIMARY KEY (");

            // Key columns are listed in CompositeKeys order with a comma after every column but
            // the last. This order becomes the order of the key.
            for (int i = 0; i < table.CompositeKeys.Count; i++)
            {
                sbOutput.AppendFormat("[{0}] ASC", table.CompositeKeys[i].ColumnName);

                if (i < table.CompositeKeys.Count - 1)
                    sbOutput.Append(",");

                sbOutput.AppendLine();
            }

            // The first parenthesis closes the key column list; the second closes the CREATE TABLE
            // column list.
            sbOutput.AppendLine("))");

            return new List<string> { sbOutput.ToString() };
        }

        /// <summary>
        /// Gets the SQL to create a column
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            StringBuilder sbReturn = new StringBuilder();
            // The type name is bracketed, not the column name, so a column name containing spaces
            // or reserved words is emitted as it stands.
            sbReturn.AppendFormat("{0} [{1}]", column.ColumnName, GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText));

            // Any non-null Length is appended, whatever the type, for example "Name
            // [NVarChar](100)".
            if (column.Length != null)
                sbReturn.AppendFormat("({0})", column.Length);

            // Key columns are always written NOT NULL, even when AllowDbNull is true, because a
            // key column cannot hold null.
            if (outputNullClause && (!column.AllowDbNull || column.IsPrimaryKey || column.IsCompositeKey))
                sbReturn.Append(" NOT NULL");

            if (column.Unique)
                sbReturn.Append(" UNIQUE");

            return sbReturn.ToString();
        }


        /// <summary>
        /// drop table
        /// </summary>
        public override string GetDropTableSql(string tableName)
        {
            return "DROP TABLE " + tableName;
        }


        /// <summary>
        /// truncate table
        /// </summary>
        public override string GetTruncateSql(string tableName)
        {
            return "TRUNCATE TABLE " + tableName;
        }

        /// <summary>
        /// The date time on the database server
        /// </summary>
        /// <returns></returns>
        public override DateTime GetDatabaseServerDate()
        {
            OpenConnection();
            // The connection is opened first because ExecuteScalar runs on the provider's
            // connection. The date comes from the engine's clock, not the local clock.
            return Util.cDate(ExecuteScalar("SELECT GETDATE()"));
        }

        /// <summary>
        /// Escapes single quotes so a value can be used inside a SQL string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeLiteral(string value)
        {
            // Doubling each single quote keeps the value inside the literal, for example O'Neil
            // becomes O''Neil. A null value stays null and is then formatted as an empty name.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// See if the table exists
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override bool TableExists(string tableName)
        {
            // Table names are matched by name only, against rows of [database schema] with typeid
            // 1. The same typeid is used in GetDatabaseTables and GetConstraintTableName.
            string sql =
                string.Format("select 1 from [database schema] where typeid = 1 and name='{0}'", EscapeLiteral(tableName));

            object o = ExecuteScalar(sql);

            // When no row matches, ExecuteScalar yields null, so any returned value means the
            // object exists.
            return (o != null && o != DBNull.Value);
        }

        /// <summary>
        /// See if a stored procedure exists
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <returns></returns>
        public override bool StoredProcedureExists(string storedProcedureName)
        {
            string sql =
                string.Format("select 1 from [database schema] where typeid = 14 and name='{0}'",
                              EscapeLiteral(storedProcedureName));

            object o = ExecuteScalar(sql);

            return (o != null && o != DBNull.Value);
        }

        /// <summary>
        /// The databases for this connection
        /// </summary>
        /// <returns></returns>
        public override List<string> GetDatabases()
        {
            // A file-based database has no catalog of other databases, so the list is always
            // empty.
            List<string> databaseNames = new List<string>();

            return databaseNames;
        }

        /// <summary>
        /// Return the SQL that will return the identity
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetIdentitySql(string tableName)
        {
            // @@IDENTITY is the last identity value created on this connection for any table, so
            // tableName is not used. It must run on the same connection as the insert.
            return "SELECT @@IDENTITY";
        }

        /// <summary>
        /// Executes scalar and returns the identity
        /// </summary>
        /// <returns></returns>
        public object GetIdentity(string tableName)
        {
            return ExecuteScalar(GetIdentitySql(tableName));
        }


        /// <summary>
        /// get the tables and columns in this database
        /// </summary>
        /// <returns></returns>
        public override List<Table> GetDatabaseTables()
        {
            OpenConnection();

            List<Table> tables = new List<Table>();


            //Foreign keys are supported seperate in the GetAllForeignKeyConstraints() method


            //Get tables
            string sql =
                "select * from [database schema] where typeid = 1";


            DataTable dt = new DataTable();

            // Fills only table names. Columns come from the connection's schema collection below,
            // and foreign keys come from GetAllForeignKeyConstraints.
            FillDataTable(dt, sql);

            foreach (DataRow row in dt.Rows)
            {
                Table table = new Table();
                table.TableName = row["name"].ToString().Trim();
                tables.Add(table);
            }

            //Load columns 
            DataTable dtColumns = ((DbConnection)Connection).GetSchema("COLUMNS");

            foreach (DataRow row in dtColumns.Rows)
            {
                foreach (Table table in tables)
                {
                    // Table names are matched by exact, case-sensitive comparison against the
                    // trimmed names read above. Columns of tables not in the list are skipped.
                    if (table.TableName == row["TABLE_NAME"].ToString())
                    {
                        Field field = new Field();

                        field.ColumnName = Util.cStr(row["COLUMN_NAME"]);
                        field.AllowDbNull = Util.cBool(row["IS_NULLABLE"]);
                        field.Caption = Util.cStr(row["COLUMN_CAPTION"]);
                        field.DatabaseType = GetDbType(table.TableName, field.ColumnName, Util.cStr(row["DATA_TYPE"]));
                        // The DbType and the CLR type are derived separately from the same
                        // DATA_TYPE text. An unknown type name throws from either method and stops
                        // the whole load.
                        field.FieldType = GetFieldType(table.TableName, field.ColumnName, Util.cStr(row["DATA_TYPE"]), field.AllowDbNull);
                        field.ProviderDataType = Util.cStr(row["DATA_TYPE"]);

                        string defaultValue = Util.cStr(row["COLUMN_DEFAULT"]);

                        if (!string.IsNullOrEmpty(defaultValue))
                            field.DefaultValue = defaultValue;

                        if (field.FieldType == typeof(string))
                        {
                            // A maximum length of zero or less is treated as unbounded and stored
                            // as int.MaxValue, for example for text columns.
                            field.Length = Util.cInt(row["CHARACTER_MAXIMUM_LENGTH"]);

                            if (field.Length <= 0)
                            {
                                field.Length = int.MaxValue;
                            }
                        }

                        field.IsPrimaryKey = Util.cBool(row["PRIMARY_KEY"]);

                        table.Fields.Add(field);
                        // Each schema row belongs to at most one table, so the search stops at the
                        // first match.
                        break;
                    }
                }
            }

            // Must run before MarkPrimaryKeys, so that tables with several key columns are seen as
            // composite and not as having one primary key.
            MarkCompositeKeysAsCompositeKeys(tables);
            MarkPrimaryKeys(tables);
            MarkForeignKeys(tables);


            return tables;
        }

        private static void MarkCompositeKeysAsCompositeKeys(List<Table> tables)
        {

            foreach (Table table in tables)
            {
                // A table with two or more key columns moves all of them from IsPrimaryKey to
                // IsCompositeKey. A table with exactly one key column is left unchanged.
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


        public override bool DatabaseExists(string filePath)
        {
            // A database is the file itself, so existence is only a file check. An empty or
            // invalid path returns false.
            return File.Exists(filePath);
        }


        /// <summary>
        /// Creates the database
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public override void CreateDatabase(string filePath)
        {
            // GetDirectoryName returns an empty string for a bare file name, and then the file is
            // created relative to the working directory with no folder created.
            string directory = Path.GetDirectoryName(filePath);

            if (!string.IsNullOrEmpty(directory))
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }

            // The connection is never opened. Per the comment below, opening it against a file
            // that does not exist yet would fail.
            using (IDbConnection conn = CreateConnection())
            {
                using (IDbCommand comm = conn.CreateCommand())
                {
                    comm.CommandText =
                        String.Format("CREATE DATABASE '{0}', PAGE SIZE 4, LCID 1033, CASE SENSITIVE FALSE;",
                                      EscapeLiteral(filePath));

                    //The database must not exist when the conenction is opened or it fails
                    comm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Database change not supported by VistaDb
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the DbType for a string text
        /// </summary>
        /// <param name="typeString"></param>
        /// <returns></returns>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            //handles common sql server types


            typeString = typeString.ToLower();

            switch (typeString)
            {
                case "bit":
                    return DbType.Boolean;

                // varchar and text read back as AnsiString, while nvarchar and ntext read back as
                // String.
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

                case "money":
                case "smallmoney":
                case "decimal":
                    return DbType.Decimal;


                case "float":
                    return DbType.Double;

                case "real":
                    return DbType.Single;

                case "varbinary":
                case "image":
                    return DbType.Binary;

                case "tinyint":
                case "smallint":
                    return DbType.Int16;

                case "int":
                    return DbType.Int32;

                case "bigint":
                    return DbType.Int64;

                case "uniqueidentifier":
                    return DbType.Guid;

                // timestamp is read as a 64-bit integer, the same as bigint.
                case "timestamp":
                    return DbType.Int64;




            }

            string msg =
                string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName);

            throw new Exception(msg);

        }


        /// <summary>
        /// Gets the column type for a table field
        /// </summary>
        /// <param name="typeString"></param>
        /// <returns></returns>
        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            // This must stay in step with GetDbType. A type name listed in one method but not the
            // other throws from GetDatabaseTables.
            typeString = typeString.ToLower();

            switch (typeString)
            {
                case "smallint":
                    return nullable ? typeof(Int16?) : typeof(Int16);

                case "int":
                    return nullable ? typeof(Int32?) : typeof(Int32);

                case "bigint":
                    return nullable ? typeof(Int64?) : typeof(Int64);

                case "uniqueidentifier":
                    return nullable ? typeof(Guid?) : typeof(Guid);

                case "tinyint":
                    return nullable ? typeof(byte?) : typeof(byte);

                case "bit":
                    return nullable ? typeof(bool?) : typeof(bool);

                case "char":
                case "nvarchar":
                case "varchar":
                case "text":
                case "ntext":
                case "nchar":
                    // These types are loaded as string, so GetDatabaseTables gives them a Length.
                    return typeof(string);

                case "datetime":
                case "smalldatetime":
                    return nullable ? typeof(DateTime?) : typeof(DateTime);


                case "money":
                case "smallmoney":
                case "decimal":
                    return nullable ? typeof(decimal?) : typeof(decimal);


                case "float":
                case "real":
                    return nullable ? typeof(double?) : typeof(double);

                case "timestamp":
                    return nullable ? typeof(long?) : typeof(long);

                case "varbinary":
                case "image":
                    // byte[] is a reference type, so nullability does not change the result.
                    return typeof(byte[]);
            }


            string msg =
                string.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName);

            throw new Exception(msg);

        }

        /// <summary>
        /// Gets all the foreign key constraints for this database
        /// </summary>
        /// <returns></returns>
        public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints()
        {
            var fkAll = new List<ForeignKeyConstraint>();

            //Dont know how to query this in VistaDb so use the helper method
            var relationships = GetRelationships();


            //Now we have the relationship shell - get the rest
            foreach (var relationship in relationships)
            {
                var fk = new ForeignKeyConstraint();

                fk.ConstraintName = relationship["ConstraintName"].ToString().Trim();
                fk.ColumnName = relationship["ColumnName"].ToString().Trim();
                // Each id lookup throws SqlException when nothing matches, so one unresolved id
                // aborts the whole list.
                fk.TableName = GetConstraintTableName(Convert.ToInt32(relationship["TableId"])).Trim();
                fk.ParentTableName = GetConstraintTableName(Convert.ToInt32(relationship["ParentTableId"])).Trim();
                fk.ParentColumnName = GetConstraintParentColumn(Convert.ToInt32(relationship["ParentTableId"])).Trim();

                // The low byte holds the update action and the next byte holds the delete action.
                // For example 257, which is 256 + 1, gives a cascading update and a cascading
                // delete.
                FillConstraintActions(fk, Convert.ToInt32(relationship["Actions"]));
                fkAll.Add(fk);

            }

            return fkAll;
        }

        /// <summary>
        /// Fill the iEnumerable with the Delete/Update actions.  Note this only gets the first 2 values in each byte.  Vista supports 3 in rare instances.
        /// </summary>
        /// <param name="foreignKeyConstraint"></param>
        /// <param name="actions"></param>
        private void FillConstraintActions(ForeignKeyConstraint foreignKeyConstraint, int actions)
        {
            //cccc          dddd
            //00 first byte supports up to 3 for update actions, but not used
            //0100 = cascase
            //1000 = set null
            //1100=set default
            //0101 = no action

            //0000 0000  0000 0000
            //0000 0001  0000 0000 = cascade
            //0000 0010  0000 0000 = setnull
            //0000 0011  0000 0000 = set default
            //0000 0000  0000 0001 = nothing


            foreignKeyConstraint.UpdateAction = ForeignKeyAction.NoAction;
            // Both actions start as NoAction, so a zero value or any unmatched bits leave
            // NoAction.
            foreignKeyConstraint.DeleteAction = ForeignKeyAction.NoAction;

            // Both bits of each action are compared, so 3 is read as SetDefault.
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


            if ((actions & 768) == 256)
            {
                foreignKeyConstraint.DeleteAction = ForeignKeyAction.Cascade;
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
                return;
            }

        }

        /// <summary>
        /// Get the name of the constraint table name
        /// </summary>
        /// <param name="tableId"></param>
        /// <returns></returns>
        private string GetConstraintTableName(int tableId)
        {
            string sql = "select name as TableName\r\nfrom [database schema] \r\nwhere typeId = 1\r\nand objectid = @TableId";


            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("TableId", tableId);

            // The id is bound as a parameter, so it is not placed in the SQL text. Only the first
            // matching row is used.
            var list = Load(sql, parms);

            if (!list.Any())
                throw new SqlException("Cannot get table name for id " + tableId.ToString());

            return list.First()["TableName"].ToString();
        }

        /// <summary>
        /// Get the name of the constraint parent column name
        /// </summary>
        /// <param name="parentTableId"></param>
        /// <returns></returns>
        private string GetConstraintParentColumn(int parentTableId)
        {
            // options=12 narrows the match among rows whose foreignReference is the parent table
            // id. The first row returned is taken as the parent column.
            string sql = "select scriptValue as ParentColumnName\r\nfrom [database schema] \r\nwhere typeId = 2\r\nand foreignReference = @ParentTableId\r\nand options=12";


            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("ParentTableId", parentTableId);

            var list = Load(sql, parms);

            if (!list.Any())
                throw new SqlException("Cannot get parent column name for id " + parentTableId.ToString());

            return list.First()["ParentColumnName"].ToString();
        }


        /// <summary>
        /// Get list of foreign key shells that we will expand on in GetAllForeignKeyConstraints
        /// </summary>
        /// <returns></returns>
        private List<Dictionary<string, object>> GetRelationships()
        {
            // Columns are aliased to the dictionary keys read by GetAllForeignKeyConstraints. A
            // renamed alias there must be renamed here.
            string sql = "select name as ConstraintName,\r\nreference as ParentTableId,\r\nforeignReference as TableId,\r\nscriptValue as ColumnName,\r\noptions as Actions\r\nfrom [database schema] \r\nwhere typeid =7";

            return Load(sql);
        }


        /// <summary>
        /// Sequence not supported
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetCreateSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Trigger not supported
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetCreateTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sequence not supported
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetDropSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Trigger not supported
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetDropTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets SQL for paging
        /// </summary>
        /// <param name="pagingParameters"></param>
        /// <returns></returns>
        public string GetPagingSql(PagingParameters pagingParameters)
        {
            // Paging uses the provider-neutral ANSI builder, which takes no provider-specific
            // settings.
            return new AnsiPagingLogic().BuildPagingSql(pagingParameters);
        }

        /// <summary>
        /// Get the database name from the connection string
        /// </summary>
        /// <returns></returns>
        public override string GetDatabaseNameFromConnectionString()
        {
            if (String.IsNullOrEmpty(ConnectionString))
                return null;

            // The key is found case-insensitively, but the offset is taken on the original string.
            // Both strings have the same length, so for "data source='C:\x.vdb4';" the value is
            // C:\x.vdb4.
            int startIndex = ConnectionString.ToUpper().IndexOf("Data Source=".ToUpper());

            if (startIndex != -1)
            {
                string[] segments =
                    ConnectionString.Substring(startIndex + "Data Source=".Length).Split(new[]
                                                                    {
                                                                        ';'
                                                                    });

                // Split always returns at least one element, so the value runs up to the first ';'
                // and has single quotes trimmed from both ends.
                if (segments.Length >= 1)
                    return segments[0].Trim(new[] { '\'' });

            }

            return null;
        }




        /// <summary>
        /// Vista doesn't have different logins mapped to a database.  Therefore it doesn't change the connection string at all.
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public override string BuildDatabaseSpecificConnectionString(string databaseName)
        {
            return ConnectionString;
        }


        /// <summary>
        /// Get the indexes for a table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<Index> GetIndexesForTable(string tableName)
        {
            // Index reading is delegated to a shared helper that uses the provider's current
            // connection.
            return IndexHelper.GetIndexesForTable(this.Connection, tableName);
        }


        /// <summary>
        /// See if an index exists
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public bool IndexExists(string tableName, string indexName)
        {
            // Index names are matched without regard to tableName, so a same-named index on
            // another table also counts as existing.
            string sql =
                string.Format("select 1 from [database schema] where typeid = 2 and name='{0}'",
                              EscapeLiteral(indexName));

            object o = ExecuteScalar(sql);

            return (o != null && o != DBNull.Value);
        }

        /// <summary>
        /// Build SQL script for index
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetCreateIndexSql(string tableName, Index index)
        {
            return IndexHelper.GetDefaultIndexSql(this, tableName, index);
        }
    }
}
