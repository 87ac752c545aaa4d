using System;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;
using KellermanSoftware.NinjaWinRTDatabase.ExtensionMethods;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Pro Licensed version of the Ninja database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Serialization Methods

        /// <summary>
        /// Reads a record from the stream and removes its encoding
        /// </summary>
        /// <param name="stream">Stream positioned at the record</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns>Plain text original bytes</returns>
        private async Task<byte[]> DeserializeBytesAsync(IStorageStream stream, CancellationToken cancelToken)
        {
            //Check to see if the data is encoded and if so
            //what format it is.
            byte marker = await stream.ReadByteAsync().ConfigureAwait(false);
            var format = (EncodingFormat)marker;

            // Everything after the marker byte is read as the record body, and a plain format
            // returns it unchanged.
            byte[] bytes = await StreamHelpers.ReadBytesAsync(stream).ConfigureAwait(false);

            // Compressed records are decompressed before any decryption, so a record that is both
            // is undone in the reverse of how it was stored.
            if (format == EncodingFormat.Compressed ||
                format == EncodingFormat.EncryptedAndCompressed)
            {
                bytes = await compressor.DecompressBytesAsync(bytes, cancelToken).ConfigureAwait(false);
            }

            if (format == EncodingFormat.Encrypted ||
                format == EncodingFormat.EncryptedAndCompressed)
            {
                // Salt and key size are set on the shared encryptor before each decrypt, so the
                // key derived from the password uses this database's settings.
                DefaultValueAttribute.SetSalt(databaseContext.EncryptionProvider, EncryptionSalt, 999, 904);
                SchemaClass.SetKeySize(databaseContext.EncryptionProvider, EncryptionKeySize, 771, '\u0329');
                bytes = CaptionAttribute.DecryptBytesWithKey(databaseContext.EncryptionProvider, bytes, EncryptionPassword, 423, 426);
            }

            return bytes;
        }

        #endregion

        #region Async Support Methods

        /// <summary>
        /// Async function to insert data to a document
        /// </summary>
        /// <param name="stream">Document to append to</param>
        /// <param name="data">Plain text data to store</param>
        /// <param name="overwrite">When set the data is always appended as a new record</param>
        /// <param name="keepExisting">Passed on to the write of the record</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns>Position of the stored record</returns>
        private async Task<long> AppendDataToDatabase(IStorageStream stream, byte[] data, bool overwrite, bool keepExisting, CancellationToken cancelToken)
        {
            data = await EncodeBytesAsync(data, cancelToken).ConfigureAwait(false);
            int length = GetSizeWithHeader(data);

            if (!overwrite)
            {
                long recordKey = stream.Position;
                int capacity = await ReadPageAsync(stream, recordKey).ConfigureAwait(false);

                // Any cached container for this position is dropped before the slot is rewritten,
                // so a later read cannot return the old value.
                if (databaseContext.FreeSpace.ContainsKey(recordKey))
                    databaseContext.FreeSpace.Remove(recordKey);

                // While a transaction is open, only records it already holds are changed in place;
                // other records are appended so the committed data stays intact.
                if (!IsTransactionOpen || ContainsValue(recordKey))
                {
                    // The compressed data plus its header must fit the slot's existing capacity to
                    // be written over it.
                    if (length <= capacity)
                    {
                        await SaveRecordAsync(stream, recordKey, data, length, capacity, keepExisting).ConfigureAwait(false);
                        return recordKey;
                    }

                    // When the data does not fit, this call may still place it and reports success
                    // in the first item and the position in the second.
                    var result = await FindSegmentAsync(stream, recordKey, data, length, capacity, keepExisting).ConfigureAwait(false);
                    if (result.Item1)
                        return result.Item2;
                }
            }

            // Overwrite requests and every failed in-place attempt end here, appending a new
            // record.
            return await WriteRecordAsync(stream, data, length, keepExisting).ConfigureAwait(false);
        }

        #endregion
    }
}
