using System;
using System.IO;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An interface that defines the abilities of each of our storage streams
    /// </summary>
    public interface IStorageStream : IDisposable
    {
        /// <summary>
        /// Write data to the stream
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Read data from the stream
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        int Read(byte[] buffer, int offset, int count);
        
        /// <summary>
        /// Forces an update of the actual file
        /// </summary>
        void Flush();

        /// <summary>
        /// Change the current position of the stream
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        long Seek(long offset, SeekOrigin origin);

        /// <summary>
        /// Write a single byte to the stream
        /// </summary>
        /// <param name="value"></param>
        void WriteByte(byte value);

        /// <summary>
        /// Read a single byte from the stream
        /// </summary>
        /// <returns></returns>
        int ReadByte();

        /// <summary>
        /// Returns the current position of the stream
        /// </summary>
        long Position { get; }

        /// <summary>
        /// The length of data in the stream
        /// </summary>
        long Length { get; }

        /// <summary>
        /// Close the stream
        /// </summary>
        void Close();
    }
}
