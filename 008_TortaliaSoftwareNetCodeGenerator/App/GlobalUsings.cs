// The program stands under two namespace names (TortaliaSoftware.NetCodeGenerator in 008 and
// KellermanSoftware.NetCodeGenerator in 047), as do the common helpers, the CSV and data access
// libraries: these usings join them, and the empty namespaces below are the ones the files name in
// their usings. CodeStyleLogic is the Code Searcher's (035), the same code as 047's copy.
global using KellermanSoftware.Common;
global using KellermanSoftware.Common.Gui;
global using KellermanSoftware.CsvReports;
global using KellermanSoftware.NetDataAccessLayer;
global using KellermanSoftware.NetDataAccessLayer.Providers;
global using TortaliaSoftware.NetDataAccessLayer;
global using TortaliaSoftware.NetCodeGenerator.Logic;
global using TortaliaSoftware.NetCodeGenerator.Logic.Models;
global using TortaliaSoftware.NetCodeGenerator.Logic.Presenters;
global using TortaliaSoftware.NetCodeGenerator.Logic.Views;
global using TortaliaSoftware.NetCodeGenerator.Properties;
global using KellermanSoftware.NetCodeGenerator;
global using CodeStyleLogic = TortaliaSoftware.CodeSearcher.CodeStyleLogic;

namespace TortaliaSoftware.Common { }
namespace TortaliaSoftware.Common.Gui { }
namespace TortaliaSoftware.NetCodeGenerator.Logic.Utility { }
namespace KellermanSoftware.NetCodeGenerator.Properties { }
namespace KellermanSoftware.NetCodeGenerator.Logic.Models { }
namespace KellermanSoftware.NetCodeGenerator.Logic.Presenters { }
namespace KellermanSoftware.NetCodeGenerator.Logic.Views { }
