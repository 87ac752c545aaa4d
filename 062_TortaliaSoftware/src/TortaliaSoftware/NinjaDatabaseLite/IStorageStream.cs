/*
 * Stream contract shared by the file, isolated-storage and memory wrappers, covering reading,
 * writing, seeking, position and length.
 */
using System;
using System.IO;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    public interface IStorageStream : IDisposable
    {
        void Write(byte[] buffer, int offset, int count);
        int Read(byte[] buffer, int offset, int count);
        void Flush();
        long Seek(long offset, SeekOrigin origin);
        void WriteByte(byte value);
        int ReadByte();
        long Position { get; }
        long Length { get; }
        void Close();
    }
}
