using KellermanSoftware.ExcelReports;
using KellermanSoftware.FileSearchLibrary;
using KellermanSoftware.HtmlReports;
using TortaliaSoftware.CsvReports;

namespace TortaliaSoftware.StaticCodeAnalysis
{
    /// <summary>
    /// Supplies instances of the libraries the analysis uses. Each one checks its own license;
    /// an empty user name and key run each library's trial.
    /// </summary>
    internal static class LibraryFactory
    {
        private static readonly string USERNAME = string.Empty;
        private static readonly string LICENSE = string.Empty;

        public static FileSearchLogic GetFileSearchLogic()
        {
            // Every call makes a new instance; callers do not share one.
            return new FileSearchLogic(USERNAME, LICENSE);
        }

        public static CsvWriter GetCsvWriter()
        {
            return new CsvWriter(USERNAME, LICENSE);
        }

        public static ExcelReportsGenerator GetExcelReportsGenerator()
        {
            return new ExcelReportsGenerator(USERNAME, LICENSE);
        }

        public static HtmlReportsGenerator GetHtmlReportsGenerator()
        {
            return new HtmlReportsGenerator(USERNAME, LICENSE);
        }
    }
}
