/*
 * Rolls back an open transaction by rebuilding the index file from the journal, then reopens
 * storage and returns the spans written during the transaction to free space. It also loads a
 * single record by key: the type is mapped to a table id, the loaded cache store gives the
 * record's offset for that key, and the object read there is handed to WriteRecordAsync before it
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using Windows.Storage;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Rolls back the open transaction: the journal (the index file as StartTransaction saved it)
        /// is copied into a freshly created index file, then the store is reopened and the spans
        /// written in the transaction are merged back into free space.
        /// </summary>
        public async Task InsertRemainingRecordsAsync()
        {
            // Caches are cleared before the open and transaction checks, so they are emptied even
            // when the call then throws.
            databaseContext.Mapper.ClearTableCache();
            databaseContext.Writer.Clear();
            EnsureDatabaseOpen();
            if (!IsTransactionOpen)
            {
                throw new NinjaDbProException(DefaultValueAttribute.DecodeString(0, 'A', 2103422652, null), new object[0]);
            }

            databaseContext.IndexStream.Seek(0L);
            // The flag is cleared before the index is rebuilt, so if a later step fails the
            // transaction is already marked closed.
            IsTransactionOpen = false;

            databaseContext.IndexStream.Dispose();
            // FileMode.Create truncates any existing file, so the index stream starts empty before
            // the journal is copied in.
            var storageStream =
                await
                databaseContext.Storage.StreamFactoryAsync(GetIndexFilePath(),
                        FileMode.Create,
                        FileAccessMode.ReadWrite)
                    .ConfigureAwait(false);

            databaseContext.IndexStream = storageStream;
            storageStream =
                await
                databaseContext.Storage.StreamFactoryAsync(GetLogFilePath(),
                        FileMode.Open,
                        FileAccessMode.Read)
                    .ConfigureAwait(false);

            using (var logStream = storageStream)
            {
                await databaseContext.Storage.CopyStreamAsync(logStream, databaseContext.IndexStream).ConfigureAwait(false);
            }

            // The journal is deleted only after its contents have been handed to the index stream.
            await databaseContext.Storage.DeleteFileAsync(GetLogFilePath()).ConfigureAwait(false);
            // The restored index gets the Open state written into it, not whatever state the
            // journal held.
            databaseContext.State = DatabaseState.Open;

            await WriteStateAsync(databaseContext.IndexStream).ConfigureAwait(false);

            // The spans are collected while the current header and streams are still live; the
            // lines after this discard that state before reopening.
            List<FileSpan> intervals = GetAllIntervals();
            databaseHeader = null;
            nestedOffsets.Clear();
            databaseContext.DataStream.Dispose();
            databaseContext.IndexStream.Dispose();
            IsDatabaseOpen = false;

            // The flag is true only while OpenStorageAsync runs.
            isEncrypted = true;
            await OpenStorageAsync().ConfigureAwait(false);
            isEncrypted = false;

            // With no spans, nothing is merged and no save is done.
            if (intervals.Count > 0)
            {
                foreach (var interval in intervals)
                {
                    MergeInterval(interval);
                }

                await SaveAsync(false).ConfigureAwait(false);
            }
        }

        private async Task<TLoadObject> LoadRecordAsync<TLoadObject>(long location, CancellationToken token)
            where TLoadObject : class, new()
        {
            var obj =
                await
                ReadValueAsync(
                        typeof(TLoadObject), location,
                        token)
                    .ConfigureAwait(false);

            // A null from ReadValueAsync casts to null, so callers get null for unknown types or
            // keys.
            return (TLoadObject) obj;
        }

        private async Task<object> ReadValueAsync(Type type, long keyValue, CancellationToken token)
        {
            EnsureDatabaseOpen();
            int tableId;
            // A type with no table mapping yields null rather than an exception.
            if (!databaseContext.ColumnOffsets.TryGetValue(type, out tableId))
            {
                return null;
            }

            CacheStore cacheStore = await LoadDatabaseAsync().ConfigureAwait(false);

            // A key with no stored offset also yields null.
            long? offset = cacheStore.FindValue(tableId, keyValue);

            if (!offset.HasValue)
            {
                return null;
            }

            var result = await ReadObjectAsync(offset.Value, type, keyValue, token).ConfigureAwait(false);

            // The result goes to WriteRecordAsync with the same type and key before it is
            // returned.
            await WriteRecordAsync(result, type, keyValue, token).ConfigureAwait(false);

            return result;
        }
    }
}
