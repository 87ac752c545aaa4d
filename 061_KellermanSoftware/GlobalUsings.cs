// The product stands under two namespace names (KellermanSoftware.Caching and TortaliaSoftware.Caching)
// and calls the Ninja, licensing and serializer libraries: these usings join the names.
global using KellermanSoftware.NinjaDatabasePro;
global using TortaliaSoftware.Licensing;
global using Encryption = KellermanSoftware.Serialization.Encryption;
