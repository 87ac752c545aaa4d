// The storages of NinjaDatabaseLite (IsolatedStorageDatabase, ...) stand under TortaliaSoftware.NinjaDatabaseLite;
// this joins them to the KellermanSoftware.NinjaDatabaseLite name the demo uses.
global using TortaliaSoftware.NinjaDatabaseLite;
