#if !WINDOWS_PHONE
using System;
using System.IO;
using System.IO.IsolatedStorage;
using KellermanSoftware.NinjaDatabasePro;
namespace Indexing
{
    /// <summary>
    /// Stream wrapper around IsolatedStorageFileStream
    /// </summary>
    internal sealed class IsolatedStorageStream : IStorageStream
    {
        /// <summary>
        /// IsolatedStorage stream
        /// </summary>
        private IsolatedStorageFileStream _Stream;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">Path</param>
        /// <param name="mode">Mode</param>
        /// <param name="access">Access</param>
        public IsolatedStorageStream(string path, FileMode mode, FileAccess access)
        {            
            IsolatedStorageFile iso = (IsolatedStorageFile)IsolatedStorageFile.GetUserStoreForDomain();
            _Stream = new IsolatedStorageFileStream(path, mode, access, iso);            
        }
        /// <summary>
        /// Write data
        /// </summary>
        /// <param name="buff">Buffer</param>
        /// <param name="off">Offset</param>
        /// <param name="count">Count</param>
        public void Write(byte[] buff, int off, int count) { _Stream.Write(buff, off, count); }
        /// <summary>
        /// Read Data
        /// </summary>
        /// <param name="buff">Buffer</param>
        /// <param name="off">Offset</param>
        /// <param name="count">Count</param>
        public int Read(byte[] buff, int off, int count) { return _Stream.Read(buff, off, count); }
        /// <summary>
        /// Flush the stream
        /// </summary>
        public void Flush() { _Stream.Flush(); }
        /// <summary>
        /// Close the stream
        /// </summary>
        public void Close() { _Stream.Flush(); _Stream.Close(); }
        /// <summary>
        /// Seek positions
        /// </summary>
        /// <param name="offset">Offset</param>
        /// <param name="origin">Origin</param>
        /// <returns></returns>
        public long Seek(long offset, SeekOrigin origin) { return _Stream.Seek(offset, origin); }
        /// <summary>
        /// Write a byte
        /// </summary>
        /// <param name="b">byte</param>
        public void WriteByte(byte b) { _Stream.WriteByte(b); }
        /// <summary>
        /// Read a byte
        /// </summary>
        /// <returns></returns>
        public int ReadByte() { return _Stream.ReadByte(); }
        /// <summary>
        /// Length of the stream
        /// </summary>
        public long Length { get { return _Stream.Length; } }
        /// <summary>
        /// Position of the stream
        /// </summary>
        public long Position { get { return _Stream.Position; } }
        /// <summary>
        /// Dispose of the stream
        /// </summary>
        public void Dispose() { _Stream.Dispose(); }

        /// <summary>
        /// Holds a file stream
        /// </summary>
        internal sealed class FileStreamHolder
        {
            internal FileStream fileStream;
        }

        /// <summary>
        /// Holds a timestamp
        /// </summary>
        internal sealed class TimestampHolder
        {
            internal DateTime timestamp;
        }
    }
}
#endif
