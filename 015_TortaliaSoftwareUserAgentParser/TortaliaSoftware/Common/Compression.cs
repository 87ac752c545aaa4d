using System.IO;
using System.IO.Compression;

namespace TortaliaSoftware.Common
{
    /// <summary>
    /// Stream compression for the model file (GZip): ResourceLogic compresses the serialized model into the file and
    /// decompresses it on reading.
    /// </summary>
    internal class Compression
    {
        /// <summary>
        /// Compress the input stream from its current position into the output stream
        /// </summary>
        public void CompressStream(Stream input, Stream output)
        {
            using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
            {
                input.CopyTo(gzip);
            }
        }

        /// <summary>
        /// Decompress the input stream from its current position into the output stream
        /// </summary>
        public void DecompressStream(Stream input, Stream output)
        {
            using (var gzip = new GZipStream(input, CompressionMode.Decompress, true))
            {
                gzip.CopyTo(output);
            }
        }
    }
}
