namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    using System.IO;

    /// <summary>
    /// Represents a storage stream
    /// </summary>
    public interface IStorageStream : IDisposable
    {
        /// <summary>
        /// Write a buffer to disk
        /// </summary>
        void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Read a buffer from disk
        /// </summary>
        int Read(byte[] buffer, int offset, int count);

        /// <summary>
        /// Commit changes to disk
        /// </summary>
        void Flush();

        /// <summary>
        /// Seek to a position based on a SeekOrigin
        /// </summary>
        long Seek(long offset, SeekOrigin origin);

        /// <summary>
        /// Write one byte to disk
        /// </summary>
        void WriteByte(byte value);

        /// <summary>
        /// Read one byte from disk
        /// </summary>
        int ReadByte();

        /// <summary>
        /// Location in file
        /// </summary>
        long Position { get; }

        /// <summary>
        /// Size of file in bytes
        /// </summary>
        long Length { get; }

        /// <summary>
        /// Close the handle to the file
        /// </summary>
        void Close();
    }
}
