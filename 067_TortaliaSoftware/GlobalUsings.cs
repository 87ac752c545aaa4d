// The SFTP library builds on the FTP library (048): its transfer types (TransferInfo, FTPFileInfo, DirectoryTransferModes,
// Compression, Logger, Util ...) are used from there, not copied. The helpers stand under KellermanSoftware.Common
// (Util, which the transfer methods call as Common.Util) and KellermanSoftware.EncryptionLibrary (CRC32).
global using KellermanSoftware.NetFtpLibrary;
global using KellermanSoftware.Common;
global using Common = KellermanSoftware.Common;
// The SFTP library's own proxy settings (Interfaces), not the FTP library's of the same names
global using ProxyType = TortaliaSoftware.NetSFtpLibrary.Interfaces.ProxyType;
global using ProxyInfo = TortaliaSoftware.NetSFtpLibrary.Interfaces.ProxyInfo;
