using System.Runtime.CompilerServices;

// The SFTP library (067) builds on this library's transfer types (TransferInfo, DirectoryTransferModes, Compression, Logger, Util ...).
[assembly: InternalsVisibleTo("TortaliaSoftware.NetSFtpLibrary")]
