using System;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Properties;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using Windows.Storage;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Backup and Restore
        public async Task BackupDatabaseAsync(int backupNumber)
        {
            using (accessLock.CreateScope())
            {
                if (!IsDatabaseOpen)
                {
                    throw new NinjaDbProException(ExceptionLibrary.DatabaseMustBeOpenFirst);
                }

                // The open check and the copy run under the same lock, so the database cannot be
                // closed between them. The streams are flushed first, so the files copied hold
                // every change.
                await SaveChanges().ConfigureAwait(false);
                await databaseContext.Storage.CopyDirectoryAsync(DatabaseDirectory, FormatName(backupNumber)).ConfigureAwait(false);
            }
        }

        public async Task DeleteBackupDatabaseAsync(int backupNumber)
        {
            using (accessLock.CreateScope())
            {
                // Only the backup formatted from this number is removed; backups made with any other
                // number are left in place.
                await databaseContext.Storage.DeleteDirectoryAsync(FormatName(backupNumber)).ConfigureAwait(false);
            }
        }

        public async Task RestoreDatabaseAsync(int backupNumber)
        {
            using (accessLock.CreateScope())
            {
                if (!IsDatabaseOpen)
                {
                    throw new NinjaDbProException(ExceptionLibrary.DatabaseMustBeOpenFirst);
                }

                // Copying in the reverse direction of the backup writes the numbered backup folder
                // over the database directory; the database is closed for the copy and opened again
                // on the restored files.
                await CloseAsync().ConfigureAwait(false);
                try
                {
                    await databaseContext.Storage.CopyDirectoryAsync(FormatName(backupNumber), DatabaseDirectory).ConfigureAwait(false);
                }
                finally
                {
                    await OpenStorageAsync().ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region ExistsColumn

        /// <summary>
        /// Check to see if the column exists for the class in the database
        /// </summary>
        /// <returns>If the column exists</returns>
        public async Task<bool> ExistsColumnAsync(Type type, string columnName)
        {
            // A null type or a null or empty column name fails before any lookup.
            if (type == null)
            {
                throw new ArgumentNullException(ExceptionLibrary.ArgumentCanNotBeNull);
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException(ExceptionLibrary.ArgumentCanNotBeNull);
            }

            // A class that has never been stored has no entry here and reports false without
            // reading the column names.
            if (!databaseContext.ColumnOffsets.ContainsKey(type))
            {
                return false;
            }

            var columnNames = await GetColumnsAsync(type).ConfigureAwait(false);

            return columnNames.Contains(columnName);
        }
        #endregion

        /// <summary>
        /// Return the number of objects in the specified table (Generic)
        /// </summary>
        public async Task<int> CountAsync<ClassToCount>() where ClassToCount : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                Type type = typeof(ClassToCount);

                // An unknown class counts as zero instead of throwing, and the database is not
                // loaded for it.
                if (!databaseContext.ColumnOffsets.ContainsKey(type))
                {
                    return 0;
                }

                var cache = await LoadDatabaseAsync().ConfigureAwait(false);
                return cache.GetAllEntries(databaseContext.ColumnOffsets[type]).Count;
            }
        }
    }
}
