// K and T NinjaWinRTDatabase are one library under two names: the T names in 064 are rewritten to K;
// namespaces named only in usings are declared here, empty
global using KellermanSoftware.Caching;
global using KellermanSoftware.SerializationWinRT;
global using TortaliaSoftware.SerializationWinRT;

namespace KellermanSoftware.NinjaWinRTDatabase.Compression { }
namespace KellermanSoftware.NinjaWinRTDatabase.Exceptions { }
namespace KellermanSoftware.NinjaWinRTDatabase.Interfaces { }
namespace KellermanSoftware.WindowsPhoneSerialization { }
namespace Windows.ApplicationModel.Core { }
namespace Windows.Phone.Storage.SharedAccess { }
namespace Windows.UI.Core { }
namespace KellermanSoftware.NinjaWinRTDatabase.ExtensionMethods { }
namespace KellermanSoftware.NinjaWinRTDatabase.Properties { }
namespace KellermanSoftware.NinjaWinRTDatabase.Queries { }
namespace Windows.Storage.FileProperties { }
namespace Windows.Storage.Search { }
