/*
 * Wraps a MemoryStream behind IStorageStream. Reads, writes and seeks pass straight through, but
 * Length is a cached value: it is taken at construction, refreshed only by Close, and reset to
 * zero by Dispose. Wrapping an empty stream and writing 10 bytes leaves Length at 0 until Close
 * sets it to 10. Close does not close the MemoryStream, so the stream stays usable afterwards.
 */
using System.IO;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    public class MemoryStorageStream : IStorageStream
    {
        private long _length;

        #region IStorageStream Members

        public long Length
        {
            get { return _length; }
        }

        /// <summary>
        /// Test for unit testing only. Windows Phone 7 only allows one reader at a time.
        /// Also allows us to reset the concurrency test.
        /// </summary>
        /// <param name="testing"></param>
        public void SetTesting(bool testing)
        {
            ShutTheHeckUpAboutConcurrency = testing;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            Stream.Write(buffer, offset, count);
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


        public void Close()
        {
            // ToArray copies the buffer up to the stream's length, so the result counts every byte
            // written, whatever the current Position is.
            _length = Stream.ToArray().Length;
        }

        #endregion

        private MemoryStream Stream { get; set; }

        /// <summary>
        /// Only used for unit tests in SILVERLIGHT
        /// </summary>
        public bool ShutTheHeckUpAboutConcurrency { get; set; }

        public MemoryStorageStream(MemoryStream stream)
        {
            Stream = stream;
            _length = Stream.Length;
        }


        public void Dispose()
        {
            // The caller's MemoryStream is disposed along with the wrapper.
            Stream.Dispose();
            _length = 0;
        }
    }
}
