#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Indexing;

#endregion

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// NinjaDbPro is an embedded database that can do Object Relational Mapping of
    /// objects and their children without having to write SQL.
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Performance Methods

        /// <summary>
        /// Caches the type
        /// </summary>
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        private static readonly Dictionary<Type, List<PropertyInfo>> propertyCache = new Dictionary<Type, List<PropertyInfo>>();

        /// <summary>
        /// Primary key property info
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> keyPropertyCache = new Dictionary<Type, PropertyInfo>();

        private static readonly Dictionary<Type, PropertyInfo> createdDateCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> modifiedDateCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> childPropertyCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> counterPropertyCache = new Dictionary<Type, PropertyInfo>();

        /// <summary>
        /// Caches the relationships
        /// </summary>
        private static readonly Dictionary<Type, List<KeyValuePair<FieldInfo, Relationship>>> fieldRelationshipCache =
            new Dictionary<Type, List<KeyValuePair<FieldInfo, Relationship>>>();

        /// <summary>
        /// Caches the relationships
        /// </summary>
        private static readonly Dictionary<Type, List<KeyValuePair<PropertyInfo, Relationship>>> foreignKeyPropertyCache =
            new Dictionary<Type, List<KeyValuePair<PropertyInfo, Relationship>>>();

        #endregion

        #region Private Members

        /// <summary>
        /// Locks the database while loading or saving
        /// </summary>
        private static readonly object syncLock = new object();

        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// Loads all objects of a type with their parent/child relationships
        /// recursively and in an object oriented way
        /// </summary>
        /// <returns>List of objects loaded from the database</returns>
        public List<T> LoadAllWithChildren<T>() where T : class, new()
        {
            // Page 1 with a size of Int32.MaxValue keeps the skip count at zero and takes every
            // record in ascending order.
            var results = LoadPageWithChildren<T>(1, Int32.MaxValue, true);
            return results;
        }

        /// <summary>
        /// Loads a subset of objects of a type with their parent/child relationships
        /// recursively and in an object oriented way
        /// </summary>
        /// <param name="pageNumber">The pages start at 1</param>
        /// <param name="pageSize">Number of objects in the page</param>
        /// <param name="ascending">True for ascending and false for descending</param>
        /// <returns>List of objects loaded from the database</returns>
        public List<T> LoadPageWithChildren<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            ValidatePagingArguments(pageNumber, pageSize);

            // All NinjaDbPro instances share one static lock, so loads and disposal in different
            // instances also wait for each other.
            lock (syncLock)
            {
                // This check runs inside the lock, so a concurrent Dispose cannot close the
                // streams between the check and the reads.
                EnsureDatabaseOpen();

                var results = new List<T>();
                var type = typeof(T);

                // A type that was never stored gives an empty list instead of an error.
                if (context.TableIds.ContainsKey(type))
                {
                    // Paging arguments are checked before the lock is taken, so invalid input
                    // throws without waiting on other callers.
                    var pageIndex = GetOrLoadPageIndex(storageStream);
                    IEnumerable<BlockInfo> positionSearch = pageIndex.Find(context.TableIds[type]);

                    //Descending
                    if (!ascending)
                    {
                        // Descending order sorts on the block key. Ascending keeps the order that
                        // the page index returns.
                        positionSearch = positionSearch.OrderByDescending(x => x.GetKey());
                    }

                    // Skip runs before Take, so page 3 with size 10 skips 30 entries and takes up
                    // to 10. The product is 32-bit, so a large page number times a large page size
                    // overflows.
                    positionSearch = positionSearch.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                    foreach (var position in positionSearch)
                    {
                        // The block value is the record position and the key is the record id. The
                        // id also goes to TraverseRelations so that children can be matched to
                        // this parent.
                        var t = (T)ReadRecord(position.GetValue(), type, position.GetKey());
                        // TraverseRelations is called before the null check, so it also receives
                        // records that read back as null. Those records are then left out of the
                        // page, which can come back shorter than pageSize.
                        TraverseRelations(t, type, position.GetKey());
                        if (t != null)
                        {
                            results.Add(t);
                        }
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// Checks that the page number and the page size are positive
        /// </summary>
        /// <param name="pageNumber">The pages start at 1</param>
        /// <param name="pageSize">Number of objects in the page</param>
        private void ValidatePagingArguments(int pageNumber, int pageSize)
        {
            // Pages are numbered from 1. A zero page would make the skip count negative.
            if (pageNumber <= 0)
            {
                throw new ArgumentOutOfRangeException("pageNumber", 
                    Miscellaneous.PAGE_NUMBER_MUST_BE_POSITIVE);
            }

            if (pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", 
                    Miscellaneous.PAGE_SIZE_MUST_BE_POSITIVE);
            }
        }

        /// <summary>
        /// Load a list of tables, their fields and indexes
        /// </summary>
        /// <returns>List of tables in the database</returns>
        public List<Table> LoadSchema()
        {
            lock (syncLock)
            {
                var tables = new List<Table>();

                // A table is listed only if it has an id in the context. The listing does not
                // check that the database is open.
                foreach (var type in context.TableIds.Keys)
                {
                    var table = new Table
                    {
                        TableType = type,
                        Fields = new List<Field>(),
                        Indexes = GetTableIndexes(type)
                    };

                    foreach (var item in GetCachedFields(type))
                    {
                        table.Fields.Add(new Field { FieldType = item.FieldType, Name = item.Name });
                    }

                    foreach (var item in GetCachedProperties(type))
                    {
                        // The field and property lists are built separately, so a table's fields
                        // list all fields first and then all properties.
                        table.Fields.Add(new Field { FieldType = ((PropertyInfo)item).PropertyType, Name = item.Name });
                    }

                    tables.Add(table);
                }

                return tables;
            }
        }

        /// <summary>
        /// Determines if an index exists in a table
        /// </summary>
        /// <typeparam name="T">Type of the object</typeparam>
        /// <param name="indexName">Index name</param>
        /// <returns>True if the index exists, false if it does not exist or table doesn't exist</returns>
        public bool IndexExists<T>(string indexName) where T : class, new()
        {
            return IndexExists(typeof(T), indexName);
        }

        /// <summary>
        /// Determines if an index exists in a table
        /// </summary>
        /// <param name="type">Type of the object</param>
        /// <param name="indexName">Index name</param>
        /// <returns>True if the index exists, false if it does not exist or table doesn't exist</returns>
        public bool IndexExists(Type type, string indexName)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (string.IsNullOrEmpty(indexName))
            {
                // The message text is passed as the parameter name, so it appears as ParamName on
                // the exception.
                throw new ArgumentNullException(Miscellaneous.INDEX_NAME_CANNOT_BE_EMPTY_OR_NULL);
            }

            // An unknown type returns false instead of throwing.
            if (!context.TableIds.ContainsKey(type))
            {
                return false;
            }

            var indexes = GetTableIndexes(type);
            // The comparison is ordinal and case-sensitive, and a name matching the primary key
            // property counts as an index.
            return indexes.Contains(indexName);
        }

        /// <summary>
        /// Returns a generated list of indexes
        /// </summary>
        /// <param name="type">Type to examine</param>
        /// <returns>List of table indexes</returns>
        private List<string> GetTableIndexes(Type type)
        {
            var returnValue = new List<string>();
            // This expects every table type to have a primary key property.
            returnValue.Add(GetPrimaryKeyProperty(type).Name);

            var tableId = GetTableId(type);
            returnValue.AddRange(indexManager.GetIndexNames(tableId));
            return returnValue;
        }

        /// <summary>
        /// Free resources and close streams
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Close the storage handles
        /// </summary>
        private void CloseStreams()
        {
            if (storageStream != null)
            {
                storageStream.Close();
                storageStream = null;
            }

            // The storage stream and the data stream are closed separately, and each field is set
            // to null so that a second call skips it.
            if (context.DataStream != null)
            {
                context.DataStream.Close();
                context.DataStream = null;
            }
        }

        /// <summary>
        /// Disposes the database
        /// </summary>
        /// <param name="disposing">True if disposing, false if not</param>
        private void Dispose(bool disposing)
        {
            lock (syncLock)
            {
                // Repeated Dispose calls return here and do not touch the streams or the cache
                // again.
                if (isDisposed)
                {
                    return;
                }

                if (disposing)
                {
                    CloseStreams();

                    if (context.Cache != null)
                    {
                        context.Cache.Dispose();
                    }

                    // Finalization is suppressed only on an explicit dispose. The class is sealed,
                    // so no subclass finalizer depends on it.
                    GC.SuppressFinalize(this);
                }

                // The instance is marked as disposed and closed even when disposing is false, so
                // it cannot be reopened through this path.
                isDisposed = true;
                IsDatabaseOpen = false;
            }
        }

        #endregion

        #region Helpers

        private static Type GetTypeKey(KeyValuePair<Type, int> entry)
        {
            return entry.Key;
        }

        private static bool IsColumnField(FieldInfo field)
        {
            return field.GetCustomAttributes(typeof(IgnoreColumnAttribute), false).Count() == 0;
        }

        private static bool IsWritableColumnProperty(PropertyInfo property)
        {
            // A property counts only if it has a public setter and is not marked IgnoreColumn,
            // because the loader needs to assign it.
            return property.GetCustomAttributes(typeof(IgnoreColumnAttribute), false).Count() == 0 && property.GetSetMethod() != null;
        }

        private static long GetRecordId(BlockInfo block)
        {
            // This returns the record's storage position, not its key.
            return block.GetValue();
        }

        #endregion
    }
}
