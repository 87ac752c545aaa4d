// Stand-in for lz4net's LZ4.LZ4Stream (not served): the members the file search index calls,
// handing the LZ4 frame work on to K4os.Compression.LZ4.Streams.
using System;
using System.IO;
using K4os.Compression.LZ4.Streams;

namespace LZ4
{
    /// <summary>Direction of an <see cref="LZ4Stream"/>.</summary>
    public enum LZ4StreamMode
    {
        Compress,
        Decompress
    }

    /// <summary>Options of an <see cref="LZ4Stream"/>.</summary>
    [Flags]
    public enum LZ4StreamFlags
    {
        None = 0
    }

    /// <summary>
    /// Compresses what is written to it into the inner stream, or decompresses what is read from
    /// it out of the inner stream; disposing it closes the inner stream.
    /// </summary>
    public class LZ4Stream : Stream
    {
        private readonly Stream _stream;

        public LZ4Stream(Stream innerStream, LZ4StreamMode compressionMode, LZ4StreamFlags compressionFlags = LZ4StreamFlags.None, int blockSize = 1024 * 1024)
        {
            if (innerStream == null)
            {
                throw new ArgumentNullException(nameof(innerStream));
            }

            _stream = compressionMode == LZ4StreamMode.Compress
                ? (Stream)K4os.Compression.LZ4.Streams.LZ4Stream.Encode(innerStream, new LZ4EncoderSettings { BlockSize = blockSize })
                : K4os.Compression.LZ4.Streams.LZ4Stream.Decode(innerStream);
        }

        public override bool CanRead => _stream.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => _stream.CanWrite;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush() => _stream.Flush();
        public override int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
