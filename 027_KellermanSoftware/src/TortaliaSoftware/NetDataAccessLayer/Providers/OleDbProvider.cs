using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using KellermanSoftware.Common;



namespace TortaliaSoftware.NetDataAccessLayer.Providers
{

    public class OleDbProvider : BaseStoredProcedureProvider
    {
        #region Constructor
        /// <summary>
        /// Constructor passes provider name to base class.
        /// </summary>
        public OleDbProvider() :
            base("System.Data.OleDb", "System.Data",
                      "System.Data.OleDb.OleDbConnection", "System.Data.OleDb.OleDbCommand")
        {
            ParameterPrefix = "@";
        }

        #endregion

        #region Properties

        /// <summary>
        /// The clause used for dirty reads, not used by this provider
        /// </summary>
        public override string DirtyReadClause
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// File based database like Snaman or HSQL
        /// </summary>
        public override bool IsFileBasedDatabase
        {
            get { return false; }
        }

        /// <summary>
        /// The friendly name of the provider
        /// </summary>
        public override string FriendlyProviderName
        {
            get { return "OleDb"; }
        }

        /// <summary>
        /// What prefix is used on parameter names
        /// </summary>
        public override sealed string ParameterPrefix { get; set; }

        #endregion

        #region Wrap

        /// <summary>
        /// Wrap the table or field name
        /// </summary>
        /// <param name="tableNameOrFieldName"></param>
        /// <returns></returns>
        public override string Wrap(string tableNameOrFieldName)
        {
            return tableNameOrFieldName;
        }

        #endregion

        #region GetDatabaseTypeForDbType

        /// <summary>
        /// Get the underlying database type that corresponds to the generic datatype
        /// </summary>
        /// <param name="dbType"></param>
        /// <param name="isLongText">Set this to true if you want to return a variable type that is unbounded</param>
        /// <returns></returns>
        public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region GetCreateTableSqlWithPrimaryKey

        /// <summary>
        /// Get the SQL to create a table with a defined primary key
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            throw new NotSupportedException();
            


        }

        #endregion

        #region GetCreateTableSqlWithCompositeKey

        /// <summary>
        /// Get the SQL to create a table with a defined primary key
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override List<string> GetCreateTableSqlWithCompositeKey(Table table)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region GetColumnDefinitionSql

        /// <summary>
        /// Gets the column definition for this column
        /// </summary>
        /// <param name="column"></param>
        /// <param name="outputNullClause"></param>
        /// <returns></returns>
        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region GetDropTableSql

        /// <summary>
        /// Return the SQL to drop a table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetDropTableSql(string tableName)
        {
            return "drop table " + tableName;

        }

        #endregion

        #region GetTruncateSql

        /// <summary>
        /// Returns the SQL to truncate a table
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetTruncateSql(string tableName)
        {
            return "delete from " + tableName;
        }
        
        #endregion

        #region GetDatabaseServerDate

        /// <summary>
        /// Get the current date from the database server
        /// </summary>
        /// <returns></returns>
        public override DateTime GetDatabaseServerDate()
        {
            OpenConnection();
            String sql = "SELECT Now()";
            // Now() is run on the server, so this gives the database clock rather than the local
            // one. It opens the connection first because ExecuteScalar needs it.
            return Util.cDate(ExecuteScalar(sql));
        }
        
        #endregion

        #region TableExists

        /// <summary>
        /// Returns true if the table exists
        /// </summary>
        /// <param name="tableName"></param>
        public override bool TableExists(string tableName)
        {
            OpenConnection();

            // The restriction array is catalog, schema, table and column, so only the table name
            // filters. A table with no columns counts as missing.
            return ((DbConnection)Connection).GetSchema("Columns", new[] { null, null, tableName, null }).Rows.Count > 0;
        }

        #endregion

        #region StoredProcedureExists

        /// <summary>
        /// Does a stored procedure exist
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <returns></returns>
        public override bool StoredProcedureExists(string storedProcedureName)
        {
            throw new NotSupportedException();
        }  

        #endregion

        #region GetDatabases

        /// <summary>
        /// Returns a list of databases/catalogs on the current connection string
        /// </summary>
        /// <returns></returns>
        public override List<string> GetDatabases()
        {
            // This always returns an empty list because catalogs are not listed for this driver.
            List<string> databases = new List<string>();
            return databases;
        }

        #endregion

        #region GetDatabaseTables

