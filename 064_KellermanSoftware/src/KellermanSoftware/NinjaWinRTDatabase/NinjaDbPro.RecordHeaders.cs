#region Using Directives
using System;
using System.IO;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
#endregion

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// A NinjaDbPro database connection
    /// </summary>
    public sealed partial class NinjaDbPro:IDisposable
    {
        #region Constants
        private const decimal DefaultRatio = 1.0m;
        #endregion

        #region Methods

        /// <summary>
        /// Loads the database header from the current context stream
        /// </summary>
        /// <returns></returns>
        private async Task<CacheStore> LoadDatabaseAsync()
        {
            return await ReadStreamAsync(this.databaseContext.IndexStream);
        }

        /// <summary>
        /// Returns the cached database header, reading it from the stream the first time
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private async Task<CacheStore> ReadStreamAsync(IStorageStream stream)
        {
            // Only the first call reads the stream; later calls return this cached header, even if
            // a different stream is passed.
            if (this.databaseHeader != null)
            {
                return this.databaseHeader;
            }

            this.databaseHeader = await WriteStreamAsync(stream).ConfigureAwait(false);
            return this.databaseHeader;
        }
        #endregion

        #region Nested types
        private sealed partial class RecordLoader
        {
            public CacheStore Record;
            public NinjaDbPro Database;

            /// <summary>
            /// Reads one index entry from the stream and adds it to the record store.
            /// When the stream ends early, only the offset is kept.
            /// </summary>
            /// <param name="stream"></param>
            /// <returns></returns>
            public async Task<bool> ReadAllAsync(IStorageStream stream)
            {
                // These start as null so the catch block can tell how far the read got before the
                // stream ended.
                int? count = null;
                long? offset = null;

                try
                {
                    count = await StreamHelpers.ReadInt32Async(stream).ConfigureAwait(false);
                    offset = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
                    // The start position is taken before the length is read, so it points at the
                    // length field itself.
                    long start = stream.Position;
                    long length = await StreamHelpers.ReadInt64Async(stream).ConfigureAwait(false);
                    this.Record.AddEntry(count.Value, offset.Value, start, length);
                }
                catch (EndOfStreamException)
                {
                    // Reaching this point with both values set means the stream ended while
                    // reading the length, so the entry is incomplete and only its offset is
                    // recorded.
                    if (count.HasValue && offset.HasValue)
                    {
                        this.Database.AddOffset(count.Value, offset.Value);
                    }
                }

                // This returns true whether or not the entry was complete, so callers cannot tell
                // from the result that the stream ended early.
                return true;
            }
        }
        #endregion
    }
}
