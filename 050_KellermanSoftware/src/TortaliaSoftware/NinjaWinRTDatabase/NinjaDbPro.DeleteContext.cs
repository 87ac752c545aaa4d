/*
 * Processes one delete entry and decides whether to skip it, count it, defer it, or write it out.
 * The record id, key and position come from the input stream when no table is current, and from
 * the current table otherwise. Ids found in the database's free slots are skipped, and keys
 * already pending deletion are counted and fire AfterDelete triggers. Records with a child type
 * that has pending deletes are parked in IndexEntries. Everything else becomes a header written to
 * Stream, and every path returns true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private sealed partial class DeleteContext
        {
            /// <summary>
            /// Deferred deletes keyed by record id, each mapping key to position; the entries are
            /// filled in the child-pending branch below.
            /// </summary>
            public Dictionary<int, Dictionary<long, long>> IndexEntries;
            public List<DataRecord> PendingRows;
            public NinjaDbPro Database;
            /// <summary>
            /// Output stream for headers, which is separate from the stream parameter that the
            /// entry fields are read from.
            /// </summary>
            public IStorageStream Stream;

            /// <summary>
            /// Replays a single delete entry, returns True when it has been handled
            /// </summary>
            /// <param name="stream"></param>
            /// <returns></returns>
            public async Task<bool> DeleteAsync4(IStorageStream stream)
            {
                int recordId;
                if (Database.currentTable == null)
                {
                    recordId = await AsyncStreamReader.ReadInt32Async(stream).ConfigureAwait(false);
                }
                else
                {
                    recordId = Database.currentTable.GetTableId();
                }

                Type recordType = Database.GetTypeById(recordId);
                // A record id that appears in freeSlots ends handling early; only a match at index
                // 0 counts toward cacheSize and fires triggers, and it uses key 0.
                int recordIndex = Database.freeSlots.IndexOf(recordId);
                if (recordIndex >= 0)
                {
                    if (recordIndex == 0)
                    {
                        Database.cacheSize++;
                        Database.InvokeTriggers(recordType, 0, TriggerAction.AfterDelete);
                    }
                    // The key and position fields are still read and discarded so the input stream
                    // stays aligned on the next entry.
                    if (Database.currentTable == null)
                    {
                        await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                        await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                    }
                    return true;
                }

                long key;
                if (Database.currentTable == null)
                {
                    key = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                }
                else
                {
                    key = Database.currentTable.GetKey();
                }

                long? position = null;
                long? streamPosition = Database.currentTable == null
                    ? await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false)
                    : (long?)null;
                // A position already held in the index map for this id and key takes precedence
                // over the one carried by the entry.
                if (Database.indexMaps.ContainsKey(recordId) && Database.indexMaps[recordId].ContainsKey(key))
                {
                    position = Database.indexMaps[recordId][key];
                }

                // The stream position is always consumed; it is used only when the index map has no
                // entry for the key.
                if (!position.HasValue)
                {
                    if (Database.currentTable == null)
                    {
                        position = streamPosition;
                    }
                    else
                    {
                        position = Database.currentTable.GetPosition();
                    }
                }

                // The Count check skips both pending-delete lookups when nothing is pending.
                if (Database.core.PendingDeletes.Count > 0)
                {
                    if (Database.core.PendingDeletes.ContainsKey(recordId)
                        && Database.core.PendingDeletes[recordId].Contains(key))
                    {
                        Database.cacheSize++;
                        // The key was already pending deletion, so only the counter and triggers
                        // run, and no header is written.
                        Database.InvokeTriggers(recordType, key, TriggerAction.AfterDelete);
                        return true;
                    }

                    //Deletes of records with pending children are deferred
                    foreach (int childId in Database.CollectChildIds(recordId))
                    {
                        if (Database.core.PendingDeletes.ContainsKey(childId))
                        {
                            if (IndexEntries.ContainsKey(recordId))
                            {
                                // Dictionary.Add throws if the same key is deferred twice for one
                                // record id.
                                IndexEntries[recordId].Add(key, position.Value);
                            }
                            else
                            {
                                var entries = new Dictionary<long, long>();
                                entries.Add(key, position.Value);
                                IndexEntries.Add(recordId, entries);
                            }
                            return true;
                        }
                    }
                }

                await StorageWriter.WriteHeaderAsync(Stream, recordId, key, position.Value, Database.core.HeaderOptions).ConfigureAwait(false);
                return true;
            }
        }
    }
}
