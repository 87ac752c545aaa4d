using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro
    {
        /// <summary>
        /// Get the size of the database.
        /// Fails while a transaction is open.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>The size of the database</returns>
        public async Task<long> GetDatabaseSizeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Each operation holds the access lock until its awaited storage call finishes, so
            // these calls never overlap on one database instance.
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();

                // The size is refused while a transaction is open, since it is read from the data
                // file.
                if (IsTransactionOpen)
                {
                    throw new NinjaDbProException(BaseStorage.ResolveCachedName(586853175, 'Ý', 2, 13), new object[0]);
                }

                return await GetLengthAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Get a count of a particular object type in the database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>The number of objects found</returns>
        public async Task<long> CountAsync<T>()
            where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();

                return await GetRecordCountAsync(typeof(T)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Store an object in the database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">Object instance to store</param>
        /// <param name="cancellationToken"></param>
        /// <returns>The stored object</returns>
        public async Task<T> StoreObjectAsync<T>(T obj, CancellationToken cancellationToken = default(CancellationToken)) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                return await InsertAsync<T>(obj, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Store a list of objects in the database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">Objects to store</param>
        /// <param name="cancellationToken"></param>
        /// <returns>The stored objects</returns>
        public async Task<List<T>> StoreObjectsAsync<T>(List<T> list, CancellationToken cancellationToken = default(CancellationToken)) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                return await InsertManyAsync<T>(list, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Store only the named properties of an object. The stored copy is loaded by its key, or created when the key is 0,
        /// the named properties are copied onto it and it is stored. The key of the stored copy is set on the passed object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">Object instance that holds the key and the values to store</param>
        /// <param name="propertyNames">Names of the properties to store</param>
        /// <param name="cancellationToken"></param>
        /// <returns>The stored object</returns>
        public async Task<T> StoreObjectAsync<T>(T obj, List<string> propertyNames, CancellationToken cancellationToken = default(CancellationToken)) where T : class, new()
        {
            // The key is read before the lock is taken, so another caller can change it on the
            // passed object between this read and the load below.
            Type entityType = typeof(T);
            PropertyInfo keyProperty = MetadataCache.GetPrimaryKeyProperty(entityType);
            long key = (long)PropertyMapping.GetPropertyValue<PropertyInfo, object>(keyProperty, (object)obj, null, 421, 390);

            using (accessLock.CreateScope())
            {
                T entity;
                // A key of 0 means the object has never been stored, so a fresh instance is built
                // instead of loading one.
                if (key == 0L)
                {
                    entity = (T)SqlScriptBuilder.CreateInstanceOf<Type>(entityType, 507, 398);
                }
                else
                {
                    entity = await LoadObjectAsync<T>(key, cancellationToken).ConfigureAwait(false);
                }

                // Only the named properties are copied onto the loaded or new copy; its other
                // members keep their stored values, or defaults on a new instance.
                CopyMatchingMembers((object)obj, (object)entity, entityType, propertyNames);

                // Storing the merged copy rather than the passed object keeps unnamed properties
                // from being overwritten in the database.
                T stored = await InsertAsync<T>(entity, cancellationToken).ConfigureAwait(false);

                // The key of the stored copy is written back so the passed object can be used for
                // later partial stores; after a first store it moves from 0 to the assigned key.
                NinjaDbProException.SetPropertyValue<PropertyInfo, object, object>(keyProperty, (object)obj,
                    PropertyMapping.GetPropertyValue<PropertyInfo, object>(keyProperty, (object)stored, null, 196, 231), null, 666, 688);

                return stored;
            }
        }
    }
}
