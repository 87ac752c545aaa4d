using System.IO;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Adapts any Stream to IStorageStream and takes ownership of it, since Dispose disposes the
    /// wrapped stream.
    /// </summary>
    public class IOStorageStream : IStorageStream
    {
        public long Length { get; private set; }

        private Stream Stream { get; set; }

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
            Stream.Write(data, offset, count);
            // Like the phone stream, Length follows the position after each write, so it can drop
            // after a backward seek.
            Length = Stream.Position;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return Stream.Read(buffer, offset, count);
        }

        public void Flush()
        {
            Stream.Flush();
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return Stream.Seek(offset, origin);
        }

        public void WriteByte(byte value)
        {
            Stream.WriteByte(value);
        }

        public int ReadByte()
        {
            return Stream.ReadByte();
        }


        public long Position
        {
            get { return Stream.Position; }
        }


        /// <summary>
        /// Close does nothing. Only Dispose releases the wrapped stream.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Indicates whether automatic checking of concurrency should be disabled (for testing). 
        /// Given that WP7 can only open one file at a time, which doesn't prevent nested keys, 
        /// this needs to be toggled on and off.
        /// </summary>
        public bool ShutTheHeckUpAboutConcurrency { get; set; }

        public IOStorageStream(Stream stream)
        {
            Stream = stream; 
            // This reads Stream.Length, which throws for streams that cannot seek.
            Length = Stream.Length;
        }

        public void Dispose()
        {
            Stream.Dispose();
            Length = 0;
        }
    }
}
