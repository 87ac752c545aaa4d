// The shared helpers stand under TortaliaSoftware.Common in some files (HelpCommand, App):
// one namespace with KellermanSoftware.Common. App.cs also names TortaliaSoftware.OrthogonalSecurity,
// which holds nothing it uses.
global using KellermanSoftware.Common;
// CsvWriter stands under TortaliaSoftware.CsvReports, CsvReader under KellermanSoftware.CsvReports: one library.
global using TortaliaSoftware.CsvReports;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace TortaliaSoftware.Common { }
namespace TortaliaSoftware.OrthogonalSecurity { }
