/*
 * Serializable record of one remote listing entry: name, size, modification time, permissions, and
 * whether it is a directory or a link with a target name.
 */
using System;

namespace TortaliaSoftware.NetSFtpLibrary
{
    [Serializable()]
    public class FTPFileInfo
    {
        /// <summary>
        /// Defaults make unset strings read as empty rather than null, and Modified reads as
        /// DateTime.MinValue.
        /// </summary>
        public FTPFileInfo()
        {
            SizeInBytes = 0;
            Modified = DateTime.MinValue;
            IsDirectory = false;
            FileName = string.Empty;
            LinkedName = string.Empty;
            Permissions = string.Empty;
            IsLinked = false;
        }

        public string Permissions { get; set; }
        public bool IsLinked { get; set; }
        public string LinkedName { get; set; }
        public string FileName { get; set; }
        public bool IsDirectory { get; set; }
        public DateTime Modified { get; set; }
        public Int64 SizeInBytes { get; set; }

        public override string ToString()
        {
            return FileName;
        }
    }
}
