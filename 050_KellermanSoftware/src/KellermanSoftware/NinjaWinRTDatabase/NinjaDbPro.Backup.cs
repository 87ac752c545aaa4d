using System;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.Serialization;

#if NETFX_CORE
using Windows.Storage;
#endif

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Pro version of NinjaDB for .NET WinRT
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {

        #region BACKUP

        /// <summary>
        /// Copy the database directory to a numbered backup
        /// The database must be closed before calling Backup
        /// </summary>
        /// <param name="backupNumber">The number of the backup to create</param>
        public async Task BackupAsync(int backupNumber)
        {
            using (var scope = lockProvider.BeginScope())
            {
                if (IsDatabaseOpen)
                    throw new NinjaDbProException(ExpiringCache.ReadInternedString(0, 5L, 1039201645, 'Ç'), new object[0]);

                await core.Storage.CopyDirectoryAsync(DatabaseDirectory,
                    FormatDatabaseMessage(backupNumber)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Copy a numbered backup back to the database directory
        /// The database must be closed before calling Restore
        /// </summary>
        /// <param name="backupNumber">The number of the backup to restore</param>
        public async Task RestoreAsync(int backupNumber)
        {
            using (var scope = lockProvider.BeginScope())
            {
                if (IsDatabaseOpen)
                    throw new NinjaDbProException(AsyncStreamReader.DecodeCachedString(10L, 0, 1730782583), new object[0]);

                await core.Storage.CopyDirectoryAsync(FormatDatabaseMessage(backupNumber),
                    DatabaseDirectory).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Delete the first backup directory
        /// </summary>
        public async Task DeleteBackupAsync()
        {
            using (var scope = lockProvider.BeginScope())
            {
                await core.Storage.DeleteDirectoryAsync(FormatDatabaseMessage(1)).ConfigureAwait(false);
            }
        }
        #endregion


        #region COUNT
        /// <summary>
        /// How many records are stored for a type
        /// The database must open before calling Count
        /// </summary>
        public async Task<int> CountAsync<T>() where T : class, new()
        {
            using (var scope = lockProvider.BeginScope())
            {
                EnsureDatabaseOpen();

                var type = typeof(T);

                if (core.TableIds.ContainsKey(type))
                {
                    var index = await InitializeAsync().ConfigureAwait(false);
                    return index.GetRecords(core.TableIds[type]).Count;
                }

                return 0;
            }
        }

        #endregion
    }
}
