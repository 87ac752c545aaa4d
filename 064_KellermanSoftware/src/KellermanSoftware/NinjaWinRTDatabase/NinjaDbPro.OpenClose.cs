using KellermanSoftware.Caching;
using System;
using System.Threading.Tasks;
#pragma warning disable 4014

namespace KellermanSoftware.NinjaWinRTDatabase
{		
	#region NinjaDbPro Database
	public sealed partial class NinjaDbPro : IDisposable
	{   						
		#region Size
		/// <summary>
		/// Gets the total size of the database in bytes
		/// </summary>
		/// <returns>The size in bytes</returns>
		public async Task<long> GetDatabaseSizeAsync()
		{
			// The lock is held across the await, so other locked operations cannot run while the
			// size is read.
			using (accessLock.CreateScope())
			{
				EnsureDatabaseOpen();

				long schemaSize = await schemaManager.GetSchemaFileSizeAsync().ConfigureAwait(false);

				// The total adds the data size, the in-memory context buffer length and the schema
				// size.
				return GetSizeBytes() + databaseContext.IndexStream.Length + schemaSize;
			}
		}
		#endregion

		#region Open/Close		
		/// <summary>
		/// Compacts the database
		/// </summary>
		/// <returns>Asynchronous task</returns>
		public async Task CompactDatabaseAsync()
		{
			using (accessLock.CreateScope())
			{
				await CompactDataFileAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Opens the database
		/// </summary>
		/// <returns>Asynchronous task</returns>
		public async Task OpenDatabaseAsync()
		{
			using (accessLock.CreateScope())
			{
				await CheckLicenseAsync().ConfigureAwait(false);
				await OpenStorageAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Closes the database
		/// </summary>
		/// <returns>Asynchronous task</returns>
		public async Task CloseDatabaseAsync()
		{
            using (accessLock.CreateScope())
            {
                await CloseAsync().ConfigureAwait(false);
            }
		}

		/// <summary>
		/// Closes the database; the caller holds the access lock
		/// </summary>
		private async Task CloseAsync()
		{
                // Closing an already closed database throws, so a second close call fails instead
                // of doing nothing.
                if (!IsDatabaseOpen) throw new NinjaDbProException(CacheStore.DecodeString(1, 593056167, null, null), new object[0]);

                // The open transaction is committed while the streams still exist, so its changes
                // are written before they are released.
                if (IsTransactionOpen) await ClearAsync().ConfigureAwait(false);

                databaseContext.State = DatabaseState.Closed;
                dataWriter = ColumnCache.Disabled;

                // The index file is rewritten before DisposeStreams, while the streams it uses are
                // still open.
                await SaveAsync(false).ConfigureAwait(false);

                DisposeStreams();
                databaseHeader = null;

                // Caches and indexes are cleared so a later open starts fresh instead of reusing
                // entries from this session.
                databaseContext.Writer.Clear();
                databaseContext.Mapper.ClearTableCache();

                IsDatabaseOpen = false;
		}

		/// <summary>
		/// Closes the database while holding the access lock
		/// </summary>
		/// <returns>Asynchronous task</returns>
		public async Task ReleaseDatabaseAsync()
		{
			using (accessLock.CreateScope())
			{
				await CloseAsync().ConfigureAwait(false);
			}
		}
		#endregion
	}
	#endregion	
}
