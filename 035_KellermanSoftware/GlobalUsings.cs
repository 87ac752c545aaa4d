// The program stands under two namespace names (KellermanSoftware.CodeSearcher and
// TortaliaSoftware.CodeSearcher), as do its logic, the file search library and the common helpers:
// these usings join them, and the empty namespaces below are the ones the files name in their
// usings. Properties names the one resource class of both trees.
global using KellermanSoftware.CodeSearcher;
global using KellermanSoftware.CodeSearcher.LexerStyles;
global using KellermanSoftware.CodeSearcher.MaintainLists;
global using KellermanSoftware.CodeSearcher.Logic;
global using TortaliaSoftware.CodeSearcher.Logic.Presenters;
global using KellermanSoftware.FileSearchLibrary;
global using KellermanSoftware.Common;
global using KellermanSoftware.Common.Gui;
global using TortaliaSoftware.CodeSearcher.Logic;
global using TortaliaSoftware.CodeSearcher.Logic.Views;
global using TortaliaSoftware.FileSearchLibrary;
global using Properties = KellermanSoftware.CodeSearcher.Properties;

namespace KellermanSoftware.CodeSearcher.Logic.Views { }
namespace TortaliaSoftware.CodeSearcher.LexerStyles { }
namespace TortaliaSoftware.CodeSearcher.MaintainLists { }
namespace TortaliaSoftware.Common { }
namespace TortaliaSoftware.Common.Gui { }
