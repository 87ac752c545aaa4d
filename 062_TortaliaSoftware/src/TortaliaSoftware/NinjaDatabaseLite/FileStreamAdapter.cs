/*
 * Wraps one System.IO.FileStream behind IStorageStream, so storage code reads, writes, seeks and
 * measures files through that interface. The file is opened in the constructor, and every member
 * forwards straight to the wrapped stream.
 */
using System;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    internal sealed class FileStreamAdapter : IStorageStream, IDisposable
    {
        private readonly System.IO.FileStream _stream;

        public FileStreamAdapter(string path, System.IO.FileMode fileMode, System.IO.FileAccess fileAccess)
        {
            // The file opens here, so a missing file under FileMode.Open or denied access throws
            // before any adapter exists.
            _stream = new System.IO.FileStream(path, fileMode, fileAccess);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
           // Returns the number of bytes actually read, which can be fewer than count, and 0 at
           // end of file.
           return  _stream.Read(buffer, offset, count);
        }

        public void Flush()
        {
            _stream.Flush();
        }

        public void Close()
        {
            _stream.Close();
        }

        public long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        public void WriteByte(byte value)
        {
            _stream.WriteByte(value);
        }

        public int ReadByte()
        {
            // Returns the byte as 0–255, or -1 at end of file.
            return _stream.ReadByte();
        }

        public long Position
        {
            get { return _stream.Position; }
        }

        public long Length
        {
            get { return _stream.Length; }
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
