/*
 * Moves the database's index-side state between storage streams and memory, and reads single
 * objects from the data stream. The load methods all read from the shared index stream without
 * seeking, so each one parses from wherever the previous read stopped. The save methods write to a
 * stream the caller supplies and keep the count the writer returns. A read tries a prior lookup
 * before deserializing stored bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Index and type maps

        private async Task LoadTypeMapAsync()
        {
            // Reading the type map fills the shared column offsets in place and returns the
            // version stored with them.
            this.databaseContext.Version = await StreamHelpers.ReadTypeMapAsync(this.databaseContext.IndexStream, this.databaseContext.ColumnOffsets, this.serializer).ConfigureAwait(false);
        }

        private async Task SaveIndexMapAsync(IStorageStream stream)
        {
            // The writer's return value replaces recordCount, so the field matches what was just
            // written.
            this.recordCount = await StreamWriter.WriteIndexMapAsync(stream, this.databaseContext.IndexMap).ConfigureAwait(false);
        }

        private async Task LoadIndexMapAsync()
        {
            this.recordCount = await StreamHelpers.ReadIntListMapAsync(this.databaseContext.IndexStream, this.databaseContext.IndexMap).ConfigureAwait(false);
        }

        #endregion

        #region Cache entries

        private async Task SaveCacheEntriesAsync(IStorageStream stream)
        {
            this.backupCounter = await StreamWriter.WriteEntriesAsync(stream, this.databaseContext.Writer.Entries).ConfigureAwait(false);
        }

        private async Task LoadCacheEntriesAsync()
        {
            Tuple<int, List<FileSpan>> result = await StreamHelpers.ReadTupleAsync(this.databaseContext.IndexStream).ConfigureAwait(false);
            // The first tuple item restores backupCounter, and the second holds the spans that are
            // replayed into the writer one at a time.
            this.backupCounter = result.Item1;

            foreach (FileSpan entry in result.Item2)
            {
                this.databaseContext.Writer.Add2(entry);
            }
        }

        #endregion

        #region Read

        private async Task<object> ReadObjectAsync(long position, Type targetType, long length, CancellationToken cancellationToken)
        {
            // A non-null result from this lookup skips the stream read entirely.
            object value = await this.LoadObjectAsync(targetType, length).ConfigureAwait(false);
            if (value != null)
            {
                return value;
            }

            // The data stream is shared, so it is positioned explicitly before its bytes are read.
            this.databaseContext.DataStream.Seek(position);
            byte[] bytes = await this.DeserializeBytesAsync(this.databaseContext.DataStream, cancellationToken).ConfigureAwait(false);

            try
            {
                object deserialized = await ((Task<object>)this.serializer.DeserializeAsync(bytes, targetType, cancellationToken)).ConfigureAwait(false);

                PropertyMapping mapping = new PropertyMapping();
                mapping.Data = bytes;
                mapping.DataType = targetType;
                // Expiry takes the length argument, not the byte count.
                mapping.Expiry = length;
                ICacheItem entry = mapping;

                this.LogEntry(entry);
                return deserialized;
            }
            catch (BytesCorruptedException)
            {
            }

            // This line is reached only when the bytes fail with BytesCorruptedException; any
            // other exception propagates.
            return null;
        }

        #endregion
    }
}
