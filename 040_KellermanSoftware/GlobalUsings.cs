// The library stands under two namespace names (KellermanSoftware.FileSearchLibrary and
// TortaliaSoftware.FileSearchLibrary): these usings join them, and the empty namespaces below are
// the ones the files name in their usings.
global using KellermanSoftware.FileSearchLibrary;
global using KellermanSoftware.FileSearchLibrary.Extensions;
global using TortaliaSoftware.FileSearchLibrary;
global using TortaliaSoftware.FileSearchLibrary.FileMatching;
global using TortaliaSoftware.FileSearchLibrary.Indexer;
global using TortaliaSoftware.FileSearchLibrary.LocationMatching;
global using TortaliaSoftware.FileSearchLibrary.TextMatching;

namespace KellermanSoftware.FileSearchLibrary.Interfaces { }
namespace KellermanSoftware.FileSearchLibrary.FileMatching { }
namespace KellermanSoftware.FileSearchLibrary.IndexMatching { }
namespace KellermanSoftware.FileSearchLibrary.ReadText { }
