/*
 * Adapts a MemoryStream to the storage stream interface so a storage engine can read and write
 * without touching disk. Every call forwards directly to the one private stream. The path, mode
 * and access arguments are accepted but never used, so each instance starts empty and its contents
 * are lost on Close or Dispose.
 */
using System;
using System.IO;

using TortaliaSoftware.NinjaDatabasePro;

namespace Caching
{
    /// <summary>
    /// Storage stream that keeps its contents in memory only
    /// </summary>
    internal sealed class MemoryStorageStream : IStorageStream, IDisposable
    {
        private readonly MemoryStream stream;

        /// <summary>
        /// Each construction creates a fresh empty buffer, even for the same path, so data written
        /// through one instance is never visible through another.
        /// </summary>
        public MemoryStorageStream(string path, FileMode fileMode, FileAccess fileAccess)
        {
            stream = new MemoryStream();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }

        public void Flush()
        {
            stream.Flush();
        }

        /// <summary>
        /// After Close, further reads, writes or seeks on the underlying MemoryStream throw
        /// ObjectDisposedException.
        /// </summary>
        public void Close()
        {
            stream.Flush();
            stream.Close();
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return stream.Seek(offset, origin);
        }

        public void WriteByte(byte value)
        {
            stream.WriteByte(value);
        }

        public int ReadByte()
        {
            return stream.ReadByte();
        }

        public long Position
        {
            get
            {
                return stream.Position;
            }
        }

        public long Length
        {
            get
            {
                return stream.Length;
            }
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        internal sealed class StreamState
        {
            internal int BufferedCount;
        }
    }
}
