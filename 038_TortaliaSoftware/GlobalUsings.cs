// The TortaliaSoftware.Common helpers are the suite's KellermanSoftware.Common; the data access
// library's types that the windows name under TortaliaSoftware.NetDataAccessLayer(.Attributes)
// stand under KellermanSoftware.NetDataAccessLayer(.Attributes).
global using KellermanSoftware.Common;
global using KellermanSoftware.Common.Gui;
global using KellermanSoftware.NetDataAccessLayer;
global using KellermanSoftware.NetDataAccessLayer.Attributes;
global using Index = TortaliaSoftware.NetDataAccessLayer.Index;

// Namespaces that the windows name in using directives and take nothing from.
namespace TortaliaSoftware.Common { }
namespace TortaliaSoftware.Common.Gui { }
namespace TortaliaSoftware.ConnectionStringCreatorLogic { }
