/*
 * Rewrites an existing record over its stored copy and keeps the surrounding bookkeeping in step.
 * UpdateAsync resolves the record type's table id, refreshes index entries, finds the stored
 * position in the position cache, then serializes and writes the value there. If the write lands
 * at a different position, the new position goes to the in-memory index map, the stored record
 * entry and the cache. Finally the artifact gets its payload, position and key and is cached,
 * indexes are saved unless a transaction is open, and after-update triggers fire.
 */
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;


namespace KellermanSoftware.NinjaWinRTDatabase
{
    //Suppress these warnings here
    #pragma warning disable 0168
    #pragma warning disable 0169
    #pragma warning disable 0108
    #pragma warning disable 0414
    #pragma warning disable 0420
    #pragma warning disable 0162

    
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Serialize a database object and write it over its stored position. In addition, this method updates
        /// the index entries and the position cache.
        /// </summary>
        /// <param name="p_oArtifact">Any database object</param>
        /// <param name="p_oGuid">The value of the primary key</param>
        /// <param name="cancellationToken">Token to cancel the operation</param>
        private async Task UpdateAsync(ColumnInfo p_oArtifact, long p_oGuid, CancellationToken cancellationToken)
        {
            // Record types with no table id are rejected before any index or file work happens.
            if (!core.TableIds.ContainsKey(p_oArtifact.RecordType))
                throw new NinjaDbProException(StringDecoder.DecodeString(31, 5, 1794408352), p_oArtifact.RecordType.Name, p_oGuid);

            int l_iTableId = core.TableIds[p_oArtifact.RecordType];

            //Update the index entries
            await recordWriter.UpdateIndexEntriesAsync(l_iTableId, p_oArtifact.RecordType, p_oArtifact.GetValue(), p_oGuid).ConfigureAwait(false);

            //Get the position cache
            RecordIndex2 l_oCacheInfo;l_oCacheInfo = await InitializeAsync().ConfigureAwait(false);

            //Get the position
            long? l_oPosition;l_oPosition = l_oCacheInfo.GetSecondValue(l_iTableId, p_oGuid);
            // A key with no cached position cannot be updated, and the exception comes before
            // serialization, so no record bytes are written.
            if (l_oPosition == null) throw new NinjaDbProException(StringDecoder.DecodeString(7, 1, 1794408356), p_oArtifact.RecordType.Name, p_oGuid);

            byte[] l_bData;l_bData = await core.Serializer.SerializeAsync(p_oArtifact.GetValue(), p_oArtifact.RecordType, cancellationToken).ConfigureAwait(false);
            // Writing starts at the old position, but WriteBytesAsync returns where the bytes
            // actually ended up, which may differ from the seek target.
            fileStream.Seek(l_oPosition.Value);
            long l_lNewPosition;l_lNewPosition = await WriteBytesAsync(fileStream, l_bData, false, p_oArtifact.RecordType == typeof (TableIndex), cancellationToken).ConfigureAwait(false);

            // Example: a record at 4096 whose write returns 8192 has its index map entry, stored
            // record entry and cache second value all set to 8192. If 4096 comes back instead,
            // this whole block is skipped.
            if (l_lNewPosition != l_oPosition.Value)
            {
                //Update the index information
                if (!indexMaps.ContainsKey(l_iTableId))
                    indexMaps[l_iTableId] = new Dictionary<long, long>();

                if (!indexMaps[l_iTableId].ContainsKey(p_oGuid))
                    indexMaps[l_iTableId][p_oGuid] = l_lNewPosition;
                else
                    indexMaps[l_iTableId][p_oGuid] = l_lNewPosition;

                await WriteRecordAsync(l_iTableId, p_oGuid, l_lNewPosition).ConfigureAwait(false);

                // Blocks are rebalanced only inside an open transaction, and the block is found by
                // the old position, not the new one.
                if (IsTransactionOpen)
                {
                    TimeWindow l_oBlock = core.Blocks.Find(BlockKind.Record, l_oPosition.Value) as TimeWindow;
                    if (l_oBlock != null)
                        RebalanceNodes(l_oBlock);
                }

                // When the cache holds a first value for this key, it is passed with the new
                // position to ReadStreamAsync.
                long? l_oPrevious = l_oCacheInfo.GetFirstValue(l_iTableId, p_oGuid);
                if (l_oPrevious.HasValue)
                    await ReadStreamAsync(l_oPrevious.Value, l_lNewPosition).ConfigureAwait(false);

                l_oCacheInfo.SetSecondValue(l_iTableId, p_oGuid, l_lNewPosition);
            }

            // The artifact is stamped with exactly what was written, so the cached copy matches
            // the file.
            p_oArtifact.Payload = l_bData;
            p_oArtifact.SetPosition(l_lNewPosition);
            p_oArtifact.RecordId = p_oGuid;
            this.AddToCache(p_oArtifact);

            // Inside a transaction, index saving is deferred. Outside one, indexes are saved on
            // every update.
            if (!IsTransactionOpen)
                await recordWriter.SaveIndexesAsync(l_iTableId).ConfigureAwait(false);

            // Triggers run last, after the write and the cache update have completed.
            this.InvokeTriggers(p_oArtifact.RecordType, p_oArtifact.GetValue(), TriggerAction.AfterUpdate);
        }
        #endregion



    }

    //Set warnings back to the default
    #pragma warning restore 0105
    #pragma warning restore 0168
    #pragma warning restore 0169
    #pragma warning restore 0108
    #pragma warning restore 0414
    #pragma warning restore 0420
    #pragma warning restore 0162


}
