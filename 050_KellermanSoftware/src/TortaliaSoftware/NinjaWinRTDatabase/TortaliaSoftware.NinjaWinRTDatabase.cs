/*
 * Reads header values from database storage streams: a version from the first two integers, a
 * status byte at offset 8 and a sync-mode byte at offset 9. Counts are cached per stream position,
 * and both schema save and load store the version they return in schemaVersion.
 */
using System;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private async Task<int> GetCachedCountAsync(IStorageStream stream, long position)
        {
            // A position already cached returns its count without seeking, so in that case the
            // stream position is left unchanged.
            if (core.ႭႳ.ContainsKey(position))
            {
                return core.ႭႳ[position];
            }

            stream.Seek(position);
            int count = await ReadCountAsync(stream).ConfigureAwait(false);

            core.ႭႳ.Add(position, count);

            return count;
        }

        private static async Task<decimal> ReadVersionAsync(IStorageStream stream)
        {
            stream.Seek(0L);
            int firstValue = await AsyncStreamReader.ReadInt32Async(stream).ConfigureAwait(false);
            int secondValue = await AsyncStreamReader.ReadInt32Async(stream).ConfigureAwait(false);

            // The decimal cast keeps the division from truncating; for example, values 2 and 5
            // give 2 + 5/100 = 2.05.
            decimal version = firstValue + ((decimal)secondValue) / 100;
            return version;
        }

        private async Task SaveSchemaAsync(IStorageStream stream)
        {
            schemaVersion = await StorageWriter.SaveTypeSizesAsync(stream, core.Ⴗ, core.Ⴅ).ConfigureAwait(false);
        }

        private async Task LoadSchemaAsync()
        {
            schemaVersion = await AsyncStreamReader.ReadTypeMapAsync(core.Ⴐ, core.Ⴗ, core.Ⴅ).ConfigureAwait(false);
        }

        private async Task<DatabaseStatus> ReadStatusAsync()
        {
            core.Ⴐ.Seek(8L);
            return (DatabaseStatus)await core.Ⴐ.ReadByteAsync();
        }

        private async Task<SyncMode> ReadSyncModeAsync()
        {
            core.Ⴐ.Seek(9L);
            return (SyncMode)await core.Ⴐ.ReadByteAsync();
        }
    }
}
