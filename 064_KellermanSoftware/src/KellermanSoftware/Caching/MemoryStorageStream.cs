/*
 * Keeps storage data in a growable MemoryStream held by a StreamHolder, so reads, writes, seeks,
 * flushes and disposal all act on that one stream. Most members hand the stream to static helpers
 * together with fixed numeric pairs. The nested static helpers JoinStrings and GetTimestamp return
 * a result only when their two arguments XOR to a set value.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.Caching
{
    /// <summary>
    ///     Storage stream backed by memory.
    /// </summary>
    internal sealed class MemoryStorageStream : IStorageStream, IDisposable
    {
        private Table.StreamHolder table;

        /// <summary>
        /// Starts with an empty stream at position zero; every other member reads table.Stream, so
        /// it must stay set.
        /// </summary>
        public MemoryStorageStream()
        {
            this.table = new Table.StreamHolder();

            var db = new MemoryStream();
            table.Stream = db;
        }

        #region IStorageStream Members

        public Task WriteAsync(Byte[] buffer, Int32 offset, Int32 count)
        {
            return StreamHelpers.WriteBytesAsync<Stream>(table.Stream, buffer, offset, count, 447, 495);
        }

        /// <summary>
        /// Returns the count the stream actually read, which may be below count and is zero at the
        /// end of the stream.
        /// </summary>
        public async Task<Int32> ReadAsync(Byte[] buffer, Int32 offset, Int32 count)
        {
            var res = await ((Stream)table.Stream).ReadAsync(buffer, offset, count).ConfigureAwait(false);
            return res;
        }

        public Task FlushAsync()
        {
          return  NotNullAttribute.FlushStreamAsync<Stream>(table.Stream, 939, 971);
        }

        /// <summary>
        /// Position is absolute, measured from the start of the stream.
        /// </summary>
        public void Seek(Int64 position)
        {
            RecordKey.SeekStream<Stream>(table.Stream, position, SeekOrigin.Begin, 115, 82);
        }

        public Task WriteByteAsync(Byte value)
        {
            return StreamHelpers.WriteBytesAsync<Stream>(table.Stream, new Byte[] {value}, 0, 1, 484, 436);
        }

        /// <summary>
        /// If the read returns no byte, buffer[0] keeps its initial zero, so the end of the stream
        /// yields 0 just like a stored zero byte.
        /// </summary>
        public async Task<Byte> ReadByteAsync()
        {
            var buffer = new Byte[1];
            await ((Stream)table.Stream).ReadAsync(buffer, 0, 1).ConfigureAwait(false);
            return buffer[0];
        }

        public Task<Byte[]> ReadAllBytesAsync()
        {
            var result = LockedSession.ToByteArray<MemoryStream>(table.Stream, '\u02DE', '\u02B0');
            return Task.FromResult(result);
        }

        public Int64 Position
        {
            get
            {
              return EntryCache.StreamLength<Stream>(table.Stream, '\u0382', 983);
            }
        }

        public Int64 Length
        {
            get
            {
              return EntryCache.StreamLength<Stream>(table.Stream, '\u021F', 585);
            }
        }

        public void Dispose()
        {
            DefaultValueAttribute.DisposeStream<Stream>(table.Stream, 178, 199);
        }

        #endregion IStorageStream Members

        /// <summary>
        /// Returns the current local time only when check XOR key is 59, for example key 'A' (65)
        /// with check 122; any other pair gives DateTime.MinValue.
        /// </summary>
        internal static DateTime GetTimestamp(char key, short check)
        {
            return (check ^ key) == 59 ? DateTime.Now : default(DateTime);
        }

        /// <summary>
        /// Concatenates the three arguments as strings when check XOR key is 49 and otherwise
        /// returns null; each argument must be a string or null, or the cast throws.
        /// </summary>
        internal static string JoinStrings<T0, T1, T2>(T2 first, T1 second, T0 third, int key, int check)
            where T0 : class
            where T1 : class
            where T2 : class
        {
            return (check ^ key) == 49
                ? String.Concat((string)(object)first, (string)(object)second, (string)(object)third)
                : null;
        }

        internal sealed class EntryInfo
        {
            internal string Key;
            internal string Text;
            internal string Tag;
            internal DateTime Stamp;

            internal EntryInfo()
            {
            }
        }
    }
}
