// ErrorWindow.OnlineReport.xaml.cs names the shared helpers under TortaliaSoftware.Common: one namespace with
// KellermanSoftware.Common (the shared Common project), joined here.
global using KellermanSoftware.Common;

namespace TortaliaSoftware.Common { }
