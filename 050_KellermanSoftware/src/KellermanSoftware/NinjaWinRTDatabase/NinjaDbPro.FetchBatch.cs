using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// High performance database for storing objects with an index
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Batch of objects to return with pagination
        /// </summary>
        /// <typeparam name="T">Some POCO</typeparam>
        /// <param name="pageNumber">1 indexed page number</param>
        /// <param name="pageSize">Number of records to return each time</param>
        /// <param name="descending">Return most recent entries</param>
        /// <returns>List of objects</returns>
        public async Task<List<T>> FetchBatchAsync<T>(int pageNumber, int pageSize, bool descending, CancellationToken cancellationToken) where T : class, new()
        {
            // Validation runs before the session is opened, so a bad page number or size fails
            // without taking the lock.
            ValidateRange(pageNumber, pageSize);
            SessionScope stream = null;

            try
            {
                
                stream = lockProvider.Open();
               
                // The only difference from FetchBatchWithoutCloseAsync is the true passed here;
                // both validate the range and open the session the same way.
                return await FetchBatchAsync<T>(pageNumber, pageSize, descending, true, cancellationToken).ConfigureAwait(false);                    
            }
            finally
            {
                // The check covers an Open call that throws, when there is no session to dispose.
                if (stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Batch of objects to return with pagination, leaving the file open
        /// </summary>
        /// <typeparam name="T">Some POCO</typeparam>
        /// <param name="pageNumber">1 indexed page number</param>
        /// <param name="pageSize">Number of records to return each time</param>
        /// <param name="descending">Return most recent entries</param>
        /// <returns>List of objects</returns>
        public async Task<List<T>> FetchBatchWithoutCloseAsync<T>(int pageNumber, int pageSize, bool descending, CancellationToken cancellationToken) where T : class, new()
        {
            ValidateRange(pageNumber, pageSize);
            SessionScope stream = null;

            try
            {
                stream = lockProvider.Open();

                return await FetchBatchAsync<T>(pageNumber, pageSize, descending, false, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Batch of objects to return with pagination, ordered by an index
        /// </summary>
        /// <typeparam name="T">Some POCO</typeparam>
        /// <param name="indexName">Name of the index to order by</param>
        /// <param name="pageNumber">1 indexed page number</param>
        /// <param name="pageSize">Number of records to return each time</param>
        /// <param name="ascending">Return the keys in ascending order</param>
        /// <returns>List of objects</returns>
        public async Task<List<T>> FetchBatchByIndexAsync<T>(string indexName, int pageNumber, int pageSize, bool ascending, CancellationToken cancellationToken) where T : class, new()
        {
            ValidateRange(pageNumber, pageSize);
            SessionScope stream = null;

            try
            {
                stream = lockProvider.Open();
                // This overload reads indexes itself instead of going through the inner
                // FetchBatchAsync, so it makes sure the database is open first.
                EnsureDatabaseOpen();

                // Only the keys are read in index order here; records are loaded one at a time
                // afterwards, so the result keeps the index order.
                IEnumerable<long> ids = await (ascending ? recordWriter.GetPrimaryKeysAsync<T>(indexName) : recordWriter.GetPrimaryKeysDescendingAsync<T>(indexName)).ConfigureAwait(false);
                // Skip counts whole pages before the requested one, so pageNumber 1 skips 0 keys
                // and pageNumber 3 with pageSize 20 skips 40 and returns keys 41 to 60; a page
                // past the end gives an empty list.
                ids = ids.Skip((pageNumber - 1) * pageSize).Take(pageSize);
                List<T> resultTables = new List<T>();

                // Each record is awaited in turn, which keeps the list in key order and lets the
                // cancellation token stop the loop between records.
                foreach (long id in ids)
                {
                    var record = await RetrieveAsync<T>(id, cancellationToken).ConfigureAwait(false);
                    resultTables.Add(record);
                }

                return resultTables;
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Fetch a record by record ID with only the given fields filled
        /// </summary>
        /// <typeparam name="T">Some POCO</typeparam>
        /// <param name="recordId">Unique Record ID</param>
        /// <param name="fieldNames">Names of the fields to copy</param>
        /// <returns>New object holding the requested fields</returns>
        public async Task<T> FetchFieldsAsync<T>(long recordId, List<string> fieldNames, CancellationToken cancellationToken) where T : class, new()
        {
            SessionScope stream = null;

            try
            {
                stream = lockProvider.Open();

                T source = await RetrieveAsync<T>(recordId, cancellationToken).ConfigureAwait(false);
                // A fresh instance is filled, so fields not named in fieldNames keep the defaults
                // from the parameterless constructor rather than the stored values.
                T result = new T();
                CopyValues(source, result, typeof(T), fieldNames);
                return result;
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }
    }
}
