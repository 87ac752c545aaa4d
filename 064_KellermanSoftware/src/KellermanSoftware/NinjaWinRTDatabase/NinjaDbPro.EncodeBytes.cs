/*
 * Part of NinjaDbPro that gathers the owners of matching store items into messageCatalogs without
 * duplicates, and turns a byte array into its stored form by optional encryption and then optional
 * compression, chosen by DataFormat. It also saves pending changes or opens the database before
 * use.
 */
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Adds an item's owner only when no entry in messageCatalogs already matches its key value
        /// under the child filter, so repeated calls don't add duplicates.
        /// </summary>
        private async Task CollectRecordKeysAsync(int kind, int status, long id)
        {
            QueryContext context = new QueryContext();
            context.expectedKind = kind;
            context.expectedStatus = status;
            context.expectedId = id;

            CacheStore store = await LoadDatabaseAsync().ConfigureAwait(false);
            IEnumerable<AwaitToken> tokens = store.GetItems().Where(context.Matches);

            foreach (AwaitToken token in tokens)
            {
                ChildRecordFilter filter = new ChildRecordFilter();
                filter.filter = context;
                filter.expectedValue = token.GetOwner().GetKeyValue();

                // The query runs lazily when Any is called, so owners added earlier in this loop
                // count as existing.
                IEnumerable<RecordKey> existing = messageCatalogs.Where(filter.Matches);

                if (!existing.Any())
                    messageCatalogs.Add(token.GetOwner());
            }
        }

        /// <summary>
        /// Encryption runs before compression, so reading the result back means decompressing first
        /// and then decrypting.
        /// </summary>
        internal async Task<byte[]> EncodeBytesAsync(byte[] data, CancellationToken cancellationToken)
        {
            byte[] result = null;

            if (DataFormat == EncodingFormat.Encrypted || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                // An encrypting format with no password fails before the provider is touched.
                if (string.IsNullOrEmpty(EncryptionPassword))
                    throw new NinjaDbProException("Password is NullOrEmpty");

                // Salt and key size are set on the shared provider on every call, before
                // EncryptWithKey uses it.
                DefaultValueAttribute.SetSalt(databaseContext.EncryptionProvider, EncryptionSalt, 64, 47);
                SchemaClass.SetKeySize(databaseContext.EncryptionProvider, EncryptionKeySize, 419, 'Ɖ');
                data = BaseIndex.EncryptWithKey(databaseContext.EncryptionProvider, data, EncryptionPassword, 'Ⱥ', 585);
            }

            // In a plain format the input array itself is returned.
            result = data;

            if (DataFormat == EncodingFormat.Compressed || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                result = await compressor.CompressBytesAsync(data, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }

        private async Task EnsureReadyAsync()
        {
            // A dirty flag or recorded row offsets trigger a save; otherwise the database is
            // opened only when no transaction is open.
            if (databaseContext.IsDirty || databaseContext.RowOffsets.Count > 0)
                await SaveAsync(false).ConfigureAwait(false);
            else if (!IsTransactionOpen)
                await OpenAsync().ConfigureAwait(false);
        }
    }
}
