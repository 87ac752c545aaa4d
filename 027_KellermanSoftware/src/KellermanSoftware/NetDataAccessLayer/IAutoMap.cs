using System;
using System.Collections.Generic;
using System.Reflection;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// The interface for an AutoMap, use to map a list of types to database tables
    /// </summary>
    public interface IAutoMap
    {
        /// <summary>
        /// The default schema
        /// </summary>
        string DefaultSchema { get; set; }

        /// <summary>
        /// List of types that have been converted
        /// </summary>
        Dictionary<Type, Table> ObjectMap { get; set; }

        /// <summary>
        /// Should any null properties be assigned a default non NULL value
        /// </summary>
        bool SetDefaults { get; set; }

        /// <summary>
        /// Fill in the created, createdby, modified, modifiedby
        /// </summary>
        bool FillInMaintenanceFields { get; set; }

        /// <summary>
        /// A way to enforce using a particular maintenancefield.  Only used
        /// if the list is populated
        /// </summary>
        List<MaintenanceField> MaintenanceFields { get; set; }

        /// <summary>
        /// Return all the tables the AutoMap has mapped
        /// </summary>
        IEnumerable<Table> MappedTables { get; }

        /// <summary>
        /// Whether table names should be pluralized, default is true
        /// </summary>
        bool PluralTableNames { get; set; }

        /// <summary>
        /// The default string length when no attributes specify a length
        /// </summary>
        int DefaultStringLength { get; set; }

        /// <summary>
        /// The default primary key name, if not supplied "Id" will be used
        /// </summary>
        string DefaultPrimaryKeyName { get; set; }

        /// <summary>
        /// Sort a list of tables so the least dependent one are first in the array
        /// </summary>
        /// <returns></returns>
        List<Table> SortDependencies(List<Table> tables);

        List<Table> GetTablesMap();

        /// <summary>
        /// Set the string length of a colum if not set by attributes
        /// </summary>
        void SetDefaultStringLength(Table table);

        void SaveObjectMap(string filePath);

        void LoadObjectMap(string filePath);

        void ClearDatabaseMappings();

        void ClearMappings();

        /// <summary>
        /// Return a table by name
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        Table GetTableNameMap(string tableName);

        /// <summary>
        /// Figure out unique and non-unique indexes for a list of tables
        /// </summary>
        void MapIndexesForTables(List<Table> tables);

        /// <summary>
        /// Figure out foreign key constraints for a table
        /// </summary>
        /// <param name="tableList"></param>
        void MapForeignKeyConstraintsForTables(List<Table> tableList);

        /// <summary>
        /// Returns the first string column.  SQL Server requires at least 1 
        /// string column to create a view due to "duplicate column name" 
        /// </summary>
        /// <param name="table">The table to search</param>
        /// <returns>A fieldname or null</returns>
        string GetFirstStringColumn(Table table);

        /// <summary>
        /// The load-with-children path reads PrimaryKey, Fields, IsNew and IsDirty from the result.
        /// Every type reached through a parent or child property therefore needs a map with a
        /// primary key.
        /// </summary>
        Table GetObjectMap(Type type);

        bool ObjectMapExists(Type type);

        bool VerifyNamespace(string namespaceName);

        bool VerifyMap(Type type);

        Table GetSqlMap(Type type, string sql, Dictionary<string, object> record);

        /// <summary>
        /// Create a class map for the type and return it
        /// </summary>
        Table CreateClassMap(Type type);

        /// <summary>
        /// Takes a namespace and creates a collection of .NET object to DAL table mapping objects.  This abstracts
        /// out the DatabaseProvider implementation and allows automatic mapping of tables.
        /// </summary>
        /// <param name="namespaceName"></param>
        /// <returns></returns>
        IList<Table> MapTablesFromNamespace(string namespaceName);

        /// <summary>
        /// Takes the namespace of a type (such as the fqn of Customer)  and creates a collection of 
        ///  .NET object to DAL table mapping objects.  This abstracts out the DatabaseProvider
        /// implementation and allows automatic mapping of tables.
        /// </summary>
        IList<Table> MapTablesFromNamespace(Type type);

        /// <summary>
        /// Takes a namespace and creates a collection of .NET object to DAL table mapping objects.  This abstracts
        /// out the DatabaseProvider implementation and allows automatic mapping of tables.
        /// </summary>
        /// <param name="namespaceName"></param>
        /// <returns></returns>
        IList<Table> MapTablesFromNamespace(Assembly assembly, string namespaceName);

        /// <summary>
        /// The property is named by string, so renaming the property also requires changing this
        /// call's argument.
        /// </summary>
        void SetComposition(Type type, string propertyName);

        /// <summary>
        /// The parent property and its foreign key are both given by name and are not checked at
        /// compile time.
        /// </summary>
        void SetParent(Type type, string propertyName, string foreignKeyName);

        /// <summary>
        /// Same naming rule as SetParent, for the child side of a relation.
        /// </summary>
        void SetChild(Type type, string propertyName, string foreignKeyName);

        /// <summary>
        /// Return the parent or child key name
        /// </summary>
        string GetParentKeyName(PropertyInfo property);

        /// <summary>
        /// Return the parent or child key name
        /// </summary>
        string GetChildKeyName(PropertyInfo property);

        List<Table> GetAssociatedTables(Type type);
    }
}
