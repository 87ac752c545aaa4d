// The library stands under two namespace names: NinjaDb under KellermanSoftware.NinjaDatabaseLite, the storages
// under TortaliaSoftware.NinjaDatabaseLite; these usings join the two names, and reach the one shared
// SilverlightLicensing (TortaliaSoftware.Licensing, common/KellermanSoftware.Licensing).
global using KellermanSoftware.NinjaDatabaseLite;
global using TortaliaSoftware.NinjaDatabaseLite;
global using TortaliaSoftware.Licensing;
// TortaliaSoftware.Serialization's public classes are built under KellermanSoftware.Serialization (065); the
// alias picks the serializer's Encryption over the licensing one that `using KellermanSoftware.Licensing` also shows.
global using KellermanSoftware.Serialization;
global using Encryption = KellermanSoftware.Serialization.Encryption;
