/*
 * Presents one logical byte stream made of a Windows Runtime random-access file followed by an
 * in-memory buffer of bytes that lie past the file's end. Every read and write goes by the shared
 * logical position: offsets below the file size go to the file, and offsets at or beyond it go to
 * the buffer at (position − file size). Buffered bytes are appended to the file when the buffer
 * grows past 1 MiB, when a file write runs past the file end, and on Dispose. Because appending
 * moves bytes from the buffer to the file without reordering them, logical offsets never shift.
 */
namespace KellermanSoftware.Indexing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Threading.Tasks;
    using KellermanSoftware.NinjaWinRTDatabase;
    using KellermanSoftware.NinjaWinRTDatabase.Indices;
    using KellermanSoftware.NinjaWinRTDatabase.Storages;
    using Windows.Storage.Streams;

    internal sealed class RandomAccessStorageStream : IStorageStream, IDisposable
    {
        #region Private Properties

        /// <summary>
        /// Shared state for all members: the file stream, the overflow buffer and the logical
        /// position across both.
        /// </summary>
        private SchemaClass.StreamContext schema;

        #endregion Private Properties

        #region Constructor

        /// <summary>
        /// Constructs a new RandomAccessStorageStream
        /// </summary>
        /// <param name="stream">stream</param>
        public RandomAccessStorageStream(IRandomAccessStream stream)
        {
            schema = new SchemaClass.StreamContext();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            schema.memoryStream = ms;

            IRandomAccessStream ras = stream;
            schema.randomAccessStream = ras;
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// The logical length is the file size plus the buffered bytes; a 100-byte file with 20
        /// buffered bytes reports 120.
        /// </summary>
        public long Length
        {
            get { return checked((long)schema.randomAccessStream.Size + schema.memoryStream.Length); }
        }

        public long Position
        {
            get { return schema.position; }
        }

        #endregion Public Properties

        #region Public Methods

        public async Task FlushAsync()
        {
            await schema.randomAccessStream.FlushAsync().AsTask().ConfigureAwait(false);
        }

        /// <summary>
        /// Any offset is accepted; the file-or-buffer choice is made at the next read or write.
        /// </summary>
        public void Seek(long offset)
        {
            schema.position = offset;
        }

        /// <summary>
        /// A write starting inside the file goes to the file even if it runs past the end; only
        /// writes starting at or past the file size are buffered.
        /// </summary>
        public Task WriteAsync(byte[] buffer, int offset, int count)
        {
            if (checked((ulong)schema.position) >= schema.randomAccessStream.Size)
            {
                return this.ExtendFileAsync(buffer, offset, count);
            }
            else
            {
                return this.WriteToFileAsync(buffer, offset, count);
            }
        }

        /// <summary>
        /// A read starting inside the file stops at the file end and may return fewer than count
        /// bytes, so callers must read again to reach the buffered bytes.
        /// </summary>
        public Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            if (checked((ulong)schema.position) >= schema.randomAccessStream.Size) // Read from memory
            {
                return ReadFromMemoryAsync(buffer, offset, count);
            }
            else
            {
                return ReadFromFileAsync(buffer, offset, count);
            }
        }

        public Task WriteByteAsync(byte value)
        {
            byte[] buffer = new byte[1];
            buffer[0] = value;

            if (checked((ulong)schema.position) >= schema.randomAccessStream.Size)
            {
                return ExtendFileAsync(buffer, 0, 1);
            }
            else
            {
                Task task = WriteToFileAsync(buffer, 0, 1);
                return task;
            }
        }

        /// <summary>
        /// At the end of the buffer nothing is read, so the untouched array yields 0.
        /// </summary>
        public async Task<byte> ReadByteAsync()
        {
            byte[] buffer = new byte[1];
            if (checked((ulong)schema.position) >= schema.randomAccessStream.Size)
            {
                await ReadFromMemoryAsync(buffer, 0, 1).ConfigureAwait(false);
            }
            else
            {
                await ReadFromFileAsync(buffer, 0, 1).ConfigureAwait(false);
            }

            return buffer[0];
        }

        /// <summary>
        /// The loop also ends when a read returns 0, leaving any remaining array entries as zero.
        /// </summary>
        public async Task<byte[]> ReadAllBytesAsync()
        {
            // The array is sized to the combined length of the file and the buffer, and reading
            // starts at the beginning and continues through the file and then the buffer.
            byte[] buffer = new byte[Length];
            schema.position = 0;
            int read = 0;
            while (read < buffer.Length)
            {
                int n = await ReadAsync(buffer, read, buffer.Length - read).ConfigureAwait(false);
                if (n == 0)
                {
                    break;
                }

                read += n;
            }

            return buffer;
        }

        /// <summary>
        /// Blocks until the buffer is appended to the file, so buffered bytes are persisted before
        /// both streams are disposed.
        /// </summary>
        public void Dispose()
        {
            Task task = WriteToStreamAsync();
            task.Wait();
            schema.memoryStream.Dispose();
            schema.randomAccessStream.Dispose();
        }

        #endregion Public Methods

        #region Private Methods

        private async Task WriteToFileAsync(byte[] buffer, int offset, int count)
        {
            // Buffered bytes are appended first when this write runs past the file end, so their
            // logical offsets stay the same.
            if (schema.position + count > checked((long)schema.randomAccessStream.Size))
            {
                await WriteToStreamAsync().ConfigureAwait(false);
            }

            //seek to the writing position
            schema.randomAccessStream.Seek(checked((ulong)schema.position));

            IBuffer bufferToWrite = buffer.AsBuffer(offset, count);

            //write the data
            await schema.randomAccessStream.WriteAsync(bufferToWrite).AsTask().ConfigureAwait(false);

            // The logical position becomes the file position after the write, e.g. position 40
            // with count 10 gives 50.
            schema.position = checked((long)schema.randomAccessStream.Position);
        }

        private async Task<int> ReadFromFileAsync(byte[] buffer, int offset, int count)
        {
            //seek to offset
            schema.randomAccessStream.Seek(checked((ulong)schema.position));

            // The checked cast throws OverflowException for a negative count.
            uint bytesToLoad = checked((uint)count);
            IBuffer bufferToRead = new Windows.Storage.Streams.Buffer(bytesToLoad);

            //load the buffer with data at position
            Task<IBuffer> readTask = schema.randomAccessStream.ReadAsync(bufferToRead, bytesToLoad, InputStreamOptions.None).AsTask();
            bufferToRead = await readTask.ConfigureAwait(false);

            // Near the file end the returned buffer can be shorter than requested, and that
            // shorter count is what the caller receives.
            int countOfReadBytes = checked((int)bufferToRead.Length);
            if (bufferToRead.Length > 0)
            {
                //copy array to buffer
                Array.Copy(bufferToRead.ToArray(), 0, buffer, offset, countOfReadBytes);
            }

            schema.position = checked((long)schema.randomAccessStream.Position);

            return countOfReadBytes;
        }

        /// <summary>
        /// If the position lies beyond the buffer's current end, MemoryStream fills the gap with
        /// zero bytes on write.
        /// </summary>
        private async Task ExtendFileAsync(byte[] buffer, int offset, int count)
        {
            //seek to the writing position
            schema.memoryStream.Seek(schema.position - checked((long)schema.randomAccessStream.Size), SeekOrigin.Begin);

            //write the data to the memory stream (not in file)
            await schema.memoryStream.WriteAsync(buffer, offset, count).ConfigureAwait(false);
            // Once the buffer exceeds 1 MiB it is appended to the file to bound memory use.
            if (schema.memoryStream.Length > 1048576)
            {
                await WriteToStreamAsync().ConfigureAwait(false);
            }

            // After a flush the buffer is empty and its position is 0, so the position becomes the
            // new file size; without one, a 100-byte file plus a 10-byte write at 100 gives 110.
            schema.position = Convert.ToInt64(schema.randomAccessStream.Size) + schema.memoryStream.Position;
        }

        private async Task<int> ReadFromMemoryAsync(byte[] buffer, int offset, int count)
        {
            // Maps the logical position into the buffer; a read at the buffer's end returns 0.
            schema.memoryStream.Seek(schema.position - checked((long)schema.randomAccessStream.Size), SeekOrigin.Begin);
            int result = await schema.memoryStream.ReadAsync(buffer, offset, count).ConfigureAwait(false);

            schema.position = checked((long)schema.randomAccessStream.Size) + schema.memoryStream.Position;

            return result;
        }

        /// <summary>
        /// Moving bytes to the file end keeps Length unchanged: a 100-byte file with 30 buffered
        /// bytes becomes a 130-byte file with an empty buffer. The logical position is not changed
        /// here.
        /// </summary>
        private async Task WriteToStreamAsync()
        {
            if (schema.memoryStream.Length == 0)
            {
                return;
            }

            //append the buffered data to the end of the file
            schema.randomAccessStream.Seek(schema.randomAccessStream.Size);
            IBuffer data = schema.memoryStream.ToArray().AsBuffer();
            await schema.randomAccessStream.WriteAsync(data).AsTask().ConfigureAwait(false);

            // Emptying the buffer is needed so the same bytes are not appended again by a later
            // flush.
            schema.memoryStream.SetLength(0);
        }

        #endregion Private Methods

        #region Nested Types

        /// <summary>
        /// Plain holder of a Type reference with no behaviour of its own.
        /// </summary>
        internal sealed class TypeCache
        {
            internal Type Type;

            internal TypeCache()
            {
            }
        }

        /// <summary>
        /// Plain holder of an index name, a uniqueness flag and an IndexStyle value.
        /// </summary>
        internal sealed class IndexDefinition
        {
            internal string Name;
            internal bool Unique;
            internal IndexStyle Style;

            internal IndexDefinition()
            {
            }
        }

        /// <summary>
        /// Plain holder of an IIndex list; the constructor leaves the list null.
        /// </summary>
        internal sealed class IndexList
        {
            internal List<IIndex> indices;

            internal IndexList()
            {
            }
        }

        #endregion Nested Types
    }
}
