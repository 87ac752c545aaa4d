/*
 * Stores one column value as a new record by adding its index entries, serializing it, appending
 * the bytes to the data stream and writing a header that ties the type id, record id and position
 * together in the index stream.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Interfaces;
namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private async Task InsertRecordAsync(ColumnMapping item, long id, CancellationToken cancellationToken = default(CancellationToken))
        {
            await databaseContext.Mapper.InsertIndexRecords(item.DataType, item.Value, id).ConfigureAwait(false);
            byte[] bytes = await serializer.SerializeAsync(item.Value, item.DataType, cancellationToken).ConfigureAwait(false);
            long position = await AppendDataToDatabase(databaseContext.DataStream, bytes, true, (item.DataType == typeof(TableIndex)), cancellationToken).ConfigureAwait(false);
            int typeId = databaseContext.ColumnOffsets[item.DataType];
            CacheStore cache = await LoadDatabaseAsync().ConfigureAwait(false);
            await StreamWriter.WriteRecordHeaderAsync(databaseContext.IndexStream, typeId, id, position, cache).ConfigureAwait(false);
            // These fields are set before LogEntry so the item it receives already carries the
            // bytes and position.
            item.Data = bytes;
            item.Offset = position;
            item.Expiry = id;
            LogEntry(item);
            // Inside an open transaction the position goes to AddValue; otherwise the mapper saves
            // that type at once.
            if (IsTransactionOpen)
                AddValue(typeId, id, position);
            else
                await databaseContext.Mapper.SaveIfDirty(typeId).ConfigureAwait(false);
            // Triggers fire last, after the record is written.
            ExecuteTriggers(item.DataType, item.Value, TriggerAction.AfterInsert);
        }
    }
}
