using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Pro Object Database 
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Accessing complex types

        #region Simple Index - Required attribute

        /// <summary>
        /// Create the table for a type and initialize it under the given name.
        /// Not allowed while a transaction is open.
        /// </summary>
        /// <typeparam name="T">Type of the records in the table</typeparam>
        /// <param name="tableName">The name used for the table</param>
        public async Task InitializeTableAsync<T>(string tableName)
        {
            // The whole body runs inside the access lock, including the awaits, so no other call
            // on this instance can interleave between creating the table and initializing its
            // index.
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();

                if (IsTransactionOpen)
                {
                    // Table setup is refused while a transaction is open; the message text is
                    // decoded at throw time rather than stored as a literal.
                    throw new NinjaDbProException(RequiredAttribute.DecodeValue(2, 1594694787, null), new object[0]);
                }

                var recordType = typeof(T);
                // The table must exist before the index layer initializes it under the given name,
                // so these two awaits cannot be reordered.
                await CreateTableAsync(recordType).ConfigureAwait(false);
                await databaseContext.Mapper.FindIndex(GetTypeIndex(recordType), tableName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Select all records of a single index
        /// </summary>
        /// <typeparam name="T">Type you are searching on</typeparam>
        /// <typeparam name="TKey">Type of the indexed value</typeparam>
        /// <param name="indexPropertyName">The property name of the field. ie "YearsOld"</param>
        /// <returns>Records of the index</returns>
        public async Task<List<SingleIndexRecord<T, TKey>>> SelectAsync<T, TKey>(string indexPropertyName) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();

                // The index is loaded before it is read, because the lookup on the next line reads
                // only the loaded index for this property.
                await databaseContext.Mapper.GetIndexByNameAsync<T>(indexPropertyName).ConfigureAwait(false);

                var list = databaseContext.Mapper.QuerySingleIndex<T, TKey>(indexPropertyName);

                // The lookup task is awaited here, inside the lock scope, so the lock is held
                // until the records are materialized.
                var returnValue = await list.ConfigureAwait(false);
                return returnValue;
            }
        }


        /// <summary>
        /// Select all records of a single index where the field equals a value
        /// </summary>
        /// <typeparam name="T">Type you are searching on</typeparam>
        /// <typeparam name="TKey">Type of the indexed value</typeparam>
        /// <param name="indexPropertyName">The property name of the field. ie "YearsOld"</param>
        /// <param name="indexValue">The value of the field</param>
        /// <returns>Records that have a matching value</returns>
        public async Task<List<SingleIndexRecord<T, TKey>>> SelectAsync<T, TKey>(string indexPropertyName, TKey indexValue) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();

                await databaseContext.Mapper.GetIndexByNameAsync<T>(indexPropertyName).ConfigureAwait(false);

                // Only records whose indexed value equals indexValue are returned; with no match
                // the result is whatever the index lookup yields for that value.
                var list = databaseContext.Mapper.QuerySingleIndexExactMatch<T, TKey>(indexPropertyName, indexValue);

                var returnValue = await list.ConfigureAwait(false);
                return returnValue;
            }
        }
        #endregion


        #region Select - Composite index

        /// <summary>
        /// Select all records of a composite index column
        /// Field MUST have a [Composite] attribute
        /// </summary>
        /// <typeparam name="T">Type you are searching on</typeparam>
        /// <param name="columnName">The name of the field. ie "YearsOld"</param>
        /// <returns>Records of the composite index</returns>
        public async Task<List<CompositeIndexRecord<T>>> SelectAsync<T>(string columnName) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();

                await databaseContext.Mapper.GetIndexByNameAsync<T>(columnName).ConfigureAwait(false);

                // A null filter value with false selects the whole composite column rather than a
                // filtered subset.
                var list = databaseContext.Mapper.QueryCompositeIndex<T>(columnName);

                var returnValue = await list.ConfigureAwait(false);
                return returnValue;

            }
        }
        #endregion

        #endregion
    }
}
