using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using KellermanSoftware.NetDataAccessLayer.Attributes;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Provides information and methods for the interaction with a database defined in a .NET Connection String
    /// </summary>
    public interface IDataHelper
    {
        #region interfaces a v5 driver must support

        /// <summary>
        /// After reading an existing record
        /// </summary>
        IRecordHook AfterRead { get; set; }

        /// <summary>
        /// Before inserting a new record
        /// </summary>
        IRecordHook BeforeInsert { get; set; }

        /// <summary>
        /// Before updating a record
        /// </summary>
        IRecordHook BeforeUpdate { get; set; }

        /// <summary>
        /// Before deleting a record
        /// </summary>
        IRecordHook BeforeDelete { get; set; }

        /// <summary>
        /// After an insert
        /// </summary>
        IRecordHook AfterInsert { get; set; }

        /// <summary>
        /// After an update
        /// </summary>
        IRecordHook AfterUpdate { get; set; }

        /// <summary>
        /// After a delete
        /// </summary>
        IRecordHook AfterDelete { get; set; }

        /// <summary>
        /// The provider name assigned when the provider was added to the collection
        /// </summary>
        string ProviderName { get; }

        /// <summary>
        /// How many nested transactions currently exist
        /// </summary>
        int CurrentTransactionNesting { get; }

        /// <summary>
        /// Supports nested transactions
        /// </summary>
        bool NestedTransactions { get; set; }

        /// <summary>
        /// The user name
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// The license key
        /// </summary>
        string LicenseKey { get; set; }

        /// <summary>
        /// Fast mapping from database tables to objects
        /// </summary>
        IAutoMap Mapper { get; }

        /// <summary>
        /// Returns True if this provider supports identity columns
        /// </summary>
        bool SupportsIdentity { get; }

        /// <summary>
        /// Returns True if this provider supports stored procedures
        /// </summary>
        bool SupportsStoredProcedures { get; }

        /// <summary>
        /// Used to open a database connection
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// True to set defaults for new objects
        /// </summary>
        bool SetDefaults { get; set; }

        /// <summary>
        /// Enables the maintenance fields for tables
        /// </summary>
        bool FillInMaintenanceFields { get; set; }

        /// <summary>
        /// The maintenance fields to add or lookup (v5)
        /// </summary>
        List<MaintenanceField> MaintenanceFields { get; set; }

        /// <summary>
        /// IDbConnection used for connection to the database
        /// </summary>
        IDbConnection Connection { get; set; }

        /// <summary>
        /// Returns true if we are in a transaction right now
        /// </summary>
        bool IsInTransaction { get; }

        /// <summary>
        /// Returns the status of the connection
        /// </summary>
        bool IsConnectionOpen { get; }

        /// <summary>
        /// Returns an open transaction
        /// </summary>
        IDbTransaction Transaction { get; }

        /// <summary>
        /// The @ symbol (SQL Server and MySQL) or the : symbol (Oracle) to indicate a paramater.
        /// </summary>
        string ParameterPrefix { set; get; }

        /// <summary>
        /// Support for LINQ queries
        /// </summary>
        IQueryable<T> CreateQuery<T>();

        /// <summary>
        /// For code gen (v5)
        /// </summary>
        string GetDatabaseTypeForDbType(DbType dbType, bool isLongText);

        /// <summary>
        /// For code gen (v5)
        /// </summary>        
        DbType GetDbTypeForClrType(Type type);

        #endregion

        #region private methods v5

        /// <summary>
        /// Get a dictionary with given table and where clause.
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        /// <returns></returns>
        Dictionary<string, object> LoadOne(string tableName, string whereClause, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Returns the top N records as a list of dictionary objects
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        /// <returns></returns>
        List<Dictionary<string, object>> LoadTop(string tableName, string whereClause, IEnumerable<object> nameValueParameters, string orderBy, int maxRecords);

        #endregion

        #region public methods

        #region public methods v5

        /// <summary>
        /// Fill a datatable with the given SQL query
        /// </summary>
        void FillDataTable(DataTable dataTable, string sql, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Gets a DataTable with the given SQL
        /// </summary>
        DataTable GetDataTable(string sql, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Execute a SQL query, usually UPDATE or INSERT.  Returns # of records affected.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        int ExecuteNonQuery(string sql, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Returns a SQL scalar such as COUNT(1)
        /// </summary>
        object ExecuteScalar(string sql, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Returns a List of dictionary objects with the results of the SQL query
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        List<Dictionary<string, object>> Load(string sql, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Returns a sproc SQL scalar such as COUNT(1)
        /// </summary>
        object ExecuteScalarSproc(string storedProcedure, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Execute a stored procedure
        /// </summary>
        int ExecuteNonQuerySproc(string storedProcedure, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Returns the result of a stored procedure as a list of Dictionary objects
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        /// <returns></returns>
        List<Dictionary<string, object>> LoadFromSproc(string storedProcedure, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Delete a record from the given table
        /// </summary>
        int Delete(string tableName, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Insert a new record in the given table
        /// For identity inserts pass the identity name using the format identity:Name, and the identity will be returned
        /// </summary>
        /// <returns>The # of rows affected, or the identity for identity inserts</returns>
        object Insert(string tableName, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Insert a new record in the given table
        /// For identity inserts pass the identity name using the format identity:Name, and the identity will be returned
        /// </summary>
        /// <param name="table">The table object with field information</param>
        /// <param name="nameValueParameters">The values for the table</param>
        /// <returns>The # of rows affected, or the identity for identity inserts</returns>
        object Insert(Table table, IEnumerable<object> nameValueParameters);

        /// <summary>
        /// Update a database table
        /// </summary>
        /// <returns>The number of rows affected</returns>
        int Update(string tableName, string primaryKey, object primaryKeyValue, IEnumerable<object> nameValueParameters);

        #region public methods generic v5

        /// <summary>
        /// Convenience method to execute LoadOneInternal with just a where clause
        /// </summary>
        List<T> LoadWhere<T>(string whereClause, IEnumerable<object> nameValueParameters) where T : class, new();

        /// <summary>
        /// Convenience method to execute LoadOneInternal with just a where clause
        /// Allows for an orderby clause
        /// </summary>
        List<T> LoadWhere<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy) where T : class, new();

        /// <summary>
        /// Deletes the database row associated with the generic type.  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="nameValueParameters">A list of name/value objects</param>
        /// <returns>The # of rows affected</returns>
        int Delete<T>(IEnumerable<object> nameValueParameters) where T : class, new();

        /// <summary>
        /// Generic version of Load that returns a list of T objects for the given SQL statement
        /// </summary>
        List<T> Load<T>(string sql, IEnumerable<object> nameValueParameters) where T : class, new();

        /// <summary>
        /// Returns a single instance of a T.  If the record does not exist, returns the default version of T
        /// </summary>
        T LoadOne<T>(IEnumerable<object> nameValueParameters) where T : class, new();

        /// <summary>
        /// Returns a constructed object of T with data or null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="nameValueParameters"></param>
        /// <returns></returns>
        T LoadOne<T>(string whereClause, IEnumerable<object> nameValueParameters) where T : class, new();

        /// <summary>
        /// Allows LoadOne with an orderby clause
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="nameValueParameters"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        T LoadOne<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy) where T : class, new();

        /// <summary>
        /// Returns the top N records for a given SQL query
        /// </summary>
        /// <returns>A list of objects</returns>
        List<T> LoadTop<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy, int records) where T : class, new();

        /// <summary>
        /// Returns a specific page of records
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <parparam name="whereClause">The where clause</parparam>
        /// <parparam name="nameValueParameters">Name value parameters</parparam>
        /// <param name="orderBy"></param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        /// <remarks>SQL Server 2005 Compatible. Does not load children tables.</remarks>
        List<T> LoadPage<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Performs a LoadPage replacing child table references
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <parparam name="whereClause">The where clause</parparam>
        /// <parparam name="nameValueParameters">Name value parameters</parparam>
        /// <param name="orderBy"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        List<T> LoadPageWithChildren<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Runs a stored procedure and returns a list of objects
        /// </summary>
        /// <typeparam name="T">The returned object type</typeparam>
        /// <param name="storedProcedureName">The sproc name</param>
        /// <param name="nameValueParameters">A parameters dictionary</param>
        /// <returns></returns>
        List<T> LoadFromSproc<T>(string storedProcedureName, IEnumerable<object> nameValueParameters) where T : class, new();

        /// <summary>
        /// Runs a stored procedure and returns a list of objects. Populates all child objects as well.
        /// </summary>
        /// <typeparam name="T">The returned object type</typeparam>
        /// <param name="storedProcedureName">The sproc name</param>
        /// <param name="nameValueParameters">A parameters dictionary</param>
        /// <returns></returns>
        List<T> LoadFromSprocWithChildren<T>(string storedProcedureName, IEnumerable<object> nameValueParameters) where T : class, new();
        #endregion
        #endregion

        #region overloaded public methods v5

        /// <summary>
        /// Get a dictionary with given table, column, and column value
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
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
        /// <returns></returns>
        List<Dictionary<string, object>> LoadTop(string tableName, string whereClause, Dictionary<string, object> parameters, string orderBy, int maxRecords);

        /// <summary>
        /// Returns a specific page of records
        /// Supports the "AS" keyword for object fields
        /// </summary>
        /// <param name="pagingParameters"></param>
        /// <returns></returns>
        List<Dictionary<string, object>> LoadPage(PagingParameters pagingParameters);

        #region overloaded public methods v5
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
        #endregion

        #endregion

        #region overloaded public methods v4
        /// <summary>
        /// Returns the Max Identity or Max Primary Key
        /// </summary>
        long GetMaxPrimaryKey(string tableName, string primaryKey);

        /// <summary>
        /// Drops a table
        /// </summary>
        long DropTable<T>();

        /// <summary>
        /// Drops a table
        /// </summary>
        long DropTable(string tableName);

        /// <summary>
        /// Drops a sequence
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        long DropSequence(string tableName);

        /// <summary>
        /// Drops a trigger
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        long DropTrigger(string tableName);

        /// <summary>
        /// Truncate a table
        /// </summary>
        /// <returns></returns>
        long TruncateTable<T>() where T : class, new();

        /// <summary>
        /// Truncate a table
        /// </summary>
        /// <returns></returns>
        long TruncateTable(string tableName);

        /// <summary>
        /// Fill a datatable with the given SQL query
        /// </summary>
        void FillDataTable(DataTable dataTable, string sql);

        /// <summary>
        /// Fill a datatable with the given SQL query
        /// </summary>
        void FillDataTable(DataTable dataTable, string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Gets a DataTable with the given SQL
        /// </summary>
        DataTable GetDataTable(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Gets a DataTable with the given SQL
        /// </summary>
        DataTable GetDataTable(string sql);

        /// <summary>
        /// Get all the databases
        /// </summary>
        /// <returns></returns>
        List<string> GetDatabases();

        /// <summary>
        /// Get info on all the database tables with columns 
        /// </summary>
        List<Table> GetDatabaseTables();

        /// <summary>
        /// Execute a SQL query, usually UPDATE or INSERT.  Returns # of records affected.
        /// </summary>
        /// <returns></returns>
        int ExecuteNonQuery(string sql);

        /// <summary>
        /// Execute a SQL query, usually UPDATE or INSERT.  Returns # of records affected.
        /// </summary>
        /// <returns></returns>
        int ExecuteNonQuery(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns a SQL scalar such as COUNT(1)
        /// </summary>
        object ExecuteScalar(string sql);

        /// <summary>
        /// Returns a SQL scalar such as COUNT(1)
        /// </summary>
        object ExecuteScalar(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns a List of dictionary objects with the results of the SQL query
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        List<Dictionary<string, object>> Load(string sql);

        /// <summary>
        /// Does the given SQL return rows?
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        bool RecordExists(string sql);

        /// <summary>
        /// Does this table have any records
        /// </summary>
        bool AnyRecordExists(string tableName);

        /// <summary>
        /// Does this table have any records
        /// </summary>
        bool AnyRecordExists<T>() where T : class, new();

        /// <summary>
        /// Does the given SQL return rows?
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        bool RecordExists(string sql, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns a List of dictionary objects with the results of the SQL query
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        List<Dictionary<string, object>> Load(string sql, Dictionary<string, object> parameters);
        #endregion

        #region transaction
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

        #endregion overloaded public methods

        #region connection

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
        #endregion connection

        /// <summary>
        /// Returns true if the table exists already
        /// </summary>
        bool TableExists(string tableName);

        /// <summary>
        /// Returns true if the table exists already
        /// </summary>
        bool TableExists<T>();

        /// <summary>
        /// Get the server date of the database
        /// </summary>
        DateTime GetDatabaseServerDate();

        /// <summary>
        /// Gets the identity SQL for a table. Returns empty string if SupportsIdentity is False for the provider.
        /// </summary>
        string GetIdentitySql(string tableName);

        /// <summary>
        /// Gets the identity of the last insert for a table or -1.  Returns -1 if SupportsIdentity is False for the provider.
        /// </summary>
        object GetIdentity(string tableName);

        /// <summary>
        /// Execute a stored procedure. Calls ExecuteNonQuerySproc(String,Dictionary(Of String, Object))
        /// </summary>
        int ExecuteNonQuerySproc(string storedProcedure);

        /// <summary>
        /// Returns a SQL scalar such as COUNT(1)
        /// </summary>
        /// <param name="storedProcedure"></param>
        /// <returns></returns>
        object ExecuteScalarSproc(string storedProcedure);

        /// <summary>
        /// Returns a SQL scalar such as COUNT(1)
        /// </summary>
        /// <param name="storedProcedure"></param>
        /// <returns></returns>
        object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parameters);

        /// <summary>
        /// Execute a stored procedure. 
        /// </summary>
        int ExecuteNonQuerySproc(string storedProcedure, List<IDbDataParameter> parameters);

        /// <summary>
        /// Execute a stored procedure
        /// </summary>
        int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns true if the given stored procedure name exists in the database
        /// </summary>
        bool StoredProcedureExists(string storedProcedureName);

        /// <summary>
        /// Returns the result of a stored procedure as a list of Dictionary objects
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        /// <returns></returns>
        List<Dictionary<string, object>> LoadFromSproc(string storedProcedure);

        /// <summary>
        /// Returns the result of a stored procedure as a list of Dictionary objects
        /// Dictionary Keys are fields in the table
        /// Dictionary Values are the actual values of the field
        /// </summary>
        /// <returns></returns>
        List<Dictionary<string, object>> LoadFromSproc(string storedProcedure, Dictionary<string, object> parameters);

        /// <summary>
        /// Disposes of all resources used
        /// </summary>
        void Dispose();

        #region public methods v4
        /// <summary>
        /// Delete a record from the given table
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        int Delete(string tableName, Dictionary<string, object> parameters);

        /// <summary>
        /// Delete a record from the given table
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        int Delete(string tableName, string primaryKey, object value);

        /// <summary>
        /// Insert a new record in the given table
        /// For identity inserts pass the identity name using the format identity:Name, and the identity will be returned
        /// </summary>
        /// <returns>The # of rows affected, or the identity for identity inserts</returns>
        object Insert(string tableName, Dictionary<string, object> parameters);

        /// <summary>
        /// Insert a new record in the given table
        /// For identity inserts pass the identity name using the format identity:Name, and the identity will be returned
        /// </summary>
        /// <param name="table">The table object with field information</param>
        /// <param name="parameters">The values for the table</param>
        /// <returns>The # of rows affected, or the identity for identity inserts</returns>
        object Insert(Table table, Dictionary<string, object> parameters);

        /// <summary>
        /// Returns a collection of dictionary objects
        /// Each dictionary Key is the Field Name
        /// Each dictionary Value is the Field Value
        /// </summary>
        List<Dictionary<string, object>> Load(string tableName, string columnName, object columnValue);

        /// <summary>
        /// Update a table
        /// </summary>        
        /// <returns>The number of rows affected</returns>
        int Update(string tableName, Dictionary<string, object> parameters, Dictionary<string, object> compositeKeys);

        /// <summary>
        /// Update a database table
        /// </summary>
        /// <returns>The number of rows affected</returns>
        int Update(string tableName, string primaryKey, object primaryKeyValue, Dictionary<string, object> parameters);

        #region public methods generic v4

        /// <summary>
        /// Count the records in the table specified by the T parameter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        long Count<T>() where T : class, new();

        /// <summary>
        /// Creates all the tables in the default namespace.  If a table exists, the rows are dropped.
        /// </summary>
        void CreateTablesFromNamespace(string namespaceName);

        /// <summary>
        /// Creates all the tables in the given namespace.  If a table exists, the rows are dropped.
        /// </summary>
        void CreateTablesFromNamespace(Assembly assembly, string namespaceName);

        /// <summary>
        /// Deletes the object by primary key. Recursively deletes all child objects.  If record does not exist, returns none.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        /// <returns>The number of rows affected</returns>
        int DeleteWithChildren<T>(object primaryKey) where T : class, new();

        /// <summary>
        /// Deletes the object.  Recursively deletes all child objects.  Recurses up to the [FieldRelationshipDepth] attribute.
        /// Defaults to just the current object on error.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        int DeleteWithChildren<T>(T entity) where T : class, new();

        /// <summary>
        /// Loads the object by primary key. Recursively loads all child objects.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKeyValue">The primary key value</param>
        T LoadWithChildren<T>(object primaryKeyValue) where T : class, new();

        /// <summary>
        /// Saves the object to the database. Recursively saves all child objects.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        T SaveWithChildren<T>(T entity) where T : class, new();

        /// <summary>
        /// Saves all entities in the List to the database. Recursively saves all child objects.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The entities to save with children.</param>
        void SaveWithChildren<T>(List<T> list) where T : class, new();

        /// <summary>
        /// Deletes the object from the database by primary key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        int Delete<T>(T entity) where T : class, new();

        /// <summary>
        /// Delete records from the table of the given type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameters"></param>
        /// <returns></returns>
        int Delete<T>(Dictionary<string, object> parameters) where T : class, new();

        /// <summary>
        /// Returns the Max Identity or Max Primary Key for a class.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        long GetMaxPrimaryKey<T>() where T : class, new();

        /// <summary>
        /// Inserts the object in the database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        T Insert<T>(T entity) where T : class, new();

        /// <summary>
        /// Loads a Dictionary for the given Type based on the [FieldText] attribute.
        /// The key of the Dictionary is the [FieldText] and the Value is the corresponding Primary Key.
        /// </summary>
        Dictionary<string, object> LoadLookup(Type type);

        /// <summary>
        /// Returns a list of all records without populating the children tables.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        List<T> LoadLookup<T>() where T : class, new();

        /// <summary>
        /// Save an entity to the database. Calls Insert or Update depending on whether the primary key has its value set.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity">The entity to save to the database.</param>
        /// <returns></returns>
        T Save<T>(T entity) where T : class, new();

        /// <summary>
        /// Saves all entities in the List to the database.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The entities to save.</param>
        void Save<T>(List<T> list) where T : class, new();

        /// <summary>
        /// Returns a list searched on the object's populated properties.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchParameters">The search properties.</param>
        /// <param name="maxRecords">The maximum number of records to return.</param>
        /// <returns>A list of objects (not including children)</returns>
        List<T> Search<T>(T searchParameters, int maxRecords) where T : class, new();

        /// <summary>
        /// Paging version of search
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchParameters">The search properties.</param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize">The page size</param>
        /// <returns>A list of objects (not including children)</returns>
        List<T> Search<T>(T searchParameters, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Max record version of search
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchParameters">The search properties.</param>
        /// <param name="orderBy">OrderBy clause</param>
        /// <param name="maxRecords">The maximum number of records to return</param>
        /// <returns>A list of objects (not including children)</returns>
        List<T> Search<T>(T searchParameters, string orderBy, int maxRecords) where T : class, new();

        /// <summary>
        /// Paging version of search with an order by clause
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchParameters">The search properties.</param>
        /// <param name="orderBy">OrderBy clause</param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize">The page size</param>
        /// <returns>A list of objects (not including children)</returns>
        List<T> Search<T>(T searchParameters, string orderBy, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Returns a count of objects that match the search criteria.
        /// </summary>
        /// <typeparam name="T">The class type</typeparam>
        /// <param name="searchParameters">The search properties.</param>
        /// <returns>A count of objects matching the search</returns>
        long SearchCount<T>(T searchParameters) where T : class, new();

        /// <summary>
        /// Generic version of Load that returns a list of T objects for the given SQL statement
        /// </summary>
        List<T> Load<T>(string sql) where T : class, new();

        /// <summary>
        /// Generic version of Load that returns a list of T objects for the given SQL statement
        /// </summary>
        List<T> Load<T>(string sql, Dictionary<string, object> parameters) where T : class, new();

        /// <summary>
        /// Generic version of LoadAll that returns a list of T objects sorted by the orderBy clause
        /// </summary>
        List<T> LoadAll<T>(string orderBy) where T : class, new();

        /// <summary>
        /// Generic version of LoadAll that returns a list of T objects
        /// </summary>
        List<T> LoadAll<T>() where T : class, new();

        /// <summary>
        /// Loads all the objects with child objects
        /// </summary>
        List<T> LoadAllWithChildren<T>() where T : class, new();

        /// <summary>
        /// Loads all the objects with child objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parms"></param>
        /// <returns></returns>
        List<T> LoadAllWithChildren<T>(Dictionary<string, object> parms) where T : class, new();

        /// <summary>
        /// Generic version of LoadByColumn that returns a list of T objects
        /// </summary>
        List<T> LoadByColumn<T>(string columnName, object columnValue) where T : class, new();

        /// <summary>
        /// Generic version of LoadByColumn that returns a list of T objects with child objects
        /// </summary>
        List<T> LoadByColumnWithChildren<T>(string columnName, object columnValue) where T : class, new();

        /// <summary>
        /// Returns a constructed object of T with data or null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameters"></param>
        /// <returns></returns>
        T LoadOne<T>(Dictionary<string, object> parameters) where T : class, new();

        /// <summary>
        /// Returns a constructed object of T with data or null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <returns></returns>
        T LoadOne<T>(string whereClause) where T : class, new();

        /// <summary>
        /// Returns a constructed object of T with data or null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        T LoadOne<T>(string whereClause, Dictionary<string, object> parameters) where T : class, new();

        /// <summary>
        /// Returns a constructed object of T with data or null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parameters"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        T LoadOne<T>(string whereClause, Dictionary<string, object> parameters, string orderBy) where T : class, new();

        /// <summary>
        /// Returns a constructed object of T for the given primary key or null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey">The value of the primary key</param>
        /// <returns></returns>
        T LoadByPrimaryKey<T>(object primaryKey) where T : class, new();

        /// <summary>
        /// Returns a single instance of a T.  If the record does not exist, returns the default version of T
        /// </summary>
        T LoadOne<T>() where T : class, new();

        /// <summary>
        /// Returns the top N records
        /// </summary>
        /// <returns>A list of objects</returns>
        List<T> LoadTop<T>(int records) where T : class, new();

        /// <summary>
        /// Returns the top N records sorted by the orderBy clause
        /// </summary>
        /// <returns>A list of objects</returns>
        List<T> LoadTop<T>(string orderBy, int records) where T : class, new();

        /// <summary>
        /// Returns the top N records for a given where clause
        /// </summary>
        /// <returns>A list of objects</returns>
        List<T> LoadTop<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int records) where T : class, new();

        /// <summary>
        /// Returns a specific page of records
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="page">The page number</param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        List<T> LoadPage<T>(int page, int pageSize) where T : class, new();

        /// <summary>
        /// Performs a LoadPage replacing child table references
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        List<T> LoadPageWithChildren<T>(int page, int pageSize) where T : class, new();

        /// <summary>
        /// Returns a specific page of records
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="orderBy"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        List<T> LoadPage<T>(string orderBy, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Performs a LoadPage replacing child table references
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="orderBy"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        List<T> LoadPageWithChildren<T>(string orderBy, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Returns a specific page of records
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parameters"></param>
        /// <param name="orderBy"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        List<T> LoadPage<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Performs a LoadPage replacing child table references
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parameters"></param>
        /// <param name="orderBy"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        List<T> LoadPageWithChildren<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Searches a list of child objects for objects related to the parent by [FieldRelationship] attributes.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TU">The child object type.</typeparam>
        /// <param name="parentObject">The parent object.</param>
        /// <param name="childObjects">The list of child objects to search.</param>
        /// <returns></returns>
        bool SetForeignKeys<T, TU>(T parentObject, List<TU> childObjects);

        /// <summary>
        /// Updates the object by the primary key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity">The entity to update in the database.</param>
        /// <returns></returns>
        T Update<T>(T entity) where T : class, new();

        /// <summary>
        /// Deletes the object from the database by primary key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        int DeleteByPrimaryKey<T>(object primaryKey) where T : class, new();

        /// <summary>
        /// Get the table info associated with a class
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Table GetObjectMap<T>() where T : class, new();

        /// <summary>
        /// Returns the result of a stored procedure as a list of T objects
        /// </summary>
        List<T> LoadFromSproc<T>(string storedProcedureName, Dictionary<string, object> parameters) where T : class, new();

        /// <summary>
        /// Returns the result of a stored procedure as a list of T objects
        /// </summary>
        List<T> LoadFromSproc<T>(string storedProcedureName) where T : class, new();

        /// <summary>
        /// Runs a stored procedure and returns a list of objects. Populates all child objects as well.
        /// </summary>
        List<T> LoadFromSprocWithChildren<T>(string storedProcedureName) where T : class, new();

        /// <summary>
        /// Runs a stored procedure and returns a list of objects. Populates all child objects as well.
        /// </summary>
        List<T> LoadFromSprocWithChildren<T>(string storedProcedureName, Dictionary<string, object> parameters) where T : class, new();

        /// <summary>
        /// Creates a class file from a database table
        /// </summary>
        void CreateClassFromTable(string namespaceString, string tableName, string outputFilePath);

        /// <summary>
        /// Creates class files for all tables in the database
        /// </summary>
        void CreateClassesForDatabase(string namespaceString, string directoryPath);

        /// <summary>
        /// Create a table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        void CreateTableFromClass<T>() where T : class, new();

        /// <summary>
        /// Updates the table structure. Preserves data if possible.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        void SynchronizeTableStructure<T>() where T : class, new();

        /// <summary>
        /// Updates the table structure for all tables that match a namespace.
        /// </summary>
        void SynchronizeNamespaceStructure(string namespaceName);

        /// <summary>
        /// Updates the table structure for all tables that match a namespace.
        /// </summary>
        void SynchronizeNamespaceStructure(Assembly assembly, string namespaceName);

        /// <summary>
        /// Generates SQL from all the classes in the given namespace
        /// </summary>
        string GenerateNamespaceSql(string namespaceName);

        /// <summary>
        /// Generates SQL from all the classes in the given namespace
        /// </summary>
        string GenerateNamespaceSql(Assembly assembly, string namespaceName);

        /// <summary>
        /// Generates the SQL that would create or modify a table
        /// </summary>
        string GenerateUpgradeTableSql(Type type);

        /// <summary>
        /// Returns the SQL which makes the database the same structure as the table objects
        /// </summary>
        string GenerateUpgradeNamespaceSql(string namespaceName);

        /// <summary>
        /// Returns the SQL which makes the database the same structure as the table objects
        /// </summary>
        string GenerateUpgradeNamespaceSql(Assembly assembly, string namespaceName);

        /// <summary>
        /// Creates the tables
        /// </summary>
        void Setup(string namespaceName);

        /// <summary>
        /// Creates the tables
        /// </summary>
        void Setup(Assembly assembly, string namespaceName);

        /// <summary>
        /// Enables logging
        /// </summary>
        bool EnableLogging();

        /// <summary>
        /// Enables logging to a file
        /// </summary>
        bool EnableLogging(string filePath);

        /// <summary>
        /// Enables logging to a memory stream
        /// </summary>
        bool EnableLogging(ref MemoryStream memoryStream);

        /// <summary>
        /// Clears the log file
        /// </summary>
        bool ClearLog(string filePath);

        /// <summary>
        /// Clears the log memory stream
        /// </summary>
        bool ClearLog(ref MemoryStream memoryStream);

        /// <summary>
        /// Disables logging
        /// </summary>
        bool DisableLogging();

        /// <summary>
        /// Checks if the database exists
        /// </summary>
        bool DatabaseExists(string databaseName);

        /// <summary>
        /// Checks if the database exists
        /// </summary>
        bool DatabaseExists();

        /// <summary>
        /// Create the database
        /// </summary>
        void CreateDatabase(string databaseName);

        /// <summary>
        /// Create the database
        /// </summary>
        void CreateDatabase();

        /// <summary>
        /// Change the current database
        /// </summary>
        void ChangeDatabase(string databaseName);

        /// <summary>
        /// Creates a VB.NET class file from a database table
        /// </summary>
        void CreateVbClassFromTable(string namespaceString, string tableName, string outputFilePath);

        /// <summary>
        /// Gets the value of a lazy loaded property
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TC"></typeparam>
        /// <param name="currentObject"></param>
        /// <param name="propertyLambda"></param>
        /// <returns></returns>
        TC GetLazyValue<T, TC>(T currentObject, Expression<Func<T, TC>> propertyLambda) where T : class, new() where TC : class, new();

        /// <summary>
        /// Loads the current object's children into properties that are lists, lazy objects, or non-simple object properties recursively.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity">The object to load into. Get it with LoadOne first.</param>
        T LoadWithChildren<T>(T entity) where T : class, new();


        /// <summary>
        /// Returns a list of T objects for the given where clause
        /// Supports a {Table} placeholder
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <returns></returns>
        List<T> LoadWhere<T>(string whereClause) where T : class, new();

        /// <summary>
        /// Returns a list of T objects for the given where clause
        /// Supports a {Table} placeholder
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        List<T> LoadWhere<T>(string whereClause, Dictionary<string, object> parms) where T : class, new();

        /// <summary>
        /// Returns a list of T objects for the given where clause
        /// Supports a {Table} placeholder
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        List<T> LoadWhere<T>(string whereClause, Dictionary<string, object> parms, string orderBy) where T : class, new();

        #region generics
        /// <summary>
        /// Adds all maintenance fields to the table
        /// </summary>
        void AddMaintenanceFields(Table table);

        /// <summary>
        /// Adds a column to the table object
        /// </summary>
        void AddColumn(Table table, Field field);

        /// <summary>
        /// Synchronize an enum type with a table 
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="oneTimeSync">If true, only creates tables for enums that don't have tables.  Does not modify existing values.</param>
        void SyncTableFromEnum(Type enumType, bool oneTimeSync);

        /// <summary>
        /// Returns True if the index exists
        /// </summary>
        /// <param name="tableName">Name of the database table</param>
        /// <param name="indexName">Name of the index</param>
        /// <returns></returns>
        bool IndexExists(string tableName, string indexName);

        /// <summary>
        /// Creates an index if it does not already exist
        /// </summary>
        /// <param name="tableName">Name of the database table</param>
        /// <param name="index">Index definition including columns</param>
        void CreateIndex(string tableName, Index index);

        /// <summary>
        /// Returns a list of indexes for the given table
        /// </summary>
        /// <param name="tableName">The table</param>
        /// <returns>A list of indexes</returns>        
        List<Index> GetIndexesForTable(string tableName);

        /// <summary>
        /// Returns true if exists
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="parentTableName"></param>
        /// <param name="parentColumnName"></param>
        /// <returns></returns>
        bool ForeignKeyExists(string tableName, string columnName, string parentTableName, string parentColumnName);

        /// <summary>
        /// Returns all the foreign keys for the database
        /// </summary>        
        List<ForeignKeyConstraint> GetAllConstraints();

        /// <summary>
        /// Generate the SQL for multiple tables and multiple indexes on those tables
        /// </summary>
        /// <param name="tables"></param>
        /// <returns></returns>
        string GenerateTablesSql(List<Table> tables);

        /// <summary>
        /// Create all the tables
        /// </summary>
        void Setup(List<Table> tables);

        #endregion

        #endregion generics
        #endregion public methods

        /// <summary>
        /// Returns true if the file for the db exists... SQL Server is always false.
        /// </summary>
        bool IsFileBasedDatabase { get; }

        #endregion
    }
}
