/*
 * Wraps an in-memory MemoryStream behind the storage stream interface, so database code can read
 * and write bytes without touching a file. Every call goes to the one private stream, and reads
 * and writes share its single position.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
    internal sealed class MemoryStorageStream : IStorageStream
    {
        #region Constructors

        public MemoryStorageStream()
        {
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Grows as data is written and is released only by Dispose.
        /// </summary>
        private readonly MemoryStream _stream = new MemoryStream();

        #endregion

        #region Members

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
            // Positions are always absolute from the start, e.g. Seek(10) then ReadByteAsync
            // returns the eleventh byte.
            _stream.Seek(position, SeekOrigin.Begin);
        }

        public Task WriteByteAsync(byte value)
        {
            return _stream.WriteAsync(
            new byte[]
            {
                value
            }, 0, 1);
        }

        public async Task<byte> ReadByteAsync()
        {
            var oneByte = new byte[1];
            // The read count is not checked, so at the end of the stream the zero the new array
            // starts with is returned.
            await _stream.ReadAsync(oneByte, 0, 1).ConfigureAwait(false);
            return oneByte[0];
        }

        public Task<byte[]> ReadAllBytesAsync()
        {
            // ToArray copies the whole contents regardless of Position, so the current read or
            // write position does not matter here.
            byte[] result = _stream.ToArray();
            return Task.FromResult(result);
        }


        public void Dispose()
        {
            _stream.Dispose();
        }


        public long Position
        {
            get { return _stream.Position; }
        }

        public long Length
        {
            get { return _stream.Length; }
        }


        #endregion
    }
}
