/*
 * Scans a folder holding Worker.cs and calc.py once, then sends that one QualityResult through
 * every violation exporter (JSON, CSV, plain text, Excel and HTML) and reads each output back to
 * check the same numbers: six violations from two files. Method summaries of calc.py go through
 * the Excel, CSV and HTML exporters, and the check documentation is exported with no scan at all.
 * Each format is written to a file, to a stream and, where a string form exists, to a string, and
 * every copy must pass the same assertions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using KellermanSoftware.HTMLReports;
using KellermanSoftware.StaticCodeAnalysis;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using TortaliaSoftware.StaticCodeAnalysis;
using Xunit;

namespace Tests.StaticCodeAnalysis
{
    /// <summary>
    /// Jobs 3 and 4: exports of violations and method summaries, and the check documentation.
    /// </summary>
    public class ExportTests : AnalysisTestBase
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so a call such as DisableAllQualityChecks
        /// changes only the test that makes it.
        /// </summary>
        private readonly QualityLogic _logic = new QualityLogic();

        /// <summary>
        /// Worker.cs yields the six C# violations; calc.py yields none but still adds to
        /// NumberOfFiles, which makes the total two.
        /// </summary>
        private QualityResult Scan()
        {
            Write("Worker.cs", CSharpViolations);
            Write("calc.py", MethodSummaryTests.Sources["calc.py"]);
            return _logic.GetQualityViolationsForDirectory(Root);
        }

        /// <summary>
        /// The reader starts at the stream's current position, so a stream export only passes when
        /// it leaves the position at the start; if it were left at the end, this would return an
        /// empty string.
        /// </summary>
        private static string ReadBack(MemoryStream stream)
        {
            return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }

        [Fact]
        public void Json_FileStringAndStreamHoldTheViolations()
        {
            QualityResult result = Scan();
            string path = Path.Combine(Root, "result.json");
            var stream = new MemoryStream();

            _logic.ExportViolationsToJsonFile(result, path);
            _logic.ExportViolationsToJsonStream(result, stream);
            string text = _logic.ExportViolationsToJsonString(result);

            // All three copies must parse to the same content, so the file, stream and string
            // paths cannot drift apart.
            foreach (string json in new[] { File.ReadAllText(path), text, ReadBack(stream) })
            {
                JObject parsed = JObject.Parse(json);
                Assert.Equal(6, parsed["QualityViolations"].Count());
                Assert.Equal(2, (int)parsed["NumberOfFiles"]);
                // A Json.NET indexer returns C# null only for a property that is absent, because
                // an explicit JSON null comes back as a JValue, so QualityCheck must not be
                // written at all.
                Assert.Null(parsed["QualityViolations"][0]["QualityCheck"]);
            }
        }

        [Fact]
        public void CsvAndString_HoldOneLinePerViolation()
        {
            QualityResult result = Scan();
            string path = Path.Combine(Root, "result.csv");
            var stream = new MemoryStream();

            _logic.ExportViolationsToCsvFile(result, path);
            _logic.ExportViolationsToCsvStream(result, stream);
            string csv = _logic.ExportViolationsToCsvString(result);

            foreach (string text in new[] { File.ReadAllText(path), csv, ReadBack(stream) })
            {
                // Splitting on both CRLF and LF accepts either line ending, and dropping empty
                // entries keeps a trailing line break from adding a line.
                string[] lines = text.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                // Seven lines are one header plus the six violations.
                Assert.Equal(7, lines.Length);
                // A byte-order mark is removed first, because a file or stream writer may put one
                // before the header.
                Assert.Equal("Directory,File,Method Signature,Violation,Line Number,Message", lines[0].TrimStart('\uFEFF'));
            }

            string plain = _logic.ExportViolationsToString(result);
            var goTo = result.QualityViolations.Single(o => o.Violation == "Don't use goto");
            // Plain text ends each violation's message with " See line " and its line number.
            Assert.Contains(goTo.Message + " See line " + goTo.LineNumber, plain);
            _logic.DisableAllQualityChecks();
            // With every check disabled, the rescan finds no violations and the plain export is an
            // empty string, not a header.
            Assert.Equal(string.Empty, _logic.ExportViolationsToString(_logic.GetQualityViolationsForDirectory(Root)));
        }

        [Fact]
        public void Excel_FileAndStreamHoldSummaryAndViolationSheets()
        {
            QualityResult result = Scan();
            string path = Path.Combine(Root, "result.xlsx");
            var stream = new MemoryStream();

            _logic.ExportViolationsToExcelFile(result, path);
            _logic.ExportViolationsToExcelStream(result, stream);

            // The stream is read through a copy of its bytes, so its position does not matter
            // here.
            foreach (var package in new[] { new ExcelPackage(new FileInfo(path)), new ExcelPackage(new MemoryStream(stream.ToArray())) })
            {
                using (package)
                {
                    var sheets = package.Workbook.Worksheets;
                    Assert.Equal(new[] { "Summary", "Violation Summary", "Files Analyzed by Extension", "Quality Violations" },
                        sheets.Select(o => o.Name));
                    // EPPlus cells are 1-based: row 6 of the Summary sheet holds the file count in
                    // column A and its value in column B.
                    Assert.Equal("Number of Files", sheets["Summary"].Cells[6, 1].Text);
                    Assert.Equal("2", sheets["Summary"].Cells[6, 2].Text);
                    Assert.Contains("Don't use goto (CSharpMaxGoToStatements set to 0)",
                        Enumerable.Range(2, 6).Select(r => sheets["Violation Summary"].Cells[r, 1].Text));
                    Assert.Equal(".cs", sheets["Files Analyzed by Extension"].Cells[2, 1].Text);
                    // The last used row is 7: one header row and six violations.
                    Assert.Equal(7, sheets["Quality Violations"].Dimension.End.Row);
                }
            }
        }

        [Fact]
        public void Html_FileAndStreamHoldEveryTable()
        {
            QualityResult result = Scan();
            string path = Path.Combine(Root, "result.html");
            var stream = new MemoryStream();

            // Two different templates are used, yet both outputs must contain the same headings
            // and text.
            _logic.ExportViolationsToHtmlReportFile(result, TemplateName.BlackAndBlue, path);
            _logic.ExportViolationsToHtmlReportStream(result, TemplateName.BlueSteel, stream);

            foreach (string html in new[] { File.ReadAllText(path), Encoding.UTF8.GetString(stream.ToArray()) })
            {
                Assert.Contains("Static Code Analysis", html);
                foreach (string heading in new[] { "Summary", "Violation Summary", "Files Analyzed by Extension", "Quality Violations" })
                    Assert.Contains(">" + heading + "<", html);
                Assert.Contains("Method Signature", html);
                Assert.Contains("lock(this) statement detected", html);
            }
        }

        [Fact]
        public void MethodSummary_ExcelCsvAndHtml()
        {
            Write("calc.py", MethodSummaryTests.Sources["calc.py"]);
            List<MethodSummary> summaries = _logic.GetMethodSummaryForDirectory(Root);
            string xlsx = Path.Combine(Root, "methods.xlsx");
            string csvPath = Path.Combine(Root, "methods.csv");
            string html = Path.Combine(Root, "methods.html");
            var excelStream = new MemoryStream();
            var csvStream = new MemoryStream();
            var htmlStream = new MemoryStream();

            _logic.ExportMethodSummaryToExcelFile(summaries, xlsx);
            _logic.ExportMethodSummaryToExcelStream(summaries, excelStream);
            _logic.ExportMethodSummaryToCsvFile(summaries, csvPath);
            _logic.ExportMethodSummaryToCsvStream(summaries, csvStream);
            _logic.ExportMethodSummaryToHtmlReportFile(summaries, TemplateName.BlackAndBlue, html);
            _logic.ExportMethodSummaryToHtmlReportStream(summaries, TemplateName.BlackAndBlue, htmlStream);

            foreach (var package in new[] { new ExcelPackage(new FileInfo(xlsx)), new ExcelPackage(new MemoryStream(excelStream.ToArray())) })
            {
                using (package)
                {
                    var sheet = package.Workbook.Worksheets["Method Summary"];
                    // Three rows: one header, then add and twice; the first data row, in column C,
                    // holds add's signature.
                    Assert.Equal(3, sheet.Dimension.End.Row);
                    Assert.Equal("def add(a, b):", sheet.Cells[2, 3].Text);
                }
            }

            foreach (string csv in new[] { File.ReadAllText(csvPath), ReadBack(csvStream), _logic.ExportMethodSummaryToCsvString(summaries) })
                Assert.Contains("calc.py,def twice(a):,2", csv);

            foreach (string text in new[] { File.ReadAllText(html), Encoding.UTF8.GetString(htmlStream.ToArray()) })
            {
                Assert.Contains(">Method Summary<", text);
                Assert.Contains("def twice(a):", text);
            }
        }

        [Fact]
        public void Documentation_ListsEveryCheck()
        {
            string path = Path.Combine(Root, "checks.html");

            _logic.ExportDocumentation(TemplateName.BlackAndBlue, path);

            string html = File.ReadAllText(path);
            Assert.Contains("Quality Check Options", html);
            foreach (string configName in new[] { "CSharpMaxCyclomaticComplexity", "CMaxCyclomaticComplexity", "CPlusPlusMaxCyclomaticComplexity",
                         "CSharpMaxGoToStatements", "CSharpMaxLockThis", "CSharpMaxRethrow" })
                Assert.Contains(configName, html);
            // Splitting yields one more piece than there are "<tr" occurrences, so this needs nine
            // of them: one first row and eight more.
            Assert.Equal(8, html.Split(new[] { "<tr" }, System.StringSplitOptions.None).Length - 2);
        }
    }
}
