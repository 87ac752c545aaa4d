/*
 * Keeps storage bytes in one in-memory stream behind the asynchronous storage-stream interface, so
 * reads, writes and seeks all share one current position. A write after Seek overwrites from that
 * offset and grows the length if it runs past the end.
 */
using System.IO;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
    internal sealed class MemoryStorageStream : IStorageStream
    {
        readonly MemoryStream _stream = new MemoryStream();

        public Task WriteAsync(byte[] buffer, int offset, int count)
        {
            return _stream.WriteAsync(buffer, offset, count);
        }

        public async Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            int result = await _stream.ReadAsync(buffer, offset, count).ConfigureAwait(false);

            return result;
        }

        public Task FlushAsync()
        {
            return _stream.FlushAsync();
        }

        public void Seek(long position)
        {
            _stream.Seek(position, SeekOrigin.Begin);
        }

        public Task WriteByteAsync(byte value)
        {
            return _stream.WriteAsync(new[] { value }, 0, 1);
        }

        /// <summary>
        /// At the end of the stream nothing is read, so the zero-filled buffer makes this return 0.
        /// </summary>
        public async Task<byte> ReadByteAsync()
        {
            byte[] buffer = new byte[1];
            await _stream.ReadAsync(buffer, 0, 1).ConfigureAwait(false);

            return buffer[0];
        }

        /// <summary>
        /// Copies the whole content from offset 0 to Length no matter where the current position
        /// is, and leaves that position unchanged.
        /// </summary>
        public Task<byte[]> ReadAllBytesAsync()
        {
            var bytes = _stream.ToArray();
            return Task.FromResult(bytes);
        }

        public long Position
        {
            get { return _stream.Position; }
        }

        public long Length
        {
            get { return _stream.Length; }
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
