/*
 * Rewrites the two keys of one entry that holds two table ids and two keys, translating each key
 * through KeyMap's per-table map from old key to new key. The entry comes from the database core's
 * Buffer when one is set, or else from the stream as two Int32 values and then two Int64 values,
 * 24 bytes in all. A remapped key is written back in place, either into the Buffer or over its
 * bytes in the stream. Keys whose table id or value is missing from KeyMap stay as they are.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private sealed partial class AsyncWorker
        {
            /// <summary>
            /// Always returns true, so the result carries no failure signal. Buffer is checked
            /// again for each field, so all four values come from one source only while Buffer
            /// stays set or unset throughout the call.
            /// </summary>
            public async Task<bool> BeginLoadAsync(IStorageStream stream)
            {
                int firstTableId;
                if (Context.Database.core.Buffer != null)
                {
                    firstTableId = Context.Database.core.Buffer.ReadFirstTableId();
                }
                else
                {
                    // In stream mode the four reads must keep this order, because each read
                    // advances the stream and the later seeks assume the stream stands at the
                    // entry's end.
                    firstTableId = await AsyncStreamReader.ReadInt32Async(stream).ConfigureAwait(false);
                }

                int secondTableId;
                if (Context.Database.core.Buffer != null)
                {
                    secondTableId = Context.Database.core.Buffer.ReadSecondTableId();
                }
                else
                {
                    secondTableId = await AsyncStreamReader.ReadInt32Async(stream).ConfigureAwait(false);
                }

                long firstKey;
                if (Context.Database.core.Buffer != null)
                {
                    firstKey = Context.Database.core.Buffer.ReadFirstKey();
                }
                else
                {
                    firstKey = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                }

                long secondKey;
                if (Context.Database.core.Buffer != null)
                {
                    secondKey = Context.Database.core.Buffer.ReadSecondKey();
                }
                else
                {
                    secondKey = await AsyncStreamReader.ReadInt64Async(stream).ConfigureAwait(false);
                }

                // Example: if KeyMap[3] maps 10 to 42, an entry with firstTableId 3 and firstKey
                // 10 gets firstKey 42.
                if (KeyMap.ContainsKey(firstTableId))
                {
                    Dictionary<long, long> firstMap = KeyMap[firstTableId];
                    if (firstMap.ContainsKey(firstKey))
                    {
                        long newFirstKey = firstMap[firstKey];
                        if (Context.Database.core.Buffer != null)
                        {
                            // The position is looked up before the Buffer's first key is replaced.
                            // With no position, the read is skipped but the new key is still
                            // written. True is passed here and false for the second key.
                            long? position = Index.GetPosition(Context.Database.core.Buffer);
                            if (position.HasValue)
                            {
                                await Context.Database.ReadAtOffsetAsync(position.Value, newFirstKey, true).ConfigureAwait(false);
                            }
                            Context.Database.core.Buffer.WriteFirstKey(newFirstKey);
                        }
                        else
                        {
                            // The whole entry has been read, so the first key lies 16 bytes back;
                            // the stream is left at the entry's end again for the next read.
                            stream.Seek(stream.Position - 16L);
                            await StorageWriter.WriteInt64Async(stream, newFirstKey).ConfigureAwait(false);
                            stream.Seek(stream.Position + 8L);
                        }
                    }
                }

                if (KeyMap.ContainsKey(secondTableId))
                {
                    Dictionary<long, long> secondMap = KeyMap[secondTableId];
                    if (secondMap.ContainsKey(secondKey))
                    {
                        long newSecondKey = secondMap[secondKey];
                        if (Context.Database.core.Buffer != null)
                        {
                            // These are the same steps as for the first key, but the position is
                            // found after the first key may already have been rewritten in the
                            // Buffer.
                            long? position = Index.GetPosition(Context.Database.core.Buffer);
                            if (position.HasValue)
                            {
                                await Context.Database.ReadAtOffsetAsync(position.Value, newSecondKey, false).ConfigureAwait(false);
                            }
                            Context.Database.core.Buffer.WriteSecondKey(newSecondKey);
                        }
                        else
                        {
                            // Only the stream path writes here, and only when this key was
                            // remapped; it is the entry's last 8 bytes.
                            stream.Seek(stream.Position - 8L);
                            await StorageWriter.WriteInt64Async(stream, newSecondKey).ConfigureAwait(false);
                        }
                    }
                }

                return true;
            }
        }
    }
}
