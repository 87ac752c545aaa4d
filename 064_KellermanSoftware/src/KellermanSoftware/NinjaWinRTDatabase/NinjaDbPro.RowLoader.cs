/*
 * Handles one stored record header, deciding whether to skip it, defer it into ValueMap or copy it
 * to the output Stream. The type ordinal, id and size come from the owner's current header when
 * one is set, and are otherwise read one after another from the input stream. A record whose type
 * is pending, or whose id already appears in the owner's row offsets, is not written. Instead, it
 * may raise the pending-operation count and run AfterDelete triggers. The owner's pending pages,
 * index entries, row offsets and trigger state are shared through Owner, and ValueMap keeps
 * growing across calls.
 */
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Compression;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private sealed partial class RowLoader
        {
            /// <summary>
            /// Deferred records, grouped by type ordinal and then by record id, each mapped to its
            /// resolved size or index value; this method only adds to it.
            /// </summary>
            public Dictionary<int, Dictionary<long, long>> ValueMap;
            public List<RecordKey> Keys;
            public NinjaDbPro Owner;
            /// <summary>
            /// Destination for record headers; separate from the stream passed to SaveRecordsAsync,
            /// which is only read from.
            /// </summary>
            public IStorageStream Stream;

            public RowLoader()
            {
            }

            /// <summary>
            /// Always returns true, so the outcome shows only in side effects: the pending count,
            /// triggers, ValueMap, or a header written to Stream.
            /// </summary>
            public async Task<bool> SaveRecordsAsync(IStorageStream stream)
            {
                int ordinal;
                if (Owner.databaseContext.CurrentHeader != null)
                {
                    ordinal = Owner.databaseContext.CurrentHeader.Ordinal;
                }
                else
                {
                    // Without a current header the fields are read in order as Int32 ordinal,
                    // Int64 id, then Int64 size, so these reads must keep this sequence.
                    ordinal = await StreamHelpers.ReadInt32Async(stream).ConfigureAwait(false);
                }

                Type t = Owner.FindTypeById(ordinal);
                int position = Owner.pendingPages.IndexOf(ordinal);
                if (position >= 0)
                {
                    // Only the head of the pending list counts an operation and fires AfterDelete,
                    // using id 0; a type at any later position is skipped without side effects.
                    if (position == 0)
                    {
                        Owner.pendingOperations++;
                        Owner.ExecuteTriggers(t, 0, TriggerAction.AfterDelete);
                    }
                    return true;
                }

                long id;
                if (Owner.databaseContext.CurrentHeader != null)
                {
                    id = Owner.databaseContext.CurrentHeader.Offset;
                }
                else
                {
                    id = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
                }

                long? i = null;
                if (Owner.indexEntries.ContainsKey(ordinal))
                {
                    if (Owner.indexEntries[ordinal].ContainsKey(id))
                    {
                        i = Owner.indexEntries[ordinal][id];
                    }
                }

                // An index entry takes precedence over the stored size, and in that case no third
                // value is read from the stream.
                if (i == null)
                {
                    if (Owner.databaseContext.CurrentHeader != null)
                    {
                        i = Owner.databaseContext.CurrentHeader.Size;
                    }
                    else
                    {
                        i = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
                    }
                }

                if (Owner.databaseContext.RowOffsets.Count > 0)
                {
                    if (Owner.databaseContext.RowOffsets.ContainsKey(ordinal))
                    {
                        if (Owner.databaseContext.RowOffsets[ordinal].Contains(id))
                        {
                            Owner.pendingOperations++;
                            Owner.ExecuteTriggers(t, id, TriggerAction.AfterDelete);
                            return true;
                        }
                    }

                    // The first reachable ordinal that has row offsets defers the record. For
                    // example, ordinal 3, id 10 and value 200 give ValueMap[3][10] = 200.
                    // Dictionary.Add throws if id 10 is already deferred for ordinal 3.
                    foreach (int current in Owner.CollectReachableKeys(ordinal))
                    {
                        if (!Owner.databaseContext.RowOffsets.ContainsKey(current))
                        {
                            continue;
                        }
                        if (ValueMap.ContainsKey(ordinal))
                        {
                            ValueMap[ordinal].Add(id, i.Value);
                        }
                        else
                        {
                            Dictionary<long, long> dictionary = new Dictionary<long, long>();
                            dictionary.Add(id, i.Value);
                            ValueMap.Add(ordinal, dictionary);
                        }
                        return true;
                    }
                }

                // Reached only when no earlier branch returned; writes the header with the
                // resolved size or index value.
                Task task = StreamWriter.WriteRecordHeaderAsync(Stream, ordinal, id, i.Value, Owner.databaseHeader);
                await task.ConfigureAwait(false);
                return true;
            }
        }
    }
}
