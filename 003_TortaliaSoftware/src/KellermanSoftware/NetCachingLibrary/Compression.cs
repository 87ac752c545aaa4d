namespace KellermanSoftware.NetCachingLibrary
{
    using System.IO;
    using System.IO.Compression;

    /// <summary>
    /// GZip decompressor for memory streams
    /// </summary>
    internal sealed class Compression
    {
        #region Methods

        /// <summary>
        /// Unzips a memory stream
        /// </summary>
        /// <param name="input">Raw compressed memory stream</param>
        /// <returns>Unzipped memory stream</returns>
        public MemoryStream GZipDecompressMemoryStream(MemoryStream input)
        {
            var output = new MemoryStream();
            // The stream is rewound so the whole input is decompressed, even if the caller left it
            // at the end after writing.
            input.Position = 0;

            // Passing true leaves input open after the GZipStream is disposed, so the caller still
            // owns it.
            using (var gZipStream = new GZipStream(input, CompressionMode.Decompress, true))
            {
                var bytesRead = 0;
                var buffer = new byte[10 * 1000];

                // The loop copies 10,000-byte chunks until Read returns 0, which marks the end of
                // the compressed data.
                while ((bytesRead = gZipStream.Read(buffer, 0, 10 * 1000)) != 0)
                {
                    output.Write(buffer, 0, bytesRead);
                }
            }

            // The output is rewound so the caller can read it from the start.
            output.Position = 0;
            return output;
        }
        #endregion
    }
}
