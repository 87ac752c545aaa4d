/*
 * Scans Worker.cs and a C file full of branches through the file, directory and directory-list
 * entry points, and checks the violations with their locations and the totals kept on
 * QualityResult. The remaining tests change logic.Config before scanning: they disable checks, set
 * allowed counts, exclude folders and restrict extensions. The baseline test saves one scan's
 * violations, edits the file and rescans against the saved list. Since every test makes its own
 * QualityLogic, config changes never carry from one test to another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.StaticCodeAnalysis;
using TortaliaSoftware.StaticCodeAnalysis;
using Xunit;

namespace Tests.StaticCodeAnalysis
{
    /// <summary>
    /// Job 1: scans of a file, a directory and several directories, with the checks configured,
    /// disabled, and with a baseline.
    /// </summary>
    public class ScanTests : AnalysisTestBase
    {
        /// <summary>
        /// grade has eight if statements, two of them joined with &amp;&amp; and ||, plus a while
        /// and a for; twice has no branch, so only grade may be flagged.
        /// </summary>
        private const string CCode = @"int grade(int a, int b)
{
    int r = 0;
    if (a > 1) r++;
    if (a > 2) r++;
    if (a > 3) r++;
    if (a > 4) r++;
    if (a > 5) r++;
    if (a > 6) r++;
    if (b > 1 && a > 1) r++;
    if (b > 2 || a > 2) r++;
    while (r > 100) r--;
    for (int i = 0; i < 3; i++) r++;
    return r;
}

int twice(int a)
{
    return a * 2;
}
";

        [Fact]
        public void ScanFile_ReportsEachCSharpCheckOnItsMethod()
        {
            string path = Write("Worker.cs", CSharpViolations);

            QualityResult result = new QualityLogic().GetQualityViolationsForFile(path);

            // ToDictionary throws on a repeated key, so each kind of violation must occur exactly
            // once.
            var byViolation = result.QualityViolations.ToDictionary(o => o.Violation, o => o.MethodSignature);
            Assert.Equal(6, result.QualityViolations.Count);
            Assert.Contains("Jump", byViolation["Don't use goto"]);
            Assert.Contains("LockMe", byViolation["Don't use lock(this)"]);
            Assert.Contains("Later", byViolation["throw new NotImplementedException detected"]);
            Assert.Contains("Fail", byViolation["Don't throw base Exception"]);
            Assert.Contains("Rethrow", byViolation["Rethrow detected"]);
            Assert.Contains("Complex", byViolation["Cyclomatic complexity too high"]);
            Assert.DoesNotContain(result.QualityViolations, o => o.MethodSignature.Contains("Clean"));

            var goTo = result.QualityViolations.Single(o => o.Violation == "Don't use goto");
            Assert.Equal(Root, goTo.Directory);
            Assert.Equal("Worker.cs", goTo.File);
            // The line number is 1-based within the Worker.cs text.
            Assert.Equal(9, goTo.LineNumber);

            Assert.Equal(1, result.NumberOfFiles);
            // Every piece from splitting on '\n' is counted, blank and comment lines included.
            Assert.Equal(CSharpViolations.Split('\n').Length, result.TotalLinesAnalyzedWithCommentsAndBlankLines);
            // Seven methods are counted, though only six are flagged; the Clean method contributes
            // none.
            Assert.Equal(7, result.MethodsAnalyzed);
            // The same 14 is the edge in ConfigValue_IsTheNumberAllowed: a limit of 14 passes it
            // and 13 flags it.
            Assert.Equal(14, result.HighestComplexity);
            Assert.Equal(path, result.MostComplexFile);
        }

        [Fact]
        public void ScanDirectory_ReadsSourceFilesOfSubfoldersOnly()
        {
            Write("Worker.cs", CSharpViolations);
            Write("native/grade.c", CCode);
            Write("native/grade.cpp", CCode);
            Write("readme.txt", "if if if goto");

            QualityResult result = new QualityLogic().GetQualityViolationsForDirectory(Root);

            // readme.txt is not a source extension, so three files remain: Worker.cs plus grade.c
            // and grade.cpp in native.
            Assert.Equal(3, result.NumberOfFiles);
            // The extension keys come back in sorted order.
            Assert.Equal(new[] { ".c", ".cpp", ".cs" }, result.FilesAnalyzedByExtension.Keys.ToArray());
            // Eight is the six from Worker.cs plus one complexity violation for grade in each of
            // the .c and .cpp files.
            Assert.Equal(8, result.QualityViolations.Count);
            Assert.Equal(new[] { "grade.c", "grade.cpp" },
                result.QualityViolations.Where(o => o.Violation == "Cyclomatic complexity too high" && o.File != "Worker.cs")
                    .Select(o => o.File).ToArray());
            // sorted by directory, then file
            Assert.Equal(Root, result.QualityViolations.First().Directory);
            // Eleven is seven C# methods plus grade and twice in each of the two native files.
            Assert.Equal(11, result.MethodsAnalyzed);
        }

        [Fact]
        public void ScanDirectories_ScansEachAndRejectsBadInput()
        {
            string one = Path.Combine(Root, "one");
            string two = Path.Combine(Root, "two");
            Write("one/Worker.cs", CSharpViolations);
            Write("two/grade.c", CCode);
            var logic = new QualityLogic();

            QualityResult result = logic.GetQualityViolationsForDirectories(new List<string> { one, two });

            Assert.Equal(2, result.NumberOfFiles);
            Assert.Equal(7, result.QualityViolations.Count);
            // Top folders are listed in the order they were given.
            Assert.Equal(new[] { one, two }, result.TopFoldersFound);

            Assert.Throws<ArgumentNullException>(() => logic.GetQualityViolationsForDirectories(null));
            Assert.Throws<ArgumentException>(() => logic.GetQualityViolationsForDirectories(new List<string>()));
            Assert.Throws<DirectoryNotFoundException>(() =>
                logic.GetQualityViolationsForDirectories(new List<string> { one, Path.Combine(Root, "none") }));
            Assert.Throws<DirectoryNotFoundException>(() => logic.GetQualityViolationsForDirectory(Path.Combine(Root, "none")));
            Assert.Throws<FileNotFoundException>(() => logic.GetQualityViolationsForFile(Path.Combine(Root, "none.cs")));
            // A file that exists but has an unsupported extension is refused, not treated as
            // having zero methods.
            Assert.Throws<NotSupportedException>(() => logic.GetQualityViolationsForFile(Write("notes.txt", "text")));
        }

        [Fact]
        public void DisabledChecks_ReportNothingButStillCount()
        {
            string path = Write("Worker.cs", CSharpViolations);
            var logic = new QualityLogic();
            logic.DisableAllQualityChecks();

            QualityResult result = logic.GetQualityViolationsForFile(path);

            Assert.Empty(result.QualityViolations);
            // Disabling stops only the reporting: methods and lines are still counted.
            Assert.Equal(7, result.MethodsAnalyzed);
            Assert.True(result.TotalLinesOfCode > 0);

            logic.Config.QualityChecks.Single(o => o.ConfigName == "CSharpMaxGoToStatements").ConfigValue = 0;
            // Assigning one check's ConfigValue is enough to bring that check back, while all the
            // others stay silent.
            Assert.Equal(new[] { "Don't use goto" }, logic.GetQualityViolationsForFile(path).QualityViolations.Select(o => o.Violation));
        }

        [Fact]
        public void ConfigValue_IsTheNumberAllowed()
        {
            string path = Write("Worker.cs", CSharpViolations);
            var logic = new QualityLogic();
            // Worker.cs's single goto is within an allowance of 1, so it is not reported.
            logic.Config.QualityChecks.Single(o => o.ConfigName == "CSharpMaxGoToStatements").ConfigValue = 1;
            logic.Config.QualityChecks.Single(o => o.ConfigName == "CSharpMaxCyclomaticComplexity").ConfigValue = 14;

            var violations = logic.GetQualityViolationsForFile(path).QualityViolations.Select(o => o.Violation).ToList();
            Assert.DoesNotContain("Don't use goto", violations);
            Assert.DoesNotContain("Cyclomatic complexity too high", violations);

            // A violation appears only once complexity is above the value: 14 against 13 is
            // flagged, and 14 against 14 was not.
            logic.Config.QualityChecks.Single(o => o.ConfigName == "CSharpMaxCyclomaticComplexity").ConfigValue = 13;
            Assert.Contains("Cyclomatic complexity too high",
                logic.GetQualityViolationsForFile(path).QualityViolations.Select(o => o.Violation));
        }

        [Fact]
        public void Config_ExclusionsAndTopFoldersShapeTheScan()
        {
            Write("keep/Worker.cs", CSharpViolations);
            Write("skip/Worker.cs", CSharpViolations);
            Write("keep/grade.c", CCode);
            var logic = new QualityLogic();
            // The excluded folder is given by name, and the "*.cs" pattern alone drops
            // keep/grade.c.
            logic.Config.DirectoriesToExclude = new List<string> { "skip" };
            logic.Config.ValidExtensions = new List<string> { "*.cs" };
            logic.Config.IncludeTopFolderListOnReport = true;

            QualityResult result = logic.GetQualityViolationsForDirectory(Root);

            Assert.Equal(1, result.NumberOfFiles);
            Assert.All(result.QualityViolations, o => Assert.Equal(Path.Combine(Root, "keep"), o.Directory));
            // The excluded folder still appears among the top folders when that list is turned on;
            // only the names are compared, sorted, because the order is not fixed.
            Assert.Equal(new[] { "keep", "skip" }, result.TopFoldersFound.Select(Path.GetFileName).OrderBy(o => o));
        }

        [Fact]
        public void Baseline_HidesKnownViolationsAfterTheCodeMoves()
        {
            string path = Write("Worker.cs", CSharpViolations);
            string baselinePath = Path.Combine(Root, "baseline.json");
            var logic = new QualityLogic();
            logic.SaveBaselineViolations(logic.GetQualityViolationsForFile(path).QualityViolations, baselinePath);

            string saved = File.ReadAllText(baselinePath);
            // Line numbers are saved as null and the QualityCheck object is left out, so a
            // baseline does not depend on where the code sits.
            Assert.Contains("\"LineNumber\":null", saved);
            Assert.DoesNotContain("QualityCheck", saved);

            // lines move down and a new violation appears
            Write("Worker.cs", CSharpViolations.Replace("            return a + 1;", "            goto end;\n            end:\n            return a + 1;")
                .Replace("using System;", "using System;\nusing System.IO;\n"));
            List<QualityViolation> baseline = logic.LoadBaselineViolations(baselinePath);
            Assert.Equal(6, baseline.Count);

            QualityResult result = logic.GetQualityViolationsForFile(path, baseline);

            // The moved goto in Jump stays hidden, yet the new one in Clean is reported, so a
            // baseline entry does not cover the same kind of violation in a different method.
            var violation = Assert.Single(result.QualityViolations);
            Assert.Equal("Don't use goto", violation.Violation);
            Assert.Contains("Clean", violation.MethodSignature);
            // totals still count the baselined violations' methods
            Assert.Equal(7, result.MethodsAnalyzed);
        }

        [Fact]
        public void Licence_WrongKeyIsRefused()
        {
            // A wrong licence key fails in the constructor, before any scan can run.
            Assert.ThrowsAny<Exception>(() => new QualityLogic("someone", "not-a-key"));
        }
    }
}
