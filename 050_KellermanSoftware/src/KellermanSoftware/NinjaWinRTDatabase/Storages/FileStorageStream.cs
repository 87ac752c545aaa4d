/*
 * Presents a file as a positioned byte stream whose writes past the file's current end collect in
 * an in-memory buffer and are appended to the file later. A single logical offset covers the file
 * followed by the buffer. Offsets below the file's Size go to the file stream, and offsets at or
 * beyond it map into the MemoryStream at offset minus Size. Buffered bytes are appended to the
 * file when the buffer passes 1 MB, when a direct write would run past the file's end, and on
 * Dispose. Each helper seeks before acting and then resets the logical offset from the stream it
 * used.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
    sealed class FileStorageStream : IStorageStream
    {
        //1 MB memory buffer
        const int _bufferLength = 1048576;

        /// <summary>
        /// Logical offset across file plus buffer; Seek only sets this, and no stream moves until
        /// the next read or write.
        /// </summary>
        long _position = 0;
        readonly IRandomAccessStream _stream;
        readonly MemoryStream _bufferStream = new MemoryStream();

        public FileStorageStream(IRandomAccessStream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// For example, a 100-byte file with 20 unflushed bytes reports 120.
        /// </summary>
        public long Length => Convert.ToInt64(_stream.Size) + _bufferStream.Length;

        public long Position => _position;

        public async Task FlushAsync()
        {
            // Only the file stream is flushed; buffered bytes stay in memory until
            // FlushBufferAsync runs.
            await _stream.FlushAsync().AsTask().ConfigureAwait(false);
        }

        public void Seek(long position)
        {
            _position = position;
        }

        /// <summary>
        /// A write starting inside the file goes to the file even if it runs past the end; one
        /// starting at or past Size goes to the buffer.
        /// </summary>
        public Task WriteAsync(byte[] bytes, int offset, int count)
        {
            //If writing in the middle of the stream, go direct to filestream
            if (Convert.ToUInt64(_position) < _stream.Size)
            {
                return WriteToStreamAsync(bytes, offset, count);
            }
            //Else write to memory buffer on end
            else
            {
                return WriteToBufferAsync(bytes, offset, count);
            }
        }

        /// <summary>
        /// A read starting inside the file reads only from the file stream, so the returned count
        /// can be lower than requested near the file's end.
        /// </summary>
        public Task<int> ReadAsync(byte[] bytes, int offset, int count)
        {
            //If reading in the middle of the stream, go direct to filestream
            if (Convert.ToUInt64(_position) < _stream.Size)
            {
                return ReadFromStreamAsync(bytes, offset, count);
            }
            //Else read from memory buffer on end
            else
            {
                return ReadFromBufferAsync(bytes, offset, count);
            }
        }

        public Task WriteByteAsync(byte value)
        {
            byte[] bytes = new byte[] { value };

            //If writing in the middle of the stream, go direct to filestream
            if (Convert.ToUInt64(_position) < _stream.Size)
            {
                return WriteToStreamAsync(bytes, 0, 1);
            }
            //Else write to memory buffer on end
            else
            {
                return WriteToBufferAsync(bytes, 0, 1);
            }
        }

        async public Task<byte> ReadByteAsync()
        {
            byte[] bytes = new byte[1];

            //If reading in the middle of the stream, go direct to filestream
            if (Convert.ToUInt64(_position) < _stream.Size)
            {
                await ReadFromStreamAsync(bytes, 0, 1).ConfigureAwait(false);
            }
            //Else read from memory buffer on end
            else
            {
                await ReadFromBufferAsync(bytes, 0, 1).ConfigureAwait(false);
            }

            // If nothing was read, this is the zero the array was created with.
            return bytes[0];
        }

        async public Task<byte[]> ReadAllBytesAsync()
        {
            byte[] bytes = new byte[Length];
            // Reading restarts at offset zero, and the helpers leave the offset at the end.
            _position = 0;
            int fileLength = Convert.ToInt32(_stream.Size);

            //If reading in the middle of the stream, go direct to filestream
            if (Convert.ToUInt64(_position) < _stream.Size)
            {
                await ReadFromStreamAsync(bytes, 0, fileLength).ConfigureAwait(false);
                // For Size 100 and 20 buffered bytes, the file fills indexes 0 to 99; the offset
                // is then 100, which maps to buffer offset 0 for indexes 100 to 119.
                await ReadFromBufferAsync(bytes, fileLength, bytes.Length - fileLength).ConfigureAwait(false);
            }
            //Else read from memory buffer on end
            else
            {
                await ReadFromBufferAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            }

            return bytes;
        }

        public void Dispose()
        {
            // Buffered bytes are written to the file before either stream is disposed, blocking
            // until the write finishes.
            var task = FlushBufferAsync();
            task.Wait();
            _bufferStream.Dispose();

            _stream.Dispose();
        }

        async private Task WriteToStreamAsync(byte[] bytes, int offset, int count)
        {
            // The written range overlaps the buffered region, so the buffer is appended first. For
            // example, Size 100, 10 buffered bytes, offset 95 and count 10: Size grows to 110, and
            // the write covers offsets 95 to 104.
            if (_bufferStream.Length > 0 && Convert.ToUInt64(_position + count) > _stream.Size)
            {
                await FlushBufferAsync().ConfigureAwait(false);
            }

            _stream.Seek(Convert.ToUInt64(_position));

            IBuffer buffer = bytes.AsBuffer(offset, count);

            await _stream.WriteAsync(buffer).AsTask().ConfigureAwait(false);

            _position = Convert.ToInt64(_stream.Position);
        }

        async private Task<int> ReadFromStreamAsync(byte[] bytes, int offset, int count)
        {
            _stream.Seek(Convert.ToUInt64(_position));

            IBuffer buffer = new Windows.Storage.Streams.Buffer(Convert.ToUInt32(count));
            await _stream.ReadAsync(buffer, Convert.ToUInt32(count), InputStreamOptions.None).AsTask().ConfigureAwait(false);

            // The buffer's Length is the number of bytes actually read, which may be fewer than
            // count.
            int bytesRead = Convert.ToInt32(buffer.Length);
            if (buffer.Length > 0)
            {
                System.Buffer.BlockCopy(buffer.ToArray(), 0, bytes, offset, bytesRead);
            }

            _position = Convert.ToInt64(_stream.Position);

            return bytesRead;
        }

        async private Task WriteToBufferAsync(byte[] bytes, int offset, int count)
        {
            // Maps the logical offset into the buffer: offset 105 with Size 100 gives buffer
            // offset 5.
            _bufferStream.Seek(_position - Convert.ToInt64(_stream.Size), SeekOrigin.Begin);
            await _bufferStream.WriteAsync(bytes, offset, count).ConfigureAwait(false);

            //Write buffer to stream and clear it if we are getting too large
            if (_bufferStream.Length > _bufferLength)
            {
                await FlushBufferAsync().ConfigureAwait(false);
            }

            // After a flush, the buffer is empty and Size includes the flushed bytes, so this
            // still gives the same logical end.
            _position = Convert.ToInt64(_stream.Size) + _bufferStream.Position;
        }

        async private Task<int> ReadFromBufferAsync(byte[] bytes, int offset, int count)
        {
            _bufferStream.Seek(_position - Convert.ToInt64(_stream.Size), SeekOrigin.Begin);
            int bytesRead = await _bufferStream.ReadAsync(bytes, offset, count).ConfigureAwait(false);
            _position = Convert.ToInt64(_stream.Size) + _bufferStream.Position;

            return bytesRead;
        }

        async private Task FlushBufferAsync()
        {
            if (_bufferStream.Length > 0)
            {
                _stream.Seek(_stream.Size);

                IBuffer buffer = _bufferStream.ToArray().AsBuffer();

                await _stream.WriteAsync(buffer).AsTask().ConfigureAwait(false);
                // Size grew by the flushed amount, so the overall Length is unchanged.
                _bufferStream.SetLength(0);
            }
        }
    }
}
