using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace TortaliaSoftware.NinjaWinRTDatabase {
    public sealed partial class NinjaDbPro : IDisposable {



        /// <summary>
        /// Removes a given entity from the database
        /// </summary>
        /// <typeparam name="T">The type of object</typeparam>
        /// <param name="entity">The entity to remove</param>
        /// <returns>The result of the removal</returns>
        public async Task<int> RemoveAsync<T>(T entity) where T : class, new() {
            // The lock is released only when the using block ends, which is after the awaited
            // removal completes, so no other session operation interleaves with it.
            using (var lockDb = lockProvider.Open()) {
                return await DoRemove<T>(entity).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removes a given entity from the database
        /// </summary>
        /// <typeparam name="T">The type of object</typeparam>
        /// <param name="id">The primary key of the entity to remove</param>
        /// <returns>The result of the removal</returns>
        public async Task<int> RemoveAsync<T>(long id) where T : class, new() {
            // The lock is held across the await, as in the overload above.
            using (var lockDb = lockProvider.Open()) {
                return await DoRemove<T>(id).ConfigureAwait(false);

            }
        }

        /// <summary>
        /// Removes the given entities from the database
        /// </summary>
        /// <typeparam name="T">The type of object</typeparam>
        /// <param name="ids">The primary key values</param>
        /// <returns>The resulting count</returns>
        public async Task<int> RemoveAsync<T>(IEnumerable<long> ids) where T : class, new() {
            using (var lockDb = lockProvider.Open()) {
                EnsureDatabaseOpen();
                // The count is reset here so the value returned below covers only this call, not
                // work left over from an earlier operation.
                cacheSize = 0;

                // With an empty sequence nothing is indexed, but the flush below still runs.
                foreach (var id in ids) {
                    IndexRecord(typeof(T), id);
                }

                await FlushAsync2().ConfigureAwait(false);
                // Pending records are cleared only after the flush has been awaited, so nothing
                // queued here is dropped before it is written.
                core.PendingRecords.Clear();

                return cacheSize;
            }
        }

        /// <summary>
        /// Removes everything of the given type
        /// </summary>
        /// <typeparam name="T">The type of object</typeparam>
        /// <returns>The result of the removal</returns>
        public async Task<int> RemoveAllAsync<T>() where T : class, new() {
            using (var lockDb = lockProvider.Open()) {
                return await InsertAsync<T>().ConfigureAwait(false);
            }
        }

    }
}
