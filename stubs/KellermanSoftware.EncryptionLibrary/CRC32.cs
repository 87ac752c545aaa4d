// Stand-in for KellermanSoftware.EncryptionLibrary.CRC32 (an outside library not in this code base), used by the FTP
// library to compare files and to compute a local file's CRC for XCRC. Called members only; Crc32.NET does the work.
using System.IO;
using Force.Crc32;

namespace KellermanSoftware.EncryptionLibrary
{
    /// <summary>CRC-32 (IEEE 802.3, as zip and XCRC use it) of files.</summary>
    public class CRC32
    {
        /// <summary>The CRC-32 of a file's contents.</summary>
        public static uint GetFileCRC32(string path)
        {
            uint crc = 0;
            byte[] buffer = new byte[81920];
            using (FileStream stream = File.OpenRead(path))
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    crc = Crc32Algorithm.Append(crc, buffer, 0, read);
            }
            return crc;
        }

        /// <summary>True when the two files have the same CRC-32.</summary>
        public bool CrcEqual(string file1, string file2)
        {
            return GetFileCRC32(file1) == GetFileCRC32(file2);
        }
    }
}
