// The library stands under two namespace names (KellermanSoftware.Serialization and
// TortaliaSoftware.Serialization): the public classes are built once under KellermanSoftware.Serialization,
// these usings join the two names.
global using KellermanSoftware.Serialization;
global using TortaliaSoftware.Serialization;
