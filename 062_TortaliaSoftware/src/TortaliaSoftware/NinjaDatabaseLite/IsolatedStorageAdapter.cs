using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// A stream on a file of the user's isolated store, as IsolatedStorageDatabase opens them. The store is
    /// the user store of this assembly (the application store is not at hand outside the phone).
    /// </summary>
    internal sealed class IsolatedStorageAdapter : IStorageStream, IDisposable
    {
        private readonly IsolatedStorageFile _store;
        private readonly IsolatedStorageFileStream _stream;

        public IsolatedStorageAdapter(string path, FileMode fileMode, FileAccess fileAccess)
            : this(path, fileMode, fileAccess, fileAccess == FileAccess.Read ? FileShare.Read : FileShare.None)
        {
        }

        public IsolatedStorageAdapter(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            _store = GetIsolatedStorageFile();
            _stream = new IsolatedStorageFileStream(path, fileMode, fileAccess, fileShare, _store);
        }

        /// <summary>
        /// The isolated store the database files live in
        /// </summary>
        public static IsolatedStorageFile GetIsolatedStorageFile()
        {
            return IsolatedStorageFile.GetUserStoreForAssembly();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        public void Flush()
        {
            _stream.Flush();
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        public void WriteByte(byte value)
        {
            _stream.WriteByte(value);
        }

        public int ReadByte()
        {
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

        public void Close()
        {
            _stream.Close();
        }

        public void Dispose()
        {
            _stream.Dispose();
            _store.Dispose();
        }
    }
}
