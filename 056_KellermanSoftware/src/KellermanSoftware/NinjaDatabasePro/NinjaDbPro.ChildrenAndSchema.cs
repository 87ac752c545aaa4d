using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections;
using Caching.Internal;
namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {

        #region Public Methods

        /// <summary>
        /// Fetch a dataset in a data only form. Ascending order by OID support (OID is the ID column).
        /// </summary>
        /// <typeparam name="T">Must be a data only class with a constructor</typeparam>
        /// <param name="pageNumber">The page number to fetch.</param>
        /// <param name="pageSize">The amount of rows in a page.</param>
        /// <param name="ascending">True for ascending, false to return newest records first</param>
        /// <returns>List of objects</returns>
        public List<T> LoadPage<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            // Validation runs before the lock is taken, so bad arguments throw without waiting on
            // other threads.
            ValidatePaging(pageNumber, pageSize);

            lock (syncLock)
            {
                // All reads happen inside syncLock, because the index and data streams in session
                // are shared state.
                EnsureOpen(); //Only opens if database is currently closed

                List<T> retval = new List<T>();
                Type type = typeof(T);

                // A type that was never stored has no table id; it returns an empty list instead
                // of throwing.
                if (tableIds.ContainsKey(type))
                {
                    RecordIndex index = GetTable(session.IndexStream);

                    IEnumerable<BlockInfo> items = index.GetReadings(tableIds[type]);

                    // Ascending keeps the order GetReadings returns; only descending re-sorts, by
                    // record id.
                    if (!ascending)
                        items = items.OrderByDescending(b => b.GetRecordId());

                    // Pages are 1-based: page 3 with size 20 skips 40 records and takes records 41
                    // to 60. When descending, the skip counts from the highest record id.
                    items = items.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                    foreach (BlockInfo item in items)
                    {
                        T obj = (T)ReadObject(item.GetPosition(), type, item.GetRecordId());

                        // ReadObject can return null; those records are left out, so a page can
                        // hold fewer than pageSize items.
                        if (obj != null)
                            retval.Add(obj);

                    }
                }

                return retval;
            }
        }

        /// <summary>
        /// Loads all objects of the type provided
        /// </summary>
        /// <typeparam name="T">Must be a data only class with a constructor</typeparam>
        /// <returns></returns>
        public List<T> LoadAllWithChildren<T>() where T : class, new()
        {

            // Page 1 with int.MaxValue as the size skips nothing and takes every record. (1 - 1) *
            // int.MaxValue is zero, so the multiplication cannot overflow.
            return LoadPageWithChildren<T>(1, int.MaxValue, true);
        }

        /// <summary>
        /// Fetch a dataset in a data only form with all children populated (all levels). Ascending order by OID support (OID is 
        /// the ID column).
        /// </summary>
        /// <typeparam name="T">Must be a data only class with a constructor</typeparam>
        /// <param name="pageNumber">The page number to fetch.</param>
        /// <param name="pageSize">The amount of rows in a page.</param>
        /// <param name="ascending">True for ascending, false to return newest records first</param>
        /// <returns>List of objects</returns>
        public List<T> LoadPageWithChildren<T>(int pageNumber, int pageSize, bool ascending) where T : class, new()
        {
            ValidatePaging(pageNumber, pageSize);

            lock (syncLock)
            {
                EnsureOpen(); //Only opens if database is currently closed

                List<T> retval = new List<T>();
                Type type = typeof(T);

                // A type that was never stored has no table id; it returns an empty list instead
                // of throwing.
                if (tableIds.ContainsKey(type))
                {
                    RecordIndex index = GetTable(session.IndexStream);

                    IEnumerable<BlockInfo> items = index.GetReadings(tableIds[type]);

                    if (!ascending)
                        items = items.OrderByDescending(b => b.GetRecordId());

                    // Pages are 1-based: page 3 with size 20 skips 40 records and takes records 41
                    // to 60. When descending, the skip counts from the highest record id.
                    items = items.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                    foreach (BlockInfo item in items)
                    {
                        T obj = (T)ReadObject(item.GetPosition(), type, item.GetRecordId());
                        // ResolveGraph runs before the null check, so it can receive a null obj
                        // when ReadObject returns nothing.
                        this.ResolveGraph(obj, type, item.GetRecordId());

                        if (obj != null)
                            retval.Add(obj);

                    }
                }

                return retval;
            }
        }

        /// <summary>
        /// Validates that the arguments to a page are correct
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        private void ValidatePaging(int pageNumber, int pageSize)
        {
            // Both values must be at least 1; zero or negative values throw before any stream is
            // touched.
            if (pageNumber <= 0)
                throw new ArgumentOutOfRangeException(NinjaDatabasePro.Resources.ValidationResources.PageNumber);

            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException(NinjaDatabasePro.Resources.ValidationResources.PageSize);
        }

        /// <summary>
        /// Fetch the system schema. Only data only objects will have a schema.
        /// </summary>
        /// <returns>List of tables</returns>
        public List<Table> LoadSchema()
        {
            // LoadSchema reads only tableIds and the reflection caches. It does not call
            // EnsureOpen, so a type appears only if tableIds already holds it.
            lock (syncLock)
            {
                List<Table> retval = new List<Table>();

                foreach (var pair in tableIds)
                {
                    Table table = new Table();

                    table.TableType = pair.Key;
                    table.Fields = new List<Field>();
                    // The index list starts with the primary key property name and is followed by
                    // the named indexes.
                    table.Indexes = GetIndexNames(pair.Key);

                    var fields = GetCachedFields(pair.Key);

                    foreach (var item in fields)
                    {
                        table.Fields.Add(new Field() { FieldType = item.FieldType, Name = item.Name });
                    }

                    var properties = GetCachedProperties(pair.Key);

                    // The cached properties are enumerated as object and cast back to
                    // PropertyInfo; each one becomes a Field with its property type.
                    foreach (object item in properties)
                    {
                        PropertyInfo temp = (PropertyInfo)item;
                        table.Fields.Add(new Field() { FieldType = temp.PropertyType, Name = temp.Name });
                    }

                    retval.Add(table);
                }

                return retval;
            }
        }

        /// <summary>
        /// Checks to see if an index exists for this type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public bool IndexExists<T>(string indexName) where T : class, new()
        {
            return IndexExists(typeof(T), indexName);
        }

        /// <summary>
        /// Checks to see if an index exists for this type
        /// </summary>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public bool IndexExists(Type type, string indexName)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (string.IsNullOrEmpty(indexName))
                throw new ArgumentNullException("indexName");

            // An unknown type has no indexes, so false is returned before GetIndexNames, which
            // would need a primary key and a table id.
            if (!tableIds.ContainsKey(type))
                return false;

            return GetIndexNames(type).Contains(indexName);
        }

        /// <summary>
        /// Returns a list of all the indexes that a type has
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private List<string> GetIndexNames(Type type)
        {
            List<string> retval = new List<string>();
            // The primary key always counts as an index, so its name is always the first entry.
            retval.Add(GetPrimaryKeyProperty(type).Name);
            int typeID = GetTableId(type);
            retval.AddRange(session.NDP.TypeIDToIndexName(typeID));

            return retval;
        }

        #endregion Public Methods





        #region Private - Constructors and Destructors

        /// <summary>
        /// The dispose method is used to make sure the database file and index are closed
        /// properly.
        /// </summary>
        public void Dispose()
        {
            DisposeCore(true);
        }



        /// <summary>
        /// Closes the index and data streams.
        /// </summary>
        private void CloseStreams()
        {
            // Each stream is set to null after closing so a later close skips it.
            if (session.IndexStream != null)
            {
                session.IndexStream.Close();
                session.IndexStream = null;
            }

            if (session.DataStream != null)
            {
                session.DataStream.Close();
                session.DataStream = null;
            }
        }

        /// <summary>
        /// This is the method that actually frees the resources.
        /// </summary>
        /// <param name="fromUser">Determines whether to suppress finalize.</param>
        private void DisposeCore(bool fromUser)
        {
            lock (syncLock)
            {
                // Disposing a second time does nothing: the flag is checked under the lock, so
                // streams are closed at most once.
                if (session.Disposed)
                    return;

                // Streams and the IO manager are released only on the user path. A call with
                // fromUser false only marks the session disposed.
                if (fromUser == true)
                {
                    CloseStreams();

                    if (session.IOManager != null)
                        session.IOManager.Dispose();

                    // Finalization is suppressed only after the resources are released.
                    GC.SuppressFinalize(this);
                }

                session.Disposed = true;
                IsDatabaseOpen = false;
            }
        }


        #endregion Public - Constructors and Destructors

        #region Private Methods

        /// <summary>
        /// Returns the type of a table entry
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static Type GetKeyType(KeyValuePair<Type, int> type)
        {
            return type.Key;
        }


        private static bool IsMappedField(FieldInfo fi)
        {
            // A field is mapped unless it carries IgnoreColumnAttribute.
            return fi.GetCustomAttributes(typeof(IgnoreColumnAttribute), false).Count() == 0;
        }

        private static bool IsMappedProperty(PropertyInfo pi)
        {
            // A property must have no IgnoreColumnAttribute and must have a public setter, or it
            // could not be written back on load.
            return pi.GetCustomAttributes(typeof(IgnoreColumnAttribute), false).Count() == 0 && pi.GetSetMethod() != null;
        }

        private static long SelectPosition(BlockInfo v)
        {
            return v.GetPosition();
        }

        #endregion Private Methods

        #region Private Fields and Locking Objects

        /// <summary>
        /// The reflection caches are static, so they are shared across all database instances,
        /// keyed by type.
        /// </summary>
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<Type, List<PropertyInfo>> propertyCache = new Dictionary<Type, List<PropertyInfo>>();
        private static readonly Dictionary<Type, PropertyInfo> primaryKeyCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> createdDateCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> modifiedDateCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> activeFlagCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> dirtyFlagCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, List<KeyValuePair<FieldInfo, Relationship>>> fieldRelationCache = new Dictionary<Type, List<KeyValuePair<FieldInfo, Relationship>>>();
        private static readonly Dictionary<Type, List<KeyValuePair<PropertyInfo, Relationship>>> foreignKeyPropertyCache = new Dictionary<Type, List<KeyValuePair<PropertyInfo, Relationship>>>();

        /// <summary>
        /// This is for thread safe access to the database. You can only perform one operation
        /// against it at a time.
        /// </summary>
        private static readonly object syncLock = new object();


        #endregion Private Fields and Locking Objects
    }
}
