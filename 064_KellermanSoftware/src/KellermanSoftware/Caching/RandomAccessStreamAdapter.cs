using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Wraps a random access stream as a storage stream, holding appended data in memory
    /// </summary>
    internal sealed partial class RandomAccessStreamAdapter : IStorageStream, IDisposable
    {
        private readonly Windows.Storage.Streams.IRandomAccessStream _storageStream;
        
        /// <summary>
        /// Holds bytes appended past the end of the device file until they are written to it.
        /// </summary>
        private MemoryStream _memoryStream;

        /// <summary>
        /// This is a logical offset over the file followed by the buffer. It is not the position of
        /// either underlying stream.
        /// </summary>
        private long _position;


        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="sourceStream"></param>
        public RandomAccessStreamAdapter(Windows.Storage.Streams.IRandomAccessStream sourceStream)
        {
            _memoryStream = new MemoryStream();
            _storageStream = sourceStream;
        }

        #region IStorageStream Members
        /// <summary>
        /// Length of bytes in the file
        /// </summary>
        public long Length
        {
            // The logical length is the file size plus the bytes still buffered. For example, 4096
            // on disk and 10 buffered gives 4106.
            get { return System.Convert.ToInt64(_storageStream.Size) + _memoryStream.Length; }
        }

        /// <summary>
        /// Current file position
        /// </summary>
        public long Position
        {
            get { return _position; }
        }

        /// <summary>
        /// Seek to a file position
        /// </summary>
        /// <param name="position"></param>
        public void Seek(long position)
        {
           // Any value is stored without checking, and the device file is only sought when a read
           // or write happens.
           _position = position;
        }


        /// <summary>
        /// Writes the buffer to the stream
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public Task WriteAsync(byte[] buffer, int offset, int count)
        {
            // Positions below the file size go straight to the device file, and positions at or
            // past it go to the memory buffer. A write that starts inside the file is sent to the
            // file as a whole, even if it runs past the current end; the buffer is appended first
            // then, so its bytes keep their logical offsets.
            if (System.Convert.ToUInt64(_position) < _storageStream.Size)
            {
                return ForceStreamWriteAsync(buffer, offset, count);
            }
            else
            {
                return WriteMemoryStreamAsync(buffer, offset, count);
            }
        }

        /// <summary>
        /// Reads a buffer from the file
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            if (System.Convert.ToUInt64(_position) < _storageStream.Size)
            {
                return ForceStreamReadAsync(buffer, offset, count);
            } 
            else
            {
                return ReadMemoryStreamAsync(buffer,offset, count);
            }
        }

        /// <summary>
        /// Writes a single byte to the file
        /// </summary>
        /// <param name="dataByte"></param>
        public Task WriteByteAsync(byte dataByte)
        {
            // A single byte follows the same file or buffer routing as a block write.
            var bytes = new byte[1];
            bytes[0] = dataByte;

            if (System.Convert.ToUInt64(_position) < _storageStream.Size)
            {
                return ForceStreamWriteAsync(bytes, 0, 1);
            }
            else
            {
                return WriteMemoryStreamAsync(bytes, 0, 1);
            }
        }

        /// <summary>
        /// Reads a byte from the file
        /// </summary>
        /// <returns></returns>
        public async Task<byte> ReadByteAsync()
        {
            var result = new byte[1];

             if (System.Convert.ToUInt64(_position) < _storageStream.Size)
            {
                await ForceStreamReadAsync(result, 0, 1).ConfigureAwait(false);
            }
            else
             {
                 await ReadMemoryStreamAsync(result, 0, 1).ConfigureAwait(false);
            }

             // If nothing was read, the zero-initialized array makes this return 0.
             return result[0];
        }

        /// <summary>
        /// Reads all bytes from the file
        /// </summary>
        /// <returns>Bytes from the current file</returns>
        public async Task<byte[]> ReadAllBytesAsync()
        {
            // The array is sized to the full logical length, buffered bytes included, and is
            // filled from the start: the file's bytes first, then the buffered ones.
            var result = new byte[Length];
            _position = 0;
            int fileLength = System.Convert.ToInt32(_storageStream.Size);

             if (System.Convert.ToUInt64(_position) < _storageStream.Size)
            {
                await ForceStreamReadAsync(result, 0, fileLength).ConfigureAwait(false);
                await ReadMemoryStreamAsync(result, fileLength, result.Length - fileLength).ConfigureAwait(false);
            }
            else
             {
                await ReadMemoryStreamAsync(result, 0, result.Length).ConfigureAwait(false);
            }

             return result;
        }

        /// <summary>
        /// Flushes the stream
        /// </summary>
        /// <returns></returns>
        public async Task FlushAsync()
        {
            // The appended bytes held in memory are written to the device file before it is flushed.
            await WriteStreamAsync().ConfigureAwait(false);
            await _storageStream.FlushAsync().AsTask().ConfigureAwait(false);
        }


        #endregion

        #region IDisposable Members

        /// <summary>
        /// Writes the memory stream to the file and closes both streams
        /// </summary>
        public void Dispose()
        {
            //Write Optional Stream
            WriteStreamAsync().Wait();

            //Close optional stream
            if (_memoryStream != null)
            {
                // The buffer is written out before either stream is disposed, because
                // WriteStreamAsync needs both of them open.
                _memoryStream.Dispose();
            }

            //Close main stream
            _storageStream.Dispose();
        }

        #endregion

        #region Helper Methods


        /// <summary>
        /// Writes the buffer to the underlying storage stream
        /// </summary>
        /// <param name="dataBuffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        private async Task ForceStreamWriteAsync(byte[] dataBuffer, int offset, int count)
        {
            if (_position + count > System.Convert.ToInt64(_storageStream.Size))
            {
                await WriteStreamAsync().ConfigureAwait(false);
            }

            _storageStream.Seek(System.Convert.ToUInt64(_position));
            Windows.Storage.Streams.IBuffer buffer = dataBuffer.AsBuffer(offset, count);
            await _storageStream.WriteAsync(buffer).AsTask().ConfigureAwait(false);
            

            // The position is taken back from the file stream, so it moves on by the bytes
            // written. It can now lie past the old end, and later calls are routed by the new
            // size.
            _position = System.Convert.ToInt64(_storageStream.Position);
        }

        /// <summary>
        /// Reads from the underlying storage stream into the buffer
        /// </summary>
        /// <param name="dataBuffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        private async Task<int> ForceStreamReadAsync(byte[] dataBuffer, int offset, int count)
        {
            int result;

            _storageStream.Seek(System.Convert.ToUInt64(_position));

            // A negative count makes this conversion throw an OverflowException.
            uint toRead = System.Convert.ToUInt32(count);

            Windows.Storage.Streams.IBuffer buffer = new Windows.Storage.Streams.Buffer(toRead);

            buffer = await _storageStream.ReadAsync(buffer, toRead, Windows.Storage.Streams.InputStreamOptions.None).AsTask().ConfigureAwait(false);
            // This is the number of bytes actually read, which can be less than count near the end
            // of the file.
            result = System.Convert.ToInt32(buffer.Length);

            // The copy is skipped when nothing was read, so dataBuffer is left unchanged.
            if (buffer.Length > 0)
            {
                Array.Copy(buffer.ToArray(), 0, dataBuffer, offset, result);
            }

            // The position is taken back from the file stream, so it moves on by exactly the bytes
            // read.
            _position = System.Convert.ToInt64(_storageStream.Position);

            return result;
        }

        /// <summary>
        /// Writes the current memory stream to the end of the underlying storage stream
        /// </summary>
        private async Task WriteStreamAsync()
        {
            Windows.Storage.Streams.IBuffer buffer;

            // When nothing is buffered, the file is not touched at all.
            if (_memoryStream.Length == 0)
            {
                return;
            }

            // Buffered data always belongs after the last byte of the file, so the write starts at
            // Size.
            _storageStream.Seek(_storageStream.Size);
            buffer = _memoryStream.ToArray().AsBuffer();

            await _storageStream.WriteAsync(buffer).AsTask().ConfigureAwait(false);


            // Clearing the buffer after it is written stops the same bytes from being appended
            // twice. It also resets the buffer position to 0.
            _memoryStream.SetLength(0);
        }

        /// <summary>
        /// Writes the buffer to the memory stream
        /// </summary>
        /// <param name="dataBuffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        private async Task WriteMemoryStreamAsync(byte[] dataBuffer, int offset, int count)
        {
            // The buffer offset is the logical position minus the file size. For example, with a
            // file of 4096 bytes and a position of 4100, the write lands at buffer offset 4.
            _memoryStream.Seek(_position - System.Convert.ToInt64(_storageStream.Size), SeekOrigin.Begin);
            await _memoryStream.WriteAsync(dataBuffer, offset, count).ConfigureAwait(false);

            //Once the memory stream grows past 1 MB it is written to the end of the storage stream
            if (_memoryStream.Length > 1048576L)
            {
                await WriteStreamAsync().ConfigureAwait(false);
            }

            // After a flush past 1 MB, the file size has grown and the emptied buffer is back at
            // 0. The position then ends up at the new end of file. For example, a 1000 byte file
            // plus a 1048577 byte buffer gives a position of 1049577.
            _position = System.Convert.ToInt64(_storageStream.Size) + _memoryStream.Position;
        }

        /// <summary>
        /// Reads the buffer from the memory stream
        /// </summary>
        /// <param name="dataBuffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        private async Task<int> ReadMemoryStreamAsync(byte[] dataBuffer, int offset, int count)
        {
             _memoryStream.Seek(_position - System.Convert.ToInt64(_storageStream.Size), SeekOrigin.Begin);
             int result = await _memoryStream.ReadAsync(dataBuffer, offset, count).ConfigureAwait(false);
             _position = System.Convert.ToInt64(_storageStream.Size) + _memoryStream.Position;
            return result;
        }

        #endregion

        internal sealed class TimestampHolder
        {
            internal DateTime Timestamp;

            internal TimestampHolder()
            {
            }
        }

    }
}
