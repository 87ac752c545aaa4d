using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using System.IO;
using KellermanSoftware.Common;



namespace TortaliaSoftware.NetDataAccessLayer.Providers
{

    public class OdbcProvider : BaseStoredProcedureProvider
    {
        #region Constructor
        /// <summary>
        /// Constructor passes provider name to base class.
        /// </summary>
        public OdbcProvider() : base("System.Data.Odbc", "System.Data",
                      "System.Data.Odbc.OdbcConnection", "System.Data.Odbc.OdbcCommand")
        {
            // The parameter prefix is set in the constructor so it is in place before any command
            // is built.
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
            get { return "Odbc"; }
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
            // The name is neither wrapped nor escaped, so callers must pass a name the driver
            // accepts as written.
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
            // A plain delete is used instead of truncate. It removes every row, and whether it can
            // be rolled back depends on the driver.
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
            // This is the local machine clock, not the server clock, so it can differ from the
            // database time.
            return DateTime.Now;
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

            // The restriction array follows the catalog, schema, table, column order of the
            // Columns collection, so only the table name filters. A table with no columns, or a
            // view with columns, gives the wrong answer because existence is judged by column
            // rows.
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
                // skipped. The comparison is case sensitive.
                if (row["TABLE_TYPE"].ToString() != "TABLE")
                    continue;

                Table table = new Table();
                table.TableName = row["TABLE_NAME"].ToString();
                tables.Add(table);
            }


            // Every column in the database is fetched in one call and matched to its table by
            // name. The cost grows with columns times tables.
            foreach (DataRow row in ((DbConnection)Connection).GetSchema("Columns").Rows)
            {
                foreach (Table table in tables)
                {
                    // Table names are compared case sensitively. A column whose table was filtered
                    // out above, such as a view column, matches nothing and is dropped.
                    if (table.TableName == row["TABLE_NAME"].ToString())
                    {
                        Field column = new Field();
                        column.ColumnName = Util.cStr(row["COLUMN_NAME"]);
                        column.AllowDbNull = Util.cBool(row["IS_NULLABLE"]);
                        // GetDbType and GetFieldType throw on any type string they do not list, so
                        // one unknown column type aborts the whole schema read.
                        column.DatabaseType = GetDbType(table.TableName, column.ColumnName, Util.cStr(row["TYPE_NAME"]));

                        column.FieldType = GetFieldType(table.TableName, column.ColumnName,
                                                        Util.cStr(row["TYPE_NAME"]),
                                                        column.AllowDbNull);

                        column.ProviderDataType = Util.cStr(row["DATA_TYPE"]);

                        // An empty default is treated the same as no default, so DefaultValue
                        // keeps whatever the Field constructor set.
                        string defaultValue = Util.cStr(row["COLUMN_DEF"]);
                        if (!String.IsNullOrEmpty(defaultValue))
                            column.DefaultValue = defaultValue;



                        if (column.FieldType == typeof(string))
                        {
                            column.Length = Util.cInt(row["COLUMN_SIZE"]);

                            // A zero or negative maximum length is read as an unbounded text
                            // column. For example, a long varchar reporting 0 or -1 gets
                            // int.MaxValue.
                            if (column.Length <= 0)
                                column.Length = int.MaxValue;


                        }


                        table.Fields.Add(column);
                        // Each column row is added to the first table with a matching name only,
                        // so duplicate table names never share columns.
                        break;
                    }
                }


            }


            // Keys are marked only after every table has all its fields, because a key can only be
            // flagged on a field that already exists.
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
            // This only checks for a file on the local disk. A server database name that is not a
            // file path returns false.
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
            // Type names are lowered so that matching does not depend on how the driver cases
            // them. A null type string throws here.
            typeString = typeString.ToLower();
            switch (typeString)
            {

                case "varchar":
                case "nvarchar":
                case "text":
                case "long varchar":
                    return DbType.AnsiString;

                case "char":
                    return DbType.AnsiStringFixedLength;

                case "decimal":
                case "numeric":
                    return DbType.Decimal;

                case "binary":
                case "varbinary":
                case "image":
                case "longvarbinary":
                    return DbType.Binary;

                case "smallint":
                // tinyint is widened to Int16 for the DbType, while GetFieldType gives byte.
                case "tinyint":
                    return DbType.Int16;

                case "int":
                case "integer":
                    return DbType.Int32;

                case "bigint":
                // Here timestamp maps to Int64, but GetFieldType maps it to byte[], so the two
                // answers for one column differ.
                case "timestamp":
                    return DbType.Int64;

                case "real":
                case "double":
                    return DbType.Double;

                case "bit":
                    return DbType.Boolean;

                case "date":
                case "time":
                case "datetime":
                case "smalldatetime":
                case "type times":
                case "type timestamp":
                    return DbType.DateTime;

                case "nchar":
                case "wchar":
                    return DbType.StringFixedLength;
                case "ntext":
                case "wvarchar":
                case "wlongvarchar":
                    return DbType.String;

                case "uniqueidentifier":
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
                case "char":
                case "varchar":
                case "nchar":
                case "ntext":
                case "nvarchar":
                case "text":
                case "long varchar":
                case "wchar":
                case "wlongvarchar":
                case "wvarchar":
                    // Strings and byte arrays are reference types, so they are never wrapped in
                    // Nullable whatever the nullable flag says.
                    return typeof (string);


                case "decimal":
                case "numeric":
                    return nullable ? typeof (decimal?) : typeof (decimal);


                case "smallint":
                    return nullable ? typeof (short?) : typeof (short);


                case "int":
                case "integer":
                    return nullable ? typeof (int?) : typeof (int);

                case "bigint":
                    return nullable ? typeof (long?) : typeof (long);

                case "double":

                    return nullable ? typeof (double?) : typeof (double);
                case "binary":
                case "varbinary":
                case "timestamp":
                case "image":
                case "longvarbinary":
                    return typeof (byte[]);


                case "tinyint":
                    return nullable ? typeof (byte?) : typeof (byte);

                case "bit":
                    return nullable ? typeof (bool?) : typeof (bool);

                case "date":
                case "time":
                case "datetime":
                case "smalldatetime":
                case "type times":
                case "type timestamp":
                    return nullable ? typeof (DateTime?) : typeof (DateTime);

                case "real":
                    return nullable ? typeof (float?) : typeof (float);

                case "uniqueidentifier":
                case "guid":
                    return nullable ? typeof (Guid?) : typeof (Guid);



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
            // Returns null because this provider cannot read a database name. Callers must handle
            // null.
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
            // The database name is ignored and the current connection string is returned as it is.
            return ConnectionString;
        }

        #endregion

    }
}
