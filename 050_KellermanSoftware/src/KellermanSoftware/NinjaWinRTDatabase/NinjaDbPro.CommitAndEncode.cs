/*
 * Loads matching rows from an index into the in-memory record list, decides how a disk-backed
 * commit proceeds, and encrypts then compresses a byte block for storage. SelectRecordsAsync pairs
 * a QueryContext, which picks index cells, with a KeyedRowFilter per cell, which checks whether
 * that record is already held in core.Records. CommitUsingDiskStorage chooses between a sync-mode
 * change and compaction from the bulk, pending-change and transaction state. ReadBlockAsync
 * applies the configured DataFormat.
 */
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
#pragma warning disable 4014 //Disable warning messages

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private sealed partial class KeyedRowFilter
        {
            /// <summary>
            /// A record matches only when all four of its values equal the filter's scope and
            /// RecordId.
            /// </summary>
            public bool Matches(DataRecord record)
            {
                return record.Version() == Scope.partition
                    && record.Count() == Scope.category
                    && record.Timestamp() == RecordId
                    && record.Delay() == Scope.version;
            }
        }

        #region Instance Functions
        private async Task SelectRecordsAsync(int partition, int category, long version)
        {
            QueryContext context = new QueryContext();
            context.partition = partition;
            context.category = category;
            context.version = version;

            RecordIndex2 rows = await InitializeAsync().ConfigureAwait(false);
            // The Where is lazy, so the index is filtered while the loop below runs.
            IEnumerable<NodeEntry> entries = rows.GetCells().Where(context.Matches);

            foreach (NodeEntry entry in entries)
            {
                KeyedRowFilter filter = new KeyedRowFilter();
                filter.Scope = context;
                // Each cell gets its own filter keyed by its target's Timestamp, combined with the
                // shared scope values.
                filter.RecordId = entry.GetTarget().Timestamp();

                IEnumerable<DataRecord> existing = core.Records.Where(filter.Matches);

                // Records added earlier in this loop are also checked, so a second cell with the
                // same key is skipped. Each check scans all of core.Records.
                if (!existing.Any())
                {
                    core.Records.Add(entry.GetTarget());
                }
            }
        }

        private async Task CommitUsingDiskStorage()
        {
            // Bulk mode with pending changes skips this branch and compacts when no transaction is
            // open.
            if (!core.BulkMode && core.PendingChanges.Count > 0)
            {
                await SetSyncModeAsync(false).ConfigureAwait(false);
            }
            else if (!IsTransactionOpen)
            {
                // Nothing runs when a transaction is open and this first branch did not apply.
                await CompactAsync2().ConfigureAwait(false);
            }
        }
        #endregion

        #region Compression
        /// <summary>
        /// Encrypt and compress to a data file
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="storageToken"></param>
        /// <returns></returns>
        private async Task<byte[]> ReadBlockAsync(byte[] bytes, CancellationToken storageToken)
        {
            if (DataFormat == EncodingFormat.Encrypted || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                if (!string.IsNullOrEmpty(EncryptionPassword))
                {
                    // Salt and key size are set on the shared handler before every call, so later
                    // changes to these properties are picked up.
                    encryptionHandler.Salt = EncryptionSalt;
                    encryptionHandler.KeySize = EncryptionKeySize;
                    bytes = encryptionHandler.EncryptBytes(bytes, EncryptionPassword);
                }
                else
                {
                    throw new NinjaDbProException("OpenForWriteAsync was called with a missing password");
                }
            }

            // Compression runs after encryption, so EncryptedAndCompressed data is encrypted first
            // and then compressed.
            if (DataFormat == EncodingFormat.Compressed)
            {
                bytes = await compressionHandler.CompressBytesAsync(bytes, storageToken).ConfigureAwait(false);
            }
            else if (DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                bytes = await compressionHandler.CompressBytesAsync(bytes, storageToken).ConfigureAwait(false);
            }

            // Any other format returns the input bytes unchanged.
            return bytes;
        }
        #endregion
    }
}
