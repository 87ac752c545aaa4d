using System;
using System.IO;
using KellermanSoftware.HTMLReports;
using KellermanSoftware.StaticCodeAnalysis;
using TortaliaSoftware.StaticCodeAnalysis;

namespace Examples
{
    /// <summary>
    /// analysis [folder]: scans the source files of a folder (the current one by default), prints
    /// the violations and the method count, and writes JSON, CSV, Excel and HTML reports to the
    /// temp folder.
    /// </summary>
    internal static class AnalysisExample
    {
        public static void Run(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
            var logic = new QualityLogic();

            QualityResult result = logic.GetQualityViolationsForDirectory(folder);
            Console.WriteLine("Files: " + result.NumberOfFiles + ", lines of code: " + result.TotalLinesOfCode
                              + ", methods: " + result.MethodsAnalyzed + ", violations: " + result.TotalQualityViolations);
            Console.Write(logic.ExportViolationsToString(result));

            var summaries = logic.GetMethodSummaryForDirectory(folder);
            Console.WriteLine("Method summaries: " + summaries.Count);

            string baseName = Path.Combine(Path.GetTempPath(), "analysis");
            logic.ExportViolationsToJsonFile(result, baseName + ".json");
            logic.ExportViolationsToCsvFile(result, baseName + ".csv");
            logic.ExportViolationsToExcelFile(result, baseName + ".xlsx");
            logic.ExportViolationsToHtmlReportFile(result, TemplateName.BlackAndBlue, baseName + ".html");
            logic.ExportMethodSummaryToHtmlReportFile(summaries, TemplateName.BlackAndBlue, baseName + "-methods.html");
            logic.ExportDocumentation(TemplateName.BlackAndBlue, baseName + "-checks.html");
            Console.WriteLine("Reports written to " + baseName + ".{json,csv,xlsx,html}, -methods.html, -checks.html");
        }
    }
}