        /// <summary>
        /// Get all of the tables and fields for the current database.  
        /// Does not return view
        /// </summary>
        public override List<Table> GetDatabaseTables()
        {
            OpenConnection();
            List<Table> tables = new List<Table>();

            foreach (DataRow row in ((DbConnection)Connection).GetSchema("Tables").Rows)
            {
                // Only rows whose type is exactly "TABLE" are kept, so views and system tables are
                // skipped.
                if (row["TABLE_TYPE"].ToString() != "TABLE")
                    continue;

                Table table = new Table();
                table.TableName = row["TABLE_NAME"].ToString();
                tables.Add(table);
            }


            // All columns are read in one call and matched by name to the tables collected above.
            // Columns of skipped tables are dropped.
            foreach (DataRow row in ((DbConnection)Connection).GetSchema("Columns").Rows)
            {
                foreach (Table table in tables)
                {
                    if (table.TableName == row["TABLE_NAME"].ToString())
                    {
                        Field column = new Field();
                        column.ColumnName = Util.cStr(row["COLUMN_NAME"]);
                        column.AllowDbNull = Util.cBool(row["IS_NULLABLE"]);
                        
                        // The same DATA_TYPE string feeds both mappings. The two switches list
                        // the same names, so a type known to one is also known to the other.
                        column.DatabaseType = GetDbType(table.TableName, column.ColumnName, Util.cStr(row["DATA_TYPE"]));
                        
                        column.FieldType = GetFieldType(table.TableName, column.ColumnName,
                                                        Util.cStr(row["DATA_TYPE"]),
                                                        column.AllowDbNull);

                        column.ProviderDataType = Util.cStr(row["DATA_TYPE"]);

                        string defaultValue = Util.cStr(row["COLUMN_DEFAULT"]);
                        // An empty default is treated as no default.
                        if(!String.IsNullOrEmpty(defaultValue))
                            column.DefaultValue = defaultValue;



                        if (column.FieldType == typeof(string))
                        {
                            column.Length = Util.cInt(row["CHARACTER_MAXIMUM_LENGTH"]);

                            // A length of zero or less is taken as unbounded text, so it becomes
                            // int.MaxValue.
                            if (column.Length <= 0)
                                column.Length = int.MaxValue;


                        }


                        table.Fields.Add(column);
                        // The column goes only to the first table whose name matches, then the
                        // search stops.
                        break;
                    }
                }


            }


            // Primary and foreign keys are marked after all fields are loaded, because they refer
            // to fields by table.
            MarkPrimaryKeys(tables);
            MarkForeignKeys(tables);


            return tables;

        }

        #endregion

        #region DatabaseExists

        /// <summary>
        /// Does this database exist.  For file databases just pass a file name
        /// </summary>
        /// <returns></returns>
        public override bool DatabaseExists(string filePath)
        {
            // Only local files count, so a server database name returns false.
            if (File.Exists(filePath))
                return true;

            return false;
            
        }

        #endregion

        #region CreateDatabase

        /// <summary>
        /// Create a database.  For file databases pass in the file name
        /// </summary>
        /// <param name="filePath"></param>
        public override void CreateDatabase(string filePath)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region ChangeDatabase

        /// <summary>
        /// Change the current connection string to use a new database
        /// </summary>
        /// <param name="databaseName"></param>
        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region GetDbType

        /// <summary>
        /// Return the DbType for a given column
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <param name="typeString"></param>
        /// <returns></returns>
        public override DbType GetDbType(string tableName, string fieldName, string typeString)
        {
            // The type string is lowered before matching. A null string throws here.
            typeString = typeString.ToLower();
            switch (typeString)
            {
                // tinyint is Int16 here but sbyte in GetFieldType. Unsigned tinyint is UInt16 here
                // but byte there.
                case "smallint":
                case "tinyint":
                case "i2":
                case "i1":
                    return DbType.Int16;
                case "unsignedsmallint":
                case "unsignedtinyint":
                case "ui2":
                    return DbType.UInt16;
                case "i4":
                    return DbType.Int32;
                case "unsignedint":
                case "ui4":
                    return DbType.UInt32;
                case "bigint":
                // integer maps to Int64 here, while GetFieldType maps it to int, so the DbType is
                // wider than the CLR type.
                case "integer":
                case "i8":
                    return DbType.Int64;
                case "unsignedbigint":
                case "ui8":
                    return DbType.UInt64;
                case "binary":
                case "varbinary":
                case "longvarbinary":
                case "bytes":
                    return DbType.Binary;
                case "boolean":
                case "bool":

                    return DbType.Boolean;
                case "varchar":
                case "longvarchar":
                case "str":
                    return DbType.AnsiString;
                case "char":
                    return DbType.AnsiStringFixedLength;
                case "varwchar":
                case "longvarwchar":
                case "bstr":
                case "wstr":
                    return DbType.String;
                case "wchar":
                    return DbType.StringFixedLength;

                case "currency":
                case "decimal":
                case "numeric":
                case "varnumeric":
                case "cy":
                    return DbType.Decimal;
                case "date":
                case "dbdate":
                case "dbtimestamp":
                case "filetime":
                    return DbType.DateTime;
                case "dbtime":
                    return DbType.Time;
                case "double":
                case "r8":
                    return DbType.Double;
                case "single":
                case "r4":
                    return DbType.Single;
                case "guid":
                    return DbType.Guid;


            }


            throw new Exception(String.Format("Unknown Column Type {0} for field {1} in table {2}", typeString,
                                              fieldName, tableName));
        }

