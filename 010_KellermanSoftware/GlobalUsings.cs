// The logic stands under two namespace names (KellermanSoftware.CodeSearcher.Logic and
// TortaliaSoftware.CodeSearcher.Logic), as do the file search library and the common helpers it
// calls: these usings join them. Properties names the one resource class of both trees.
global using KellermanSoftware.CodeSearcher.Logic;
global using KellermanSoftware.FileSearchLibrary;
global using TortaliaSoftware.FileSearchLibrary;
global using KellermanSoftware.Common;
global using TortaliaSoftware.CodeSearcher.Logic;
global using TortaliaSoftware.CodeSearcher.Logic.Views;
global using Properties = KellermanSoftware.CodeSearcher.Logic.Properties;

namespace KellermanSoftware.CodeSearcher.Logic.Views { }
namespace TortaliaSoftware.Common { }
