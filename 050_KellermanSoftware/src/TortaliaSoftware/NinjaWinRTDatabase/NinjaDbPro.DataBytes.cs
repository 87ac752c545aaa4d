/*
 * Reads stored record bytes back through optional decompression and decryption, and writes record
 * bytes so that an update reuses its existing slot where it can. The decoder reads a format byte,
 * then a byte array, and undoes compression and then encryption as the format requires. The writer
 * transforms the bytes, takes the record size and returns the offset that was written. For
 * updates, the file must already be positioned at the old record.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using TortaliaSoftware.SerializationWinRT;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using TortaliaSoftware.Indexing;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.CompilerServices;


namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro
    {
        #region Methods

        private async Task<byte[]> DecodeBytesOldAsync(IStorageStream file, CancellationToken ct)
        {
            // The format byte comes first in the stream, ahead of the payload.
            byte encodingFormatByte = (byte)await file.ReadByteAsync().ConfigureAwait(false);

            byte[] intBytes = await AsyncStreamReader.ReadByteArrayAsync(file).ConfigureAwait(false);

            EncodingFormat format = (EncodingFormat)encodingFormatByte;
            byte[] result = intBytes;

            // Decompression runs before decryption, so for EncryptedAndCompressed the payload is
            // unwrapped in that order.
            if (format == EncodingFormat.Compressed || format == EncodingFormat.EncryptedAndCompressed)
            {
                result = await this.compressionHandler.DecompressBytesAsync(result, ct).ConfigureAwait(false);
            }

            if (format == EncodingFormat.Encrypted || format == EncodingFormat.EncryptedAndCompressed)
            {

                // The shared handler is reconfigured from the current settings on each call,
                // before Decrypt uses it.
                this.encryptionHandler.Salt(this.EncryptionSalt);
                this.encryptionHandler.KeySize = this.EncryptionKeySize;
                result = this.encryptionHandler.Decrypt(result, this.EncryptionPassword);
            }

            // Any other format value returns the payload unchanged.
            return result;
        }

        private async Task<long> WriteBytesAsync(IStorageStream file, byte[] bytesToWrite, bool isUpdate, bool overwrite, CancellationToken ct)
        {
            bytesToWrite = await ReadBlockAsync(bytesToWrite, ct).ConfigureAwait(false);
            // The size is measured on the transformed array, not on the caller's input.
            int countOfBytesToWrite = GetRecordSize(bytesToWrite);

            if (isUpdate)
            {
                // The current stream position is taken as the offset of the record being updated.
                long chunkBytes = file.Position;
                int existingSize = await ReadBlockAsync(file, chunkBytes).ConfigureAwait(false);

                if (this.core.Graveyard.ContainsKey(chunkBytes))
                {
                    // Remove the graveyard entry, we are resurrected!
                    this.core.Graveyard.Remove(chunkBytes);
                }

                if (!this.IsTransactionOpen || ContainsValue(chunkBytes))
                {
                    // For example, 80 new bytes fit an existing 100-byte slot, so the record is
                    // rewritten in place at the same offset.
                    if (countOfBytesToWrite <= existingSize)
                    {
                        await WritePageAsync(file, chunkBytes, bytesToWrite, countOfBytesToWrite, existingSize, overwrite).ConfigureAwait(false);
                        return chunkBytes;
                    }

                    var tempResult = await TryReadRecordAsync(file, chunkBytes, bytesToWrite, countOfBytesToWrite, existingSize, overwrite).ConfigureAwait(false);
                    // Item1 flags success, and Item2 carries the offset to return.
                    if (tempResult.Item1)
                    {
                        return tempResult.Item2;
                    }
                }
            }

            // New records, and updates that could not reuse their slot, go to the four-argument
            // overload.
            return await WriteBytesAsync(file, bytesToWrite, countOfBytesToWrite, overwrite).ConfigureAwait(false);
        }

        #endregion
    }
}
