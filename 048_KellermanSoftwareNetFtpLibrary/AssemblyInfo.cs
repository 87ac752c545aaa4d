using System.Runtime.CompilerServices;

// The SFTP library (067) uses this library's internal types (DirectoryTransferModes, Logger, Compression …) instead of copies
[assembly: InternalsVisibleTo("KellermanSoftware.NetSFtpLibrary")]
[assembly: InternalsVisibleTo("TortaliaSoftware.NetSFtpLibrary")]
