using System.ComponentModel;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Compression types supported for Upload and Download)
    /// </summary>
    public enum CompressionType
    {
        /// <summary>
        /// Used for downloading or uploading GZip files
        /// http://en.wikipedia.org/wiki/Gzip
        /// </summary>
        [Description("GZip")]
        GZip = 0,

        /// <summary>
        /// Used for downloading or uploading deflated files (deflate preceded by 2 bytes of header and 4 bytes of checksum)
        /// PHP and Python's zlib.decompress are can compress/decompress these files.
        /// http://en.wikipedia.org/wiki/DEFLATE
        /// </summary>
        [Description("Deflate")]
        Deflate = 1,
    }
}
