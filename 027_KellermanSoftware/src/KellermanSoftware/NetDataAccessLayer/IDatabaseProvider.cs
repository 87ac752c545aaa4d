using System;
using System.Collections.Generic;
using System.Data;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// This interface exposes the basic methods that are necessary to interact with a database.  Version 5 of the API        
    /// </summary>
    /// <example>        
    /// IDbConnection con = SQLiteHelper.GetDbConnection(fileName);
    /// 
    /// // Create a DataHelper object and assign the connection
    /// this.DataHelper = new GenericDataHelper(con, new SQLiteDatabaseProvider());
    /// this.DataHelper.SetDefaults = true;
    /// this.DataHelper.OpenConnection();
    /// </example>
    public interface IDatabaseProvider : IDisposable
    {
        /// <summary>
        /// The connection string
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// The connection in use
        /// </summary>
        IDbConnection Connection { get; set; }

        /// <summary>
        /// The transaction in use
        /// </summary>
        IDbTransaction Transaction { get; }

        /// <summary>
        /// The @ symbol (SQL Server and MySQL) or the : symbol (Oracle) to indicate a paramater.
        /// </summary>
        string ParameterPrefix { set; get; }

        /// <summary>
        /// Returns True if we are in a transaction right now
        /// </summary>
        bool IsInTransaction { get; }

        /// <summary>
        /// Returns the status of the connection
        /// </summary>
        bool IsConnectionOpen { get; }

        /// <summary>
        /// True if the provider supports comments
        /// </summary>
        bool SupportComments { get;  }

        /// <summary>
        /// The name of the database
        /// </summary>
        string DatabaseName { get; }

        /// <summary>
        /// Wraps a table name in parenthesis when needed
        /// </summary>
        /// <param name="tableNameOrFieldName"></param>
        /// <returns></returns>
        string Wrap(string tableNameOrFieldName);

        /// <summary>
        /// Counts the total number of records in the table 
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <returns>The total number of records in the table</returns>
        long CountRecordsInTable(string tableName);

        /// <summary>
        /// Returns true if the foreign key exists
        /// </summary>        
        bool ForeignKeyExists(string tableName, string columnName, string parentTableName, string parentColumnName);

        /// <summary>
        /// Checks if the Database exists
        /// </summary>
        /// <param name="databaseName">The name of the database</param>
        /// <returns>Returns true if it exists</returns>
        bool DatabaseExists(string databaseName);

        /// <summary>
        /// Create the database
        /// </summary>
        /// <param name="databaseName">The database name</param>
        void CreateDatabase(string databaseName);

        /// <summary>
        /// Drop a table
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <returns>The rows affected</returns>
        long DropTable(string tableName);

        /// <summary>
        /// Truncates a table
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <returns>The rows affected</returns>
        long TruncateTable(string tableName);

        /// <summary>
        /// Marks the primary key in the table object.
        /// </summary>
        /// <param name="table">The table to mark in</param>        
        void MarkPrimaryKey(Table table);
        
        /// <summary>
        /// Returns the database data type for the given DbType
        /// </summary>
        /// <param name="dbType"></param>
        /// <param name="isLongText">True if it is LongText data that might have to be customized for the database</param>
        /// <returns></returns>
        string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText);

        /// <summary>
        /// Converts a CLR type into a DbType
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        DbType GetDbTypeForClrType(Type type);

        /// <summary>
        /// Generate the SQL to create a table.
        /// </summary>        
        /// <param name="table">The table with fields</param>
        /// <returns>The SQL to create the table</returns>
        List<string> GetCreateTableSql(Table table);

        /// <summary>
        /// Generate the SQL to create a table.
        /// </summary>        
        /// <param name="table">The table with fields</param>
        /// <returns>The SQL to create the table</returns>
        List<string> GetCreateTableSqlWithPrimaryKey(Table table);

        /// <summary>
        /// Generate the SQL to create a table.
        /// </summary>        
        /// <param name="table">The table with fields</param>
        /// <returns>The SQL to create the table</returns>
        List<string> GetCreateTableSqlWithCompositeKey(Table table);

        /// <summary>
        /// Creates the SQL to define a column used in a 'create' or 'alter' script
        /// </summary>
        /// <param name="column">Metadata about a column</param>
        /// <param name="outputNullClause"></param>
        /// <returns>The SQL text to create or alter a column</returns>        
        string GetColumnDefinitionSql(Field column, bool outputNullClause);

        /// <summary>
        /// Creates the SQL to insert a new column into the table. Customized for the provider
        /// </summary>
        /// <param name="table"></param>
        /// <param name="column"></param>
        /// <returns>Returns null if not supported by the database</returns>
        string GetAddColumnSql(Table table, Field column);

        /// <summary>
        /// Generates the SQL to create all tables and indexes. Customized for the Provider.
        /// </summary>
        /// <returns></returns>
        string GetCreateTablesSql(IEnumerable<Table> tables);


        /// <summary>
        /// Generates the SQL to bring the database up to date, customized for the provider:
        /// newTables are the tables to create, and each key in newColumns is a table whose listed
        /// fields are to be added as columns.
        /// </summary>
        string GetUpdateTablesSql(IEnumerable<Table> newTables, IDictionary<Table, IEnumerable<Field>> newColumns);
        
        #region database calls

        /// <summary>
        /// Fill a datatable with the given SQL query
        /// </summary>        
        void FillDataTable(DataTable dataTable, string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Get info on all the databases
        /// </summary>
        List<string> GetDatabases();

        /// <summary>
        /// Get info on all the database tables with columns 
        /// </summary>
        List<Table> GetDatabaseTables();

        /// <summary>
        /// Execute a SQL query, usually UPDATE or INSERT.  Returns # of records affected.
        /// </summary>        
        int ExecuteNonQuery(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns a SQL scalar such as COUNT(1)
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        object ExecuteScalar(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns a List of dictionary objects with the results of the SQL query
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>        
        List<Dictionary<string, object>> Load(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Get a dictionary with given table, column, and column value
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        Dictionary<string, object> LoadOne(string tableName, string columnName, object columnValue);

        /// <summary>
        /// Get a dictionary with given table and primary key value of 1
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        Dictionary<string, object> LoadOne(string tableName);

        /// <summary>
        /// Get a dictionary with given table and where clause.
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        /// <returns></returns>
        Dictionary<string, object> LoadOne(string tableName, string whereClause, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns the top N records as a list of dictionary objects
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        /// <returns></returns>
        List<Dictionary<string, object>> LoadTop(string tableName, int maxRecords);

        /// <summary>
        /// Returns the top N records as a list of dictionary objects
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        /// <returns></returns>
        List<Dictionary<string, object>> LoadTop(string tableName, string orderBy, int maxRecords);

        /// <summary>
        /// Returns the top N records as a list of dictionary objects
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>        
        List<Dictionary<string, object>> LoadTop(string tableName, string whereClause, Dictionary<string, object> parameters, string orderBy, int maxRecords);

        /// <summary>
        /// Returns a specific page of records
        /// </summary>
        /// <param name="pagingParameters"></param>
        /// <returns></returns>
        List<Dictionary<string, object>> LoadPage(PagingParameters pagingParameters);

        /// <summary>
        /// Rolls back a transaction
        /// </summary>
        void RollbackTransaction();

        /// <summary>
        /// Begins a transaction
        /// </summary>
        void BeginTransaction();

        /// <summary>
        /// Commit an open transaction
        /// </summary>
        void CommitTransaction();

        /// <summary>
        /// Checks the connection to see if the DataProvider can connect to the database
        /// </summary>
        /// <remarks>Opens a connection to the database.  Make sure to call CloseConnection after usage.</remarks>
        /// <returns>Blank if valid, otherwise an error message</returns>
        string ConnectionValid();

        /// <summary>
        /// Closes the connection
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// Open the connection
        /// </summary>
        void OpenConnection();

        /// <summary>
        /// Get the server date of the database
        /// </summary>                
        DateTime GetDatabaseServerDate();

        /// <summary>
        /// Execute a SQL query, usually UPDATE or INSERT.  Returns # of records affected.
        /// </summary>        
        int ExecuteNonQuery(string sql);

        /// <summary>
        /// Returns a SQL scalar such as COUNT(1)
        /// </summary>               
        object ExecuteScalar(string sql);

        /// <summary>
        /// Fill a datatable with the given SQL query
        /// </summary>        
        void FillDataTable(DataTable dataTable, string sql);

        /// <summary>
        /// Returns a DataTable object of all the records requested
        /// </summary>
        DataTable GetDataTable(string sql);

        /// <summary>
        /// Returns a DataTable object of all the records requested
        /// </summary>
        DataTable GetDataTable(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns the Max Identity or Max Primary Key
        /// </summary>
        long GetMaxPrimaryKey(string tableName, string primaryKey);

        /// <summary>
        /// Returns a List of dictionary objects with the results of the SQL query
        /// Each Record is a dictionary with the key being the field name and the value being the field value
        /// </summary>
        List<Dictionary<string, object>> Load(string sql);

        /// <summary>
        /// Does the given SQL return rows?
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        bool RecordExists(string sql);

        /// <summary>
        /// Does the given SQL return rows?
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        bool RecordExists(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns true if the table exists already
        /// </summary>
        bool TableExists(string tableName);

        /// <summary>
        /// Generates drop table sql
        /// </summary>
        string GetDropTableSql(string tableName);

        /// <summary>
        /// Generates truncate table sql
        /// </summary>
        string GetTruncateSql(string tableName);

        /// <summary>
        /// Returns the database specific comment separator line
        /// </summary>
        /// <returns></returns>
        string GetCommentSeparatorLine();

        /// <summary>
        /// Returns the database specific line for a comment
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        string GetCommentLine(string comment);

        /// <summary>
        /// Returns all the foreign key constraints in the database
        /// </summary>
        /// <returns></returns>
        List<ForeignKeyConstraint> GetAllForeignKeyConstraints();
        #endregion
    }
}
