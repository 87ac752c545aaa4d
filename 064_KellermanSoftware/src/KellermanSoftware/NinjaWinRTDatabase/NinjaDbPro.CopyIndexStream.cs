/*
 * Copies records from a source storage stream into a target one through a RowLoader whose save and
 * delete callbacks collect a page map and a key list. With no cached header it reads the source
 * afresh; otherwise it replays cached header entries as saves and pending items as deletes. It
 * then writes record headers for mapped entries without a covering path, runs after-delete
 * triggers for the others, and writes each collected key that was neither removed nor matched in
 * messageCatalogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    #pragma warning disable 1591
    public sealed partial class NinjaDbPro : IDisposable
    #pragma warning restore 1591
    {
        private async Task CopyStreamAsync(IStorageStream source, IStorageStream target)
        {
            // The map and key list start empty, so the later write passes see only what is added
            // during the read or replay below.
            RowLoader loader = new RowLoader();
            loader.Stream = target;
            loader.Owner = this;
            loader.ValueMap = new Dictionary<int, Dictionary<long, long>>();
            loader.Keys = new List<RecordKey>();

            Func<IStorageStream, Task<bool>> saveRecords = loader.SaveRecordsAsync;
            Func<IStorageStream, Task<bool>> deleteRecords = loader.DeleteRecordsAsync;

            if (databaseHeader == null)
            {
                // A fresh store is created and the current header and key are reset, so reading
                // the source starts with no leftover context.
                databaseHeader = new CacheStore();
                databaseContext.CurrentHeader = null;
                databaseContext.CurrentKey = null;

                await StreamHelpers.ReadConditionalAsync(source, saveRecords, deleteRecords).ConfigureAwait(false);
            }
            else
            {
                foreach (RecordHeader header in databaseHeader.GetAllEntries(null))
                {
                    // The callbacks are invoked with a null stream here, so the current header is
                    // set on the shared context just before each call.
                    databaseContext.CurrentHeader = header;
                    databaseHeader.Remove2(header.Ordinal, header.Offset);

                    await saveRecords(null).ConfigureAwait(false);
                }

                foreach (AwaitToken token in databaseHeader.GetItems())
                {
                    databaseContext.CurrentKey = token.GetOwner() as RecordKey;

                    await deleteRecords(null).ConfigureAwait(false);
                }

                // Pending items are cleared only after every one has been replayed as a delete.
                databaseHeader.ClearItems();
            }

            List<RecordKey> removedKeys = new List<RecordKey>();

            foreach (KeyValuePair<int, Dictionary<long, long>> page in loader.ValueMap)
            {

                foreach (long key in page.Value.Keys)
                {

                    // A covered entry removes every key matching it by id and value or by rank and
                    // offset, counts as a pending operation and fires AfterDelete triggers.
                    if (HasCoveringPath(page.Key, key, loader.Keys))
                    {
                        removedKeys.AddRange(loader.Keys.Where(k => (k.GetKeyId() == page.Key && k.GetKeyValue() == key) || (k.GetRank() == page.Key && k.GetOffset() == key)));
                        pendingOperations++;

                        Type recordType = FindTypeById(page.Key);

                        ExecuteTriggers(recordType, key, TriggerAction.AfterDelete);
                        AddOffset(page.Key, key);
                    }
                    else
                    {
                        // Same value as page.Value[key].
                        long offset = loader.ValueMap[page.Key][key];

                        await StreamWriter.WriteRecordHeaderAsync(loader.Stream, page.Key, key, offset, databaseHeader).ConfigureAwait(false);
                    }
                }
            }

            foreach (RecordKey key in loader.Keys)
            {

                if (removedKeys.Contains(key))
                    continue;

                // A key equal on id, rank, value and offset to any messageCatalogs entry is not
                // written either.
                if (messageCatalogs.Any(m => m.GetKeyId() == key.GetKeyId() && m.GetRank() == key.GetRank() && m.GetKeyValue() == key.GetKeyValue() && m.GetOffset() == key.GetOffset()))
                    continue;

                long keyValue = key.GetKeyValue();
                long offset = key.GetOffset();

                await StreamWriter.WriteRecordAsync(loader.Stream, key.GetKeyId(), key.GetRank(), keyValue, offset, key.GetKeyLimit(), key.GetRevision(), databaseHeader).ConfigureAwait(false);
            }

            messageCatalogs.Clear();
        }

        /// <summary>
        /// Groups a stream, its owning database and a cancellation token.
        /// </summary>
        private sealed class FileEntry
        {
            public IStorageStream Stream;
            public NinjaDbPro Owner;
            public CancellationToken CancelToken;
        }

        private sealed partial class ChunkProcessor
        {
            public FileEntry Context;
            public CacheStore Store;
            public Dictionary<int, Dictionary<long, long>> OffsetMap;
        }
    }
}
