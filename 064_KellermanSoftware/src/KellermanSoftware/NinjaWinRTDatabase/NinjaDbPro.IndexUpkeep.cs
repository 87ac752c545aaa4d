/*
 * Maintains the database's indexes: it looks up a named index for an entity type, scans stored
 * record headers, and clears index records tied to row offsets. An index lookup first makes sure
 * the database is open and the type's table exists, then resolves the type's number for the
 * mapper. The header scan passes suspect headers to AddOffset. The flush consumes
 * databaseContext.RowOffsets, deletes index records for each listed offset, and saves each type
 * only when no transaction is open.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{
    using global::KellermanSoftware.Caching;
    using global::KellermanSoftware.NinjaWinRTDatabase;
    using global::KellermanSoftware.NinjaWinRTDatabase.Attributes;
    using global::KellermanSoftware.NinjaWinRTDatabase.Indices;
    using global::KellermanSoftware.NinjaWinRTDatabase.Queries;
    using global::KellermanSoftware.NinjaWinRTDatabase.Storages;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Linq;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Runtime.InteropServices;
    using global::System.Threading;
    using global::System.Threading.Tasks;

    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// A null or empty name is rejected before any database work. Creating the table first
        /// ensures GetTypeIndex has a registered type to resolve.
        /// </summary>
        async Task<IIndex> GetIndexAsync<T>(string indexName) where T : class, new()
        {
            if (string.IsNullOrEmpty(indexName))
            {
                throw new ArgumentNullException(BaseStorage.ResolveCachedLabel(7, 396249355, 8));
            }
            this.EnsureDatabaseOpen();
            Type entityType = typeof(T);
            await this.CreateTableAsync(entityType).ConfigureAwait(false);
            int typeIndex = this.GetTypeIndex(entityType);
            return await this.databaseContext.Mapper.FindIndex(typeIndex, indexName).ConfigureAwait(false);
        }

        async Task RemoveInvalidOffsetsAsync()
        {
            IOrderedEnumerable<RecordHeader> orderedHeaders;

            CacheStore store = await this.LoadDatabaseAsync().ConfigureAwait(false);
            // Headers are visited in descending order of the GetSize key, and the loop stops at
            // the first header that passes every check.
            orderedHeaders = store.GetAllEntries(null).OrderByDescending<RecordHeader, long>(GetSize);
            Type recordType;
            RecordHeader header;
            foreach (RecordHeader current in orderedHeaders)
            {
                header = current;
                recordType = this.FindTypeById(header.Ordinal);
                // A header whose ordinal matches no known type is handed to AddOffset without
                // touching the data stream.
                if (recordType == null)
                {
                    this.AddOffset(header.Ordinal, header.Offset);
                    continue;
                }
                // The header's Size plus five bytes must fit in the data stream. For example, Size
                // 100 on a 103-byte stream gives 105, so the header is handed to AddOffset.
                long requiredLength = header.Size + 1L + 4L;

                if (requiredLength > this.databaseContext.DataStream.Length)
                {
                    this.AddOffset(header.Ordinal, header.Offset);
                    continue;
                }
                this.databaseContext.DataStream.Seek(header.Size);
                int recordLength = await CountRecordsAsync(this.databaseContext.DataStream).ConfigureAwait(false);
                // For example, with Size 100, a count of 50 and a 200-byte stream, 150 fits and
                // the scan ends here.
                if (header.Size + recordLength <= this.databaseContext.DataStream.Length)
                {
                    break;
                }
                this.AddOffset(header.Ordinal, header.Offset);
            }
        }

        async Task FlushPendingDeletesAsync()
        {
            // The dictionary is copied and then cleared, so nothing the awaited calls below add to
            // RowOffsets touches the collection being enumerated. Offsets of types with no indexes
            // are discarded by the clear.
            Dictionary<int, List<long>> pending = new Dictionary<int, List<long>>(this.databaseContext.RowOffsets);
            this.databaseContext.RowOffsets.Clear();
            foreach (KeyValuePair<int, List<long>> entry in pending)
            {
                KeyValuePair<int, List<long>> current;
                current = entry;
                if (!(await this.databaseContext.Mapper.GetIndexNames(current.Key).ConfigureAwait(false)).Any())
                {
                    continue;
                }
                foreach (long value in entry.Value)
                {
                    await this.databaseContext.Mapper.DeleteIndexRecords(current.Key, value).ConfigureAwait(false);
                }
                // Inside an open transaction, changed index data is not saved here.
                if (this.IsTransactionOpen)
                {
                    continue;
                }
                await this.databaseContext.Mapper.SaveIfDirty(current.Key).ConfigureAwait(false);
            }
        }
    }
}
