using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Generic interface for interacting with .NET objects within a database.
    /// </summary>    
    public interface IObjectCrud
    {
        /// <summary>
        /// Called after reading (not loading) records
        /// </summary>
        IRecordHook AfterRead { get; set; } 

        /// <summary>
        /// Called before inserting (not updating) records
        /// </summary>
        IRecordHook BeforeInsert { get; set; }

        /// <summary>
        /// Called before updating (not inserting) records
        /// </summary>
        IRecordHook BeforeUpdate { get; set; }

        /// <summary>
        /// Called before deleting records
        /// </summary>
        IRecordHook BeforeDelete { get; set; } 

        /// <summary>
        /// Called after inserting (not updating) records
        /// </summary>
        IRecordHook AfterInsert { get; set; }

        /// <summary>
        /// Called after updating (not inserting) records
        /// </summary>
        IRecordHook AfterUpdate { get; set; }

        /// <summary>
        /// Called after deleting records
        /// </summary>
        IRecordHook AfterDelete { get; set; }  

        #region syncronization
        /// <summary>
        /// Synchronize an enum type with a table 
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="oneTimeSync">If true, only creates tables for enums that don't have tables.  Does not modify existing values.</param>
        void SyncTableFromEnum(Type enumType, bool oneTimeSync);
        #endregion

        #region overloaded public methods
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
        List<T> LoadWhere<T>(string whereClause, Dictionary<string, object> parms,string orderBy) where T : class, new();

        /// <summary>
        /// Generates the SQL that would create or modify a table
        /// </summary>
        /// <returns></returns>        
        string GenerateUpgradeTableSql(Type type);

        /// <summary>
        /// Deletes the object by primary key. Recursively deletes all child objects.  If record does not exist, returns none.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKeyValue"></param>
        /// <returns>The number of rows affected</returns>
        int DeleteWithChildren<T>(object primaryKeyValue) where T : class, new();

        /// <summary>
        /// Deletes the object.  Recursively deletes all child objects.  Recurses up to the [FieldRelationshipDepth] attribute.
        /// Defaults to just the current object on error.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        int DeleteWithChildren<T>(T entity) where T : class, new();

        /// <summary>
        /// Deletes the object from the database by primary key.  Returns nothing if the record does not exist.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        int Delete<T>(T entity) where T : class, new();

        /// <summary>
        /// Deletes the object from the database by primary key.  If the record does not exist, returns nothing.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKeyValue"></param>
        /// <returns></returns>
        int DeleteByPrimaryKey<T>(object primaryKeyValue)where T : class, new();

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
        /// <param name="searchParameters">The search properties. All populated properties are used to find objects. Date search is an exact match.</param>
        /// <param name="maxRecords">The maximum number of records to return. Defaults to 500.</param>
        /// <returns>A list of objects (not including children)</returns>
        /// <remarks>To disable the maximum search feature, set MaxRecords to 0. Recommended to use the search with paging.</remarks>
        List<T> Search<T>(T searchParameters, int maxRecords) where T : class, new();

        /// <summary>
        /// Paging version of search
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchParameters">The search properties. All populated properties are used to find objects. Date search is an exact match.</param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize">The page size</param>
        /// <returns>A list of objects (not including children)</returns>
        /// <remarks>To disable the maximum search feature, set MaxRecords to 0</remarks>
        List<T> Search<T>(T searchParameters, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Max record version of search
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchParameters">The search properties. All populated properties are used to find objects. Date search is an exact match.</param>
        /// <param name="orderBy">OrderBy clause</param>
        /// <param name="maxRecords">The maximum number of records to return</param>
        /// <returns>A list of objects (not including children)</returns>
        /// <remarks>To disable the maximum search feature, set MaxRecords to 0</remarks>
        List<T> Search<T>(T searchParameters, string orderBy, int maxRecords) where T : class, new();

        /// <summary>
        /// Paging version of search with an order by clause
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchParameters">The search properties. All populated properties are used to find objects. Date search is an exact match.</param>
        /// <param name="orderBy">OrderBy clause</param>
        /// <param name="page">The page number</param>
        /// <param name="pageSize">The page size</param>
        /// <returns>A list of objects (not including children)</returns>
        /// <remarks>To disable the maximum search feature, set MaxRecords to 0</remarks>
        List<T> Search<T>(T searchParameters, string orderBy, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Returns a count of objects that match the search criteria. Calculated in the database for speed.
        /// </summary>
        /// <typeparam name="T">The class type</typeparam>
        /// <param name="searchParameters">The search properties. All populated properties are used to find objects. Date search is an exact match.</param>
        /// <returns>A count of objects matching the search</returns>
        /// <remarks>To disable the maximum search feature, set MaxRecords to 0</remarks>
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
        /// Generic version of LoadAll that returns a list of T objects
        /// </summary>
        List<T> LoadAll<T>() where T : class, new();

        /// <summary>
        /// Loads all the objects with child objects
        /// </summary>
        List<T> LoadAllWithChildren<T>() where T : class, new();

        /// <summary>
        ///  Loads all the objects with child objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parms"></param>
        /// <returns></returns>
        List<T> LoadAllWithChildren<T>(Dictionary<string, object> parms) where T : class, new();

        /// <summary>
        /// Generic version of LoadAll that returns a list of T objects sorted by the orderBy clause
        /// </summary>
        List<T> LoadAll<T>(string orderBy) where T : class, new();

        /// <summary>
        /// Generic version of LoadByColumn that returns a list of T objects
        /// </summary>
        List<T> LoadByColumn<T>(string columnName, object columnValue) where T : class, new();

        /// <summary>
        /// Generic version of LoadByColumn that returns a list of T objects
        /// </summary>
        List<T> LoadByColumnWithChildren<T>(string columnName, object columnValue) where T : class, new();

        /// <summary>
        /// Returns a constructed object of T with data or null. Generic version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameters">The name/value parameters</param>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        T LoadOne<T>(Dictionary<string, object> parameters) where T : class, new();

        /// <summary>
        /// Returns a constructed object of T with data or null. Generic version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKeyValue">The value of the primary key</param>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        T LoadOne<T>(object primaryKeyValue) where T : class, new();

        /// <summary>
        /// Returns a single instance of a T.  If the record does not exist, returns the default version of T
        /// </summary>
        T LoadOne<T>() where T : class, new();

        /// <summary>
        /// Returns a constructed object of T with data or null. Generic version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        T LoadOne<T>(string whereClause) where T : class, new();

        /// <summary>
        /// Returns a constructed object of T with data or null. Generic version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        T LoadOne<T>(string whereClause, Dictionary<string, object> parameters) where T : class, new();


        /// <summary>
        /// Returns a constructed object of T with data or null. Generic version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parameters"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        T LoadOne<T>(string whereClause, Dictionary<string, object> parameters, string orderBy) where T : class, new();

        /// <summary>
        /// Returns the top N records for a given SQL query
        /// </summary>
        /// <returns>A list of objects</returns>
        // ReSharper disable once InconsistentNaming
        List<T> LoadTop<T>(int records) where T : class, new();

        /// <summary>
        /// Returns the top N records for a given SQL query
        /// </summary>
        /// <typeparam name="T">A .NET class type</typeparam>
        /// <param name="orderBy"></param>
        /// <param name="records">The maximum number of records to return</param>
        /// <returns>A list of objects</returns>
        // ReSharper disable once InconsistentNaming
        List<T> LoadTop<T>(string orderBy, int records) where T : class, new();

        /// <summary>
        /// Returns the top N records for a given SQL query
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parameters"></param>
        /// <param name="orderBy"></param>
        /// <param name="records"></param>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        List<T> LoadTop<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int records) where T : class, new();


        /// <summary>
        /// Returns a specific page of records
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="page">The page number</param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        /// <remarks>SQL Server 2005 Compatible. Does not load children tables.</remarks>
        List<T> LoadPage<T>(int page, int pageSize) where T : class, new();

        /// <summary>
        /// Returns a specific page of records
        /// </summary>        
        /// <param name="orderBy"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns>The requested rows</returns>        
        List<T> LoadPage<T>(string orderBy, int page, int pageSize) where T : class, new();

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
        /// <remarks>SQL Server 2005 Compatible. Does not load children tables.</remarks>
        List<T> LoadPage<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int page, int pageSize) where T : class, new();

        /// <summary>
        /// Returns a specific page of records, optionally loading the child objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="whereClause"></param>
        /// <param name="parameters"></param>
        /// <param name="orderBy"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <param name="loadChildren">True to load the child objects</param>
        /// <returns></returns>
        List<T> LoadPage<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int page, int pageSize, bool loadChildren) where T : class, new();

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
        /// Searches a list of parent objects for child objects where the objects are related by [FieldRelationship] attributes.
        /// Updates properties in parent list with children. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TU">The child object type.</typeparam>
        /// <param name="parentObject">The list of objects to search for children based on object properties.</param>
        /// <param name="childObjects">The  list of child objects to search.</param>
        /// <returns>True if objects were changed with setting default values.</returns>
        bool SetForeignKeys<T,TU>(T parentObject, List<TU> childObjects);

        /// <summary>
        /// Updates the object by the primary key, saving all non-read-only properties in the object to the database.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity">The entity to update in the database.</param>
        /// <returns></returns>
        T Update<T>(T entity) where T : class, new();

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
        T SaveWithChildren<T>(T entity) where T : class, new() ;

        /// <summary>
        /// Saves all entities in the List to the database. Recursively saves all child objects. Recursion default depth is one (1) level deep.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The entities to save with children.</param>
        void SaveWithChildren<T>(List<T> list) where T : class, new();        
       

        /// <summary>
        /// Returns the Max Identity or Max Primary Key for a class.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        long GetMaxPrimaryKey<T>() where T : class, new();

        /// <summary>
        /// Delete a record from the given table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameters"></param>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        int Delete<T>(Dictionary<string, object> parameters) where T : class, new();

        /// <summary>
        /// Get the table info associated with a class
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        Table GetObjectMap<T>() where T : class, new();

        #region generics

        /// <summary>
        /// Returns a list of all records without populating the children tables.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        List<T> LoadLookup<T>() where T : class, new();


        /// <summary>
        /// Returns the result of a stored procedure as a list of T objects
        /// </summary>
        List<T> LoadFromSproc<T>(string storedProcedureName) where T : class, new();

        /// <summary>
        /// Returns the result of a stored procedure as a list of T objects
        /// </summary>
        List<T> LoadFromSproc<T>(string storedProcedureName, Dictionary<string, object> parameters) where T : class, new();


        /// <summary>
        /// Runs a stored procedure and returns a list of objects
        /// </summary>
        /// <typeparam name="T">The returned object type</typeparam>
        /// <param name="storedProcedureName">The sproc name</param>
        /// <returns></returns>
        List<T> LoadFromSprocWithChildren<T>(string storedProcedureName) where T : class, new();

        /// <summary>
        /// Runs a stored procedure and returns a list of objects. Populates all child objects as well.
        /// </summary>
        /// <typeparam name="T">The returned object type</typeparam>
        /// <param name="storedProcedureName">The sproc name</param>
        /// <param name="parameters">A parameters dictionary</param>
        /// <returns></returns>
        List<T> LoadFromSprocWithChildren<T>(string storedProcedureName, Dictionary<string, object> parameters) where T : class, new();

        /// <summary>
        /// Create a table
        /// </summary>
        /// <typeparam name="T"></typeparam>        
        void CreateTableFromClass<T>() where T : class, new();


        /// <summary>
        /// Creates empty tables from all the classes in the given namespace. If table already exists, changes are applied.
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="namespaceName"></param>
        void CreateTablesFromNamespace(Assembly assembly, string namespaceName);

        /// <summary>
        /// Updates the table structure. Preserves data if possible. Use to verify the table structure.  Errors are common.
        /// </summary>
        /// <typeparam name="T"></typeparam>        
        void SynchronizeTableStructure<T>() where T : class, new();

        /// <summary>
        /// Updates the table structure for all tables that match a namespace. Preserves data if possible. Use to verify the table structure.  Errors are common.
        /// </summary>        
        /// <param name="assembly"></param>
        /// <param name="namespaceName"></param>
        void SynchronizeNamespaceStructure( Assembly assembly, string namespaceName);        

        /// <summary>
        /// Generates SQL from all the classes in the given namespace
        /// </summary>
        string GenerateNamespaceSql( Assembly assembly, string namespaceName);


        /// <summary>
        /// Returns the SQL which makes the database the same structure as the table objects
        /// </summary>        
        /// <param name="assembly"></param>
        /// <param name="namespaceName"></param>
        string GenerateUpgradeNamespaceSql(Assembly assembly, string namespaceName);

        /// <summary>
        /// Creates the tables
        /// </summary>        
        /// <param name="assembly"></param>
        /// <param name="namespaceName"></param>
        void Setup(Assembly assembly, string namespaceName);

        /// <summary>
        /// Create all the tables
        /// </summary>
        void Setup(List<Table> tables);

        /// <summary>
        /// Get the # of records in the table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        long Count<T>() where T : class, new();

        /// <summary>
        /// Returns the update SQL for the entire namespace or null
        /// </summary>
        /// <param name="updatedTables">An updated list of tables</param>
        string GenerateUpgradeTablesSql(List<Table> updatedTables);

        #endregion generics
        #endregion public methods
    }


}
