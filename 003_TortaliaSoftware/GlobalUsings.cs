// Classes this library shares with other products of the suite, one copy each:
// the Serializer and Encryption of the serialization library (065),
// the Compression with CompressionType of the FTP library (048),
// the ReflectionHelper compiled in the data access layer (027).
global using Serializer = KellermanSoftware.Serialization.Serializer;
global using Encryption = KellermanSoftware.Serialization.Encryption;
global using Compression = KellermanSoftware.NetFtpLibrary.Compression;
global using CompressionType = KellermanSoftware.NetFtpLibrary.CompressionType;
global using ReflectionHelper = TortaliaSoftware.NetCachingLibrary.DatabaseProviders.ReflectionHelper;
