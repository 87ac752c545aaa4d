using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// NinjaDB is a NoSQL database.
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Asynchronous Public Methods

        #region RetrieveObjectsAsync

        /// <summary>
        /// Returns the objects of the specified type
        /// </summary>
        /// <param name="pageNumber">The page to retrieve</param>
        /// <param name="pageSize">Number per page</param>
        /// <param name="filterByKey">When false the rows are ordered descending before paging</param>
        /// <param name="includeRecords">When true the related records of each object are loaded as well</param>
        /// <param name="cancellationToken">Cancels the operation</param>
        public async Task<List<T>> RetrieveObjectsAsync<T>(int pageNumber, int pageSize, bool filterByKey, bool includeRecords, CancellationToken cancellationToken) where T : class, new()
        {
            EnsureDatabaseOpen();
            var result = new List<T>();
            Type type = typeof(T);

            // A type that was never persisted gives an empty list rather than an error.
            if (databaseContext.ObjectsArePersisted.ContainsKey(type))
            {
                CacheStore table = await LoadDatabaseAsync().ConfigureAwait(false);
                IEnumerable<RecordHeader> rows = table.GetAllEntries(databaseContext.ObjectsArePersisted[type]);

                if (!filterByKey)
                {
                    // Without this, rows stay in stored order.
                    rows = rows.OrderByDescending<RecordHeader, long>(CountRows<T>);
                }

                // Pages are 1-based, so page 1 skips nothing and page 3 with pageSize 10 skips 20
                // rows and takes the next 10. LINQ Skip treats a negative count as zero, so page 0
                // or below returns the first page.
                rows = rows.Skip((pageNumber - 1) * pageSize).Take(pageSize);

                // Rows are read one at a time, each awaited in page order.
                foreach (var row in rows)
                {
                    var item = (T)await ReadValueAsync(row.Size(), type, row.Offset(), cancellationToken).ConfigureAwait(false);

                    if (includeRecords)
                    {
                        await WriteRecordAsync(item, type, row.Offset(), cancellationToken).ConfigureAwait(false);
                    }

                    // Rows that read back as null are left out, so a page can hold fewer than
                    // pageSize items.
                    if (item != null)
                        result.Add(item);
                }
            }

            return result;
        }

        #endregion

        #region StoreObjectAsync

        /// <summary>
        /// Serializes the object to the database. 
        /// </summary>
        public async Task<T> StoreObjectAsync<T>(T objectToStore, CancellationToken cancellationToken) where T : class, new()
        {
            T result = await ReadRecordsAsync<T>(objectToStore, cancellationToken).ConfigureAwait(false);

            // Flushing before returning means pending changes are written to storage by the time
            // the caller gets the result.
            await FlushAsync4().ConfigureAwait(false);

            return result;
        }

        #endregion

        #endregion
    }
}
