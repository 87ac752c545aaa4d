// The library stands under two namespace names (KellermanSoftware.StaticCodeAnalysis and
// TortaliaSoftware.StaticCodeAnalysis): these usings join them. The report libraries it uses are
// built under their KellermanSoftware names; the empty namespaces below are the Tortalia names the
// files name in their usings.
global using KellermanSoftware.Common;
global using KellermanSoftware.FileSearchLibrary;
global using KellermanSoftware.HtmlReports;
global using KellermanSoftware.HTMLReports;
global using KellermanSoftware.StaticCodeAnalysis;
global using KellermanSoftware.StaticCodeAnalysis.FileModel;
global using KellermanSoftware.StaticCodeAnalysis.Languages;
global using KellermanSoftware.StaticCodeAnalysis.QualityChecks;
global using TortaliaSoftware.StaticCodeAnalysis;
global using TortaliaSoftware.StaticCodeAnalysis.Languages;
global using TortaliaSoftware.StaticCodeAnalysis.QualityChecks;

namespace TortaliaSoftware.HtmlReports { }
namespace TortaliaSoftware.HTMLReports { }
namespace TortaliaSoftware.File_Search_Library { }
