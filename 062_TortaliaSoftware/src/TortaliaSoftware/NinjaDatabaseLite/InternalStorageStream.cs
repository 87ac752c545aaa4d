using System.IO;
using System.IO.IsolatedStorage;


namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Wraps an isolated storage file stream. Length is cached rather than read from the underlying
    /// stream on each call.
    /// </summary>
    public class InternalStorageStream : IStorageStream
    {
        public long Length { get; private set; }
        private IsolatedStorageFileStream IsolatedStream { get; set; } 

        /// <summary>
        /// Test for unit testing only. Windows Phone 7 only allows one reader at a time. 
        /// Also allows us to reset the concurrency test.
        /// </summary>
        /// <param name="testing"></param>
        public void SetTesting(bool testing)
        {
            ShutTheHeckUpAboutConcurrency = testing;
        }

        public void Write(byte[] data, int offset, int count)
        {
            IsolatedStream.Write(data, offset, count);
            // After a write the cached Length becomes the current position, so a write after a
            // backward seek shrinks the reported length even though the file is not truncated.
            Length = IsolatedStream.Position;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return IsolatedStream.Read(buffer, offset, count);
        }

        public void Flush()
        {
            IsolatedStream.Flush();
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return IsolatedStream.Seek(offset, origin);
        }

        public void WriteByte(byte value)
        {
            IsolatedStream.WriteByte(value);
        }

        public int ReadByte()
        {
            return IsolatedStream.ReadByte();
        }


        public long Position
        {
            get { return IsolatedStream.Position; }
        }


        /// <summary>
        /// Close does nothing here. The underlying stream is released only by Dispose, so callers
        /// that only call Close keep the file open.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Indicates whether automatic checking of concurrency should be disabled (for testing). Given that WP7 can only open one file at a time, which doesn't prevent nested keys, this needs to be toggled on and off.
        /// </summary>
        public bool ShutTheHeckUpAboutConcurrency { get; set; }

        /// <summary>
        /// Opens a stream on a file in isolated storage.
        /// </summary>
        /// <param name="isolatedStorageFile"></param>
        /// <param name="filePath"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileAccess"></param>
        /// <param name="isolatedStorageShare"></param>
        public InternalStorageStream(IsolatedStorageFile isolatedStorageFile, string filePath, 
            FileMode fileMode, FileAccess fileAccess, FileShare isolatedStorageShare)
        {
            // The stream receives the store object directly, which lets it be opened inside a
            // using block that disposes the store right after construction.
            IsolatedStream = 
                new IsolatedStorageFileStream(filePath, fileMode, fileAccess, isolatedStorageShare, isolatedStorageFile);

            Length = IsolatedStream.Length;
        }

        public void Dispose()
        {
            IsolatedStream.Dispose();
            // Length is reset to zero after disposal, so a disposed stream reports an empty
            // length.
            Length = 0;
        }
    }
}
