using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Returns a single object asynchronously based on it's ID, with only the named members copied
        /// </summary>
        /// <typeparam name="T">The type to retrieve</typeparam>
        /// <param name="id">The ID of the object to retrieve</param>
        /// <param name="propertyNames">The names of the members to copy</param>
        /// <param name="cancellationToken">Token to cancel the load</param>
        /// <returns>A task containing an object</returns>
        public async Task<T> GetByIDAsync<T>(long id, List<string> propertyNames, CancellationToken cancellationToken) where T : class,new()
        {
            // The lock is released only when the using block ends, so it stays held across the
            // await until the load completes.
            using (accessLock.CreateScope())
            {
                T item = await LoadObjectAsync<T>(id, cancellationToken).ConfigureAwait(false);
                // Members not named in propertyNames keep the values a parameterless constructor
                // gives them, not the stored values.
                T result = new T();
                CopyMatchingMembers(item, result, typeof(T), propertyNames);
                return result;
            }
        }

        /// <summary>
        /// Saves an object
        /// </summary>
        /// <typeparam name="T">The object to save</typeparam>
        /// <param name="item">The object to save</param>
        /// <returns>The number of rows affected</returns>
        public async Task<int> SaveAsync<T>(T item) where T : class,new()
        {
            using (accessLock.CreateScope())
            {
                // The save runs inside the lock scope so it cannot overlap the other locked
                // operations on this instance.
                return await SaveObjectAsync<T>(item).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes an item by id from the database
        /// </summary>
        /// <typeparam name="T">The object to delete</typeparam>
        /// <param name="id">The id to delete</param>
        /// <returns>Rows affected</returns>
        public async Task<int> DeleteByIDAsync<T>(long id) where T : class,new()
        {
            using (accessLock.CreateScope())
            {
                return await DeleteByIdAsync<T>(id).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes items by id from the database
        /// </summary>
        /// <typeparam name="T">The object to delete</typeparam>
        /// <param name="ids">The list of ids to delete</param>
        /// <returns>Rows affected</returns>
        public async Task<int> DeleteByIDAsync<T>(IEnumerable<long> ids) where T : class,new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                // This counter is reset before queuing, so the value returned reflects only this
                // call.
                pendingOperations = 0;

                // Each id is queued as it is enumerated, and duplicate ids are queued once per
                // occurrence.
                foreach (long id in ids)
                {
                    InsertRecord(typeof(T), id);
                }

                // The flush runs even when ids is empty.
                await FlushAsync4().ConfigureAwait(false);
                // This is cleared after the flush so that nothing queued by this call carries over
                // to the next operation.
                databaseContext.h.Clear();

                // The count is read after the flush, so it reflects what the flush did rather than
                // how many ids were passed.
                return pendingOperations;
            }
        }

        /// <summary>
        /// Returns the count of the stored objects of a type
        /// </summary>
        /// <typeparam name="T">The object to count</typeparam>
        /// <returns>Count of objects</returns>
        public async Task<int> CountAsync<T>() where T : class,new()
        {
            using (accessLock.CreateScope())
            {
                return await CountRowsAsync<T>().ConfigureAwait(false);
            }
        }
    }
}
