// The program stands under two namespace names (TortaliaSoftware.DatabaseSearcher for the window and
// its entities, KellermanSoftware.DatabaseSearcher.Logic for the logic), as do the common helpers,
// the licensing, data access and connection dialog libraries: these usings join them, and the empty
// namespaces below are the ones the files name in their usings.
global using KellermanSoftware.Common;
global using KellermanSoftware.Common.Gui;
global using KellermanSoftware.Licensing;
global using KellermanSoftware.NetDataAccessLayer;
global using KellermanSoftware.NetDataAccessLayer.Providers;
global using TortaliaSoftware.NetDataAccessLayer;
global using KellermanSoftware.DatabaseSearcher.Logic;
global using TortaliaSoftware.DatabaseSearcher.Entities;
global using TortaliaSoftware.NetCodeGenerator.Logic.Models;
global using Util = TortaliaSoftware.DatabaseSearcher.Logic.Util;

namespace TortaliaSoftware.Common { }
namespace TortaliaSoftware.Common.Gui { }
namespace KellermanSoftware.DatabaseSearcher.Entities { }
