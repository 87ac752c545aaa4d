// Stand-in for the zlib stream API (ZInputStream, ZOutputStream in namespace Zlib) used by the FTP library's
// MODE Z transfers. Called members only; the compression itself is DotNetZip's Ionic.Zlib.ZlibStream.
using System.IO;
using Ionic.Zlib;

namespace Zlib
{
    /// <summary>Reads zlib (RFC 1950) compressed data from a stream and hands back the inflated bytes.</summary>
    public class ZInputStream : ZlibStream
    {
        public ZInputStream(Stream input)
            : base(input, CompressionMode.Decompress, true)
        {
        }

        /// <summary>Reads up to count inflated bytes; returns 0 (not -1) at the end of the data.</summary>
        public int read(byte[] buffer, int offset, int count)
        {
            return Read(buffer, offset, count);
        }
    }

    /// <summary>Writes zlib (RFC 1950) compressed data to a stream.</summary>
    public class ZOutputStream : ZlibStream
    {
        public ZOutputStream(Stream output, int level)
            : base(output, CompressionMode.Compress, (CompressionLevel)level, true)
        {
        }

        /// <summary>Ends the compressed data (writes the zlib trailer); the underlying stream stays open.</summary>
        public void finish()
        {
            Close();
        }
    }
}