        #endregion

        #region GetFieldType

        /// <summary>
        /// Return the field type for a given column
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <param name="typeString"></param>
        /// <param name="nullable"></param>
        /// <returns></returns>
        public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable)
        {
            typeString = typeString.ToLower();
            switch (typeString)
            {
                case "unsignedsmallint":
                case "ui2":
                    return nullable ? typeof(UInt16?) : typeof(UInt16);
                case "smallint":
                case "i2":
                    return nullable ? typeof(Int16?) : typeof(Int16);
                case "integer":
                case "i4":
                    return nullable ? typeof(int?) : typeof(int);
                case "unsignedint":
                case "ui4":
                    return nullable ? typeof(UInt32?) : typeof(UInt32);
                case "bigint":
                case "i8":
                    return nullable ? typeof(Int64?) : typeof(Int64);
                case "unsignedbigint":
                case "ui8":
                    return nullable ? typeof(UInt64?) : typeof(UInt64);
                case "unsignedtinyint":
                case "i1":
                    return nullable ? typeof(byte?) : typeof(byte);
                // tinyint is treated as signed and unsignedtinyint as unsigned, so the plain name
                // maps to sbyte.
                case "tinyint":
                    return nullable ? typeof(sbyte?) : typeof(sbyte);
                // binary gives a byte array here, matching Binary in GetDbType for the same name.
                case "binary":
                case "longvarbinary":
                case "varbinary":
                case "bytes":
                    // Byte arrays and strings are reference types, so the nullable flag does not
                    // change them.
                    return typeof(byte[]);

                case "boolean":
                case "bool":
                    return nullable ? typeof(bool?) : typeof(bool);
                case "bstr":
                case "char":
                case "longvarchar":
                case "longvarwchar":
                case "varchar":
                case "varwchar":
                case "wchar":
                case "wstr":
                case "str":
                    return typeof(string);
                    
                case "currency":
                case "decimal":
                case "numeric":
                case "varnumeric":
                case "cy":
                    return nullable ? typeof(decimal?) : typeof(decimal);
                    
                case "date":
                case "dbdate":
                case "dbtimestamp":
                case "filetime":
                    return nullable ? typeof(DateTime?) : typeof(DateTime);
                

                    
                // dbtime is the only type mapped to TimeSpan. Date and timestamp types map to
                // DateTime.
                case "dbtime":
                    return nullable ? typeof(TimeSpan?) : typeof(TimeSpan);

                case "double":
                case "r8":
                    return nullable ? typeof(double?) : typeof(double);
                    
                case "guid":
                    return nullable ? typeof(Guid?) : typeof(Guid);


                case "single":
                case "r4":
                    return nullable ? typeof(float?) : typeof(float);



            }


            throw new Exception(String.Format("Unknown Column Type {0} for field {1} in table {2}", typeString,
                                              fieldName, tableName));
        }

        #endregion

        #region GetAllForeignKeyConstraints

        /// <summary>
        /// Get all of the foreign key constraints for the entire database
        /// </summary>
        /// <returns></returns>
        public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region SequenceTriggerSupport

        /// <summary>
        /// Generate SQL to create a sequence.  This makes the field auto-increment/identity
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetCreateSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Generate sql to create a trigger.  This makes the field auto-increment/identity
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetCreateTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Generate sql to drop a sequence
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetDropSequenceSql(string tableName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Generate sql to drop a trigger
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetDropTriggerSql(string tableName)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region GetDatabaseNameFromConnectionString

        /// <summary>
        /// Get the name of the database for the current connection string.  Some providers may be unable to do this.
        /// </summary>
        /// <returns></returns>
        public override string GetDatabaseNameFromConnectionString()
        {
            // Returns null because this provider cannot read the database name. Callers must
            // handle null.
            return null;
        }

        #endregion

        #region GetServerNameFromConnectionString

        /// <summary>
        /// Get the name of the server for the current connection string.  Some providers may not be able to do this.
        /// </summary>
        /// <returns></returns>
        public override string GetServerNameFromConnectionString()
        {
            return null;
        }
        #endregion

        #region BuildDatabaseSpecificConnectionString

        /// <summary>
        /// Build a connection string that uses the specified databaseName
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public override string BuildDatabaseSpecificConnectionString(string databaseName) 
        {
            // The database name is ignored and the current connection string is returned
            // unchanged.
            return ConnectionString;
        }

        #endregion

    }
}
