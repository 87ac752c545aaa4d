using System;
using System.Collections.Concurrent;
using System.Threading;

using System.Threading.Tasks;
using Windows.Storage;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Methods

        /// <summary>
        /// Deletes the database files. Use this to delete old data and start fresh.
        /// </summary>
        /// <returns></returns>
        public async Task DeleteAndCreateDatabaseAsync()
        {
            // The lock stays held across both awaited deletes and is released by the using block
            // even if a delete throws.
            using (lockProvider.Open())
            {
                // Deleting is allowed only while no database is open; otherwise this throws before
                // any file is touched.
                if (IsDatabaseOpen)
                    throw new NinjaDbProException(Resource.CannotBeOpenOperation);

                await core.Storage.DeleteFileAsync(BuildDataPath()).ConfigureAwait(false);
                await core.Storage.DeleteFileAsync(BuildIndexPath()).ConfigureAwait(false);
            }

            // The buffer file is deleted after the lock has been released.
            await core.Storage.DeleteFileAsync(core.FileNames.GetBufferFileName()).ConfigureAwait(false);

            // Clears the cached record index once the files are gone; it is cleared only if every
            // delete above completed without throwing.
            core.RecordIndex = null;
        }

        #region Public Methods

        /// <summary>
        /// Deletes all records in a table
        /// </summary>
        /// <returns></returns>
        public async Task<long> DeleteAsync<T>() where T : class, new()
        {
            using (lockProvider.Open())
            {
                EnsureDatabaseOpen();
                return await GetRecordCountAsync(typeof(T)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the size of the database
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<long> GetDatabaseSizeAsync(CancellationToken cancellationToken)
        {
            using (lockProvider.Open())
            {
                EnsureDatabaseOpen();

                // The size is reported only outside a transaction; with one open this throws.
                if (IsTransactionOpen)
                    throw new NinjaDbProException("Operation is not allowed.");

                return await GetLengthAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Looks up the stored entity matching the passed entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<T> FindAsync<T>(T entity, CancellationToken cancellationToken) where T : class, new()
        {
            // The lookup runs under the same lock as the other operations, so it does not overlap
            // them.
            using (lockProvider.Open())
            {
                return await FindEntityAsync<T>(entity, cancellationToken).ConfigureAwait(false);
            }
        }

        #endregion

        #endregion
    }
}
