/*
 * Rewrites one stored record of a mapped type. Its index records are refreshed first. The value is
 * then serialized and written starting at the record's current position. If the bytes end up at a
 * different position, every place that tracks that position is updated: the in-memory index map,
 * the record keys, and either the open transaction's span or the stored counter slot. The item is
 * then logged, pending index data is saved when no transaction is open, and after-update triggers
 * run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Update and Indices


        /// <summary>
        /// Update and index the object
        /// </summary>
        /// <param name="item">The cached item holding the type and the value to save</param>
        /// <param name="id">The id of the object</param>
        /// <param name="cancellationToken">A cancellation token to cancel the update</param>
        /// <returns>A task to wait on</returns>
        private async Task UpdateAndIndex(ColumnMapping item, long id, CancellationToken cancellationToken)
        {
            // The type must have a registered pack id before anything is touched.
            if (!databaseContext.ColumnOffsets.ContainsKey(item.DataType))
            {
                throw new NinjaDbProException("Cannot insert value, pack {0} not found", new object[] { item.DataType.Name, id });
            }

            int packId = databaseContext.ColumnOffsets[item.DataType];

            // Index records for the new value are updated before the stored data is located or
            // rewritten.
            await databaseContext.Mapper.UpdateIndexRecords(packId, item.DataType, item.Value, id).ConfigureAwait(false);

            CacheStore store = await LoadDatabaseAsync().ConfigureAwait(false);
            long? position = store.FindValue(packId, id);

            // A missing position means the id has no stored record in this pack, so the update
            // throws instead of inserting.
            if (!position.HasValue)
            {
                throw new NinjaDbProException("Cannot update value, pack {0} {1} not found", new object[] { item.DataType.Name, id });
            }


            // Serialize the bytes and write them
            byte[] newBytes = await serializer.SerializeAsync(item.Value, item.DataType, cancellationToken).ConfigureAwait(false);

            // The write begins at the old record's position; the returned position is where the
            // bytes were actually placed.
            databaseContext.DataStream.Seek(position.Value);
            long newPosition = await AppendDataToDatabase(databaseContext.DataStream, newBytes, false, item.DataType == typeof(TableIndex), cancellationToken).ConfigureAwait(false);

            if (newPosition != position.Value)
            {
                // The per-pack map is created on first use, then the id is inserted or overwritten
                // with the new position.
                if (!indexEntries.ContainsKey(packId))
                {
                    indexEntries.Add(packId, new Dictionary<long, long>());
                }

                if (indexEntries[packId].ContainsKey(id))
                {
                    indexEntries[packId][id] = newPosition;
                }
                else
                {
                    indexEntries[packId].Add(id, newPosition);
                }

                await UpdateRecordKeysAsync(packId, id, newPosition).ConfigureAwait(false);

                if (IsTransactionOpen)
                {
                    // Inside a transaction, the writer's span at the old position is merged rather
                    // than writing a counter.
                    FileSpan entry = databaseContext.Writer.Find(FieldType.Value, position.Value);
                    if (entry != null)
                    {
                        MergeInterval(entry);
                    }
                }
                else
                {
                    // Outside a transaction, the new position is written at the counter location
                    // the store holds for this record, if one exists.
                    long? counter = store.FindCounter(packId, id);
                    if (counter.HasValue)
                    {
                        await WriteLongAtAsync(counter.Value, newPosition).ConfigureAwait(false);
                    }
                }

                // The store entry changes only after keys and counter or span have been handled.
                store.SetEntryValue(packId, id, newPosition);
            }

            // The logged item carries the written bytes, the final position and the id.
            item.Data = newBytes;
            item.Offset = newPosition;
            item.Expiry = id;
            LogEntry(item);

            if (!IsTransactionOpen)
            {
                // Saving is deferred while a transaction is open.
                await databaseContext.Mapper.SaveIfDirty(packId).ConfigureAwait(false);
            }

            // Now check for triggers
            ExecuteTriggers(item.DataType, item.Value, TriggerAction.AfterUpdate);
        }

        #endregion private update and indices
    }
}
