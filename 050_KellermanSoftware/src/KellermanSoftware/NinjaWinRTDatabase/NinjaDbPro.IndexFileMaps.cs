/*
 * Saves and loads the parent-to-children map and the record index through index streams, keeping
 * the counts returned in core.ChildMapCount and indexCount. ReadValueAsync first tries a lookup by
 * type and offset; only when that yields null does it seek the data file, read and deserialize the
 * bytes, then cache them under the offset.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

#endregion

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Pro Version
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Index Load/Save

        private async Task SaveChildMapAsync(IStorageStream stream)
        {
            core.ChildMapCount = await StorageWriter.WriteChunkMapAsync(stream, childrenByParent).ConfigureAwait(false);
        }

        private async Task LoadChildMapAsync()
        {
            core.ChildMapCount = await AsyncStreamReader.ReadIndexMapAsync(core.IndexStream, childrenByParent).ConfigureAwait(false);
        }

        private async Task SaveRecordIndexAsync(IStorageStream stream)
        {
            indexCount = await StorageWriter.WriteItemsAsync(stream, core.RecordIndex.Records()).ConfigureAwait(false);
        }

        private async Task LoadRecordIndexAsync()
        {
            // Item1 is the count read and Item2 the windows, each added to core.RecordIndex
            // through Add2.
            Tuple<int, List<TimeWindow>> result = await AsyncStreamReader.ReadRecordsAsync(core.IndexStream).ConfigureAwait(false);
            indexCount = result.Item1;

            foreach (TimeWindow item in result.Item2)
                core.RecordIndex.Add2(item);
        }

        private async Task<object> ReadValueAsync(long position, Type type, long offset, CancellationToken cancellationToken)
        {
            object cached = await ReadObjectAsync(type, offset).ConfigureAwait(false);

            if (cached != null)
                return cached;

            // The seek uses position, while offset only keys the lookup and the cache entry.
            fileStream.Seek(position);
            byte[] bytes = await ReadBytesAsync(fileStream, cancellationToken).ConfigureAwait(false);

            try
            {
                object result = await core.Serializer.DeserializeAsync(bytes, type, cancellationToken).ConfigureAwait(false);

                // The descriptor stores the raw bytes, not the deserialized object.
                var descriptor = new MemberDescriptor();
                descriptor.Payload = bytes;
                descriptor.RecordType = type;
                descriptor.RecordId = offset;
                AddToCache(descriptor);

                return result;
            }
            catch (BytesCorruptedException)
            {
            }

            // Reached only when deserialization throws BytesCorruptedException, so the caller gets
            // null and nothing is cached.
            return null;
        }

        #endregion
    }
}
