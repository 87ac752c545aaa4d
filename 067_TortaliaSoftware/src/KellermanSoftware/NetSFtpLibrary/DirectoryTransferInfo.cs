/*
 * Groups an FTPFileInfo value with source and destination strings in one value-type record.
 */
using System;
using System.Xml.Serialization;

namespace KellermanSoftware.NetSFtpLibrary
{
    internal struct DirectoryTransferInfo
    {
        public FTPFileInfo info;
        public String dest;
        public String source;
    }
}
