using System;
using System.IO;
using TortaliaSoftware.NinjaDatabasePro;

namespace App.Indexing
{
    /// <summary>
    /// This class passes each IStorageStream call straight through to a single FileStream that it
    /// owns.
    /// </summary>
    internal sealed class FileStreamWrapper : IStorageStream, IDisposable
    {
        private readonly FileStream _fileStream;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileStreamWrapper"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="fileAccess">The file access.</param>
        public FileStreamWrapper(string path, FileMode mode, FileAccess fileAccess)
        {
            // The FileStream constructor throws if the mode and access cannot be met, for example
            // opening a missing file with FileMode.Open.
            _fileStream = new FileStream(path, mode, fileAccess);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        public void Write(byte[] value, int offset, int count)
        {
            _fileStream.Write(value, offset, count);
        }

        /// <summary>
        /// Reads the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        public int Read(byte[] value, int offset, int count)
        {
            // As with any FileStream read, this can return fewer than count bytes, and it returns
            // zero at end of file.
            return _fileStream.Read(value, offset, count);
        }

        /// <summary>
        /// Flushes this instance.
        /// </summary>
        public void Flush()
        {
            _fileStream.Flush();
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Buffered writes are flushed first so they reach the file before the handle is
            // closed.
            _fileStream.Flush();
            _fileStream.Close();
        }

        /// <summary>
        /// Seeks the specified origin.
        /// </summary>
        /// <param name="origin">The origin.</param>
        public long Seek(long offset, SeekOrigin origin)
        {
            // The return value is the new absolute position after the seek.
            return _fileStream.Seek(offset, origin);
        }

        /// <summary>
        /// Writes the byte.
        /// </summary>
        /// <param name="value">The value.</param>
        public void WriteByte(byte value)
        {
            _fileStream.WriteByte(value);
        }

        /// <summary>
        /// Reads the byte.
        /// </summary>
        public int ReadByte()
        {
            // Returns -1 at end of file, which is why the return type is int and not byte.
            return _fileStream.ReadByte();
        }

        #endregion

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        public long Position
        {
            get
            {
                return _fileStream.Position;
            }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public long Length
        {
            get
            {
                return _fileStream.Length;
            }
        }

        /// <summary>
        /// Disposes the underlying file stream
        /// </summary>
        public void Dispose()
        {
            // Dispose releases the handle without the explicit flush that Close does.
            _fileStream.Dispose();
        }
    }
}
