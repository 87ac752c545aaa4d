// 026 stands under two namespaces: the TortaliaSoftware.NameParser files and the KellermanSoftware.NameParser files are one library.
global using KellermanSoftware.NameParser;
global using TortaliaSoftware.NameParser;
