using System.IO;
using System.IO.Compression;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Tools for working with compression.  Supports streams, memory streams,
    /// bytes and files for both compression and decompression
    /// </summary>
    internal class Compression
    {

        /// <summary> 
        /// Compresses a series of bytes 
        /// </summary> 
        /// <param name="input">Input</param> 
        /// <returns>Compressed bytes</returns> 
        public byte[] CompressBytes(CompressionType compressionType, byte[] input)
        {
            using (MemoryStream source = new MemoryStream())
            using (MemoryStream destination = new MemoryStream())
            {
                // The input is copied into a stream because the compressors work on streams; a
                // null input throws here.
                source.Write(input, 0, input.Length);
                source.Position = 0;

                // The returned stream is not disposed, but ToArray still works on it and the
                // unused destination is disposed by the using.
                return CompressMemoryStream(compressionType, source).ToArray();
            }
        }

        /// <summary> 
        /// Decompresses a series of bytes 
        /// </summary> 
        /// <param name="input">Input</param> 
        /// <returns>Decompressed bytes</returns> 
        public byte[] DecompressBytes(CompressionType compressionType, byte[] input)
        {
            using (MemoryStream source = new MemoryStream())
            using (MemoryStream destination = new MemoryStream())
            {
                source.Write(input, 0, input.Length);
                source.Position = 0;

                // A corrupt or wrong-format input throws from the decompressor rather than
                // returning partial bytes.
                return DecompressMemoryStream(compressionType, source).ToArray();
            }
        }

        /// <summary> 
        /// Compresses a MemoryStream 
        /// </summary> 
        /// <param name="source">Stream to source from, should be at position 0</param> 
        /// <returns>MemoryStream</returns> 
        public MemoryStream CompressMemoryStream(CompressionType compressionType, MemoryStream source)
        {
            // The position is reset here, so callers need not rewind a stream they just wrote.
            source.Position = 0;
            MemoryStream ms = new MemoryStream();

            CompressStream(compressionType, source, ms);
            // The caller owns the returned stream; it is left open and its position is at the end,
            // not at zero.
            return ms;
        }

        /// <summary> 
        /// Decompresses a MemoryStream 
        /// </summary> 
        /// <param name="source">Stream to source from, should be at position 0</param> 
        /// <returns>MemoryStream</returns> 
        public MemoryStream DecompressMemoryStream(CompressionType compressionType, MemoryStream source)
        {
            source.Position = 0;
            MemoryStream ms = new MemoryStream();

            DecompressStream(compressionType, source, ms);
            return ms;
        }

        /// <summary> 
        /// Compress the source to the destination 
        /// </summary> 
        /// <param name="source">Not compressed data</param> 
        /// <param name="destination">Compressed data</param> 
        public void CompressStream(CompressionType compressionType, Stream source, Stream destination)
        {
            if (compressionType == CompressionType.GZip)
            {
                // Disposing the compressor flushes the final block and trailer; reading the
                // destination before this leaves the data incomplete. It also closes the
                // destination, though a MemoryStream can still be read with ToArray afterwards.
                using (GZipStream gzs = new GZipStream(destination, CompressionMode.Compress))
                {
                    BufferCopy(source, gzs);
                }
            }
            else
            {
                using (DeflateStream defs = new DeflateStream(destination, CompressionMode.Compress))
                {
                    BufferCopy(source, defs);
                }
            }
        }

        /// <summary> 
        /// DeCompress the source 
        /// </summary> 
        /// <param name="source">Compressed data</param> 
        /// <param name="destination">Not compressed data</param> 
        public void DecompressStream(CompressionType compressionType, Stream source, Stream destination)
        {
            if (compressionType == CompressionType.GZip)
            {
                // The source is closed when this block ends, so a caller stream cannot be reused
                // afterwards.
                using (GZipStream gzs = new GZipStream(source, CompressionMode.Decompress))
                {
                    BufferCopy(gzs, destination);
                }
            }
            else
            {
                using (DeflateStream dfs = new DeflateStream(source, CompressionMode.Decompress))
                {
                    BufferCopy(dfs, destination);
                }
            }
        }

        /// <summary> 
        /// Compresses the source file to a destination file 
        /// </summary> 
        /// <param name="inputFilePath">source file</param> 
        /// <param name="outputFilePath">compressed file file</param> 
        public void CompressFile(CompressionType compressionType, string inputFilePath, string outputFilePath)
        {
            using (Stream source = File.OpenRead(inputFilePath))
            {
                // An existing output file is overwritten without warning.
                using (Stream dest = File.Create(outputFilePath))
                {
                    CompressStream(compressionType, source, dest);
                }
            }
        }

        /// <summary> 
        /// Decmopress the source file 
        /// </summary> 
        /// <param name="inputFilePath">Compressed file</param> 
        /// <param name="outputFilePath">Not compressed file</param> 
        public void DecompressFile(CompressionType compressionType, string inputFilePath, string outputFilePath)
        {
            using (Stream source = File.OpenRead(inputFilePath))
            {
                using (Stream dest = File.Create(outputFilePath))
                {
                    DecompressStream(compressionType, source, dest);
                }
            }
        }

        /// <summary> 
        /// Helper function for reading from a stream into another one in 4k packets 
        /// </summary> 
        /// <param name="input">From stream</param> 
        /// <param name="output">To stream</param> 
        private void BufferCopy(Stream input, Stream output)
        {
            byte[] bytes = new byte[4096];
            int n;

            // Read returns zero only at the end of the stream; a short read of fewer than 4096
            // bytes is normal and only n bytes are written.
            while ((n = input.Read(bytes, 0, bytes.Length)) != 0)
            {
                output.Write(bytes, 0, n);
            }
        }
    }
}
