/*
 * Tests the test generator on C# and VB source text written into a fresh temporary directory for
 * each test. The fixtures carry method-like text inside comments, strings and operators to check
 * what the parser treats as a member. Each test builds a TestGenerator through one helper and then
 * checks the generated files, result lists, progress callbacks and messages. The file tests cover
 * how project files expand into source files, backups, merging into existing tests, one output per
 * class, the trial cap, warnings, in-memory generation and generated project files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.NUnitTestGenerator_Library;
using Xunit;

namespace Tests.NUnitTestGenerator
{
    /// <summary>
    /// The generator's jobs on C# and VB sources written by the tests (CRLF lines, as the parser reads them).
    /// </summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// The fixture includes a method signature after a line comment, one inside a block comment
        /// and one inside a string literal, plus an internal static method, a ref parameter and a +
        /// operator, so the tests can check which text the parser treats as a member.
        /// </summary>
        internal const string CSharpSource =
            "using System.Text;\r\n" +
            "\r\n" +
            "namespace Acme.Billing\r\n" +
            "{\r\n" +
            "    /// <summary>\r\n" +
            "    /// Sums invoices.\r\n" +
            "    /// </summary>\r\n" +
            "    public class CustMgr\r\n" +
            "    {\r\n" +
            "        private int _count = 0;\r\n" +
            "\r\n" +
            "        /// <summary>\r\n" +
            "        /// Adds two numbers.\r\n" +
            "        /// </summary>\r\n" +
            "        public int Add(int a, int b)\r\n" +
            "        {\r\n" +
            "            if (a > 0) { return a + b; }\r\n" +
            "            return b; // public int NotAMethod(int c)\r\n" +
            "        }\r\n" +
            "\r\n" +
            "        /* public void Commented(int x) { } */\r\n" +
            "        public void Reset(ref string reason)\r\n" +
            "        {\r\n" +
            "            _count = 0;\r\n" +
            "        }\r\n" +
            "\r\n" +
            "        internal static string Hidden() { return \"public void InString() { }\"; }\r\n" +
            "\r\n" +
            "        public static CustMgr operator +(CustMgr x, CustMgr y) { return x; }\r\n" +
            "    }\r\n" +
            "}\r\n";

        /// <summary>
        /// The VB fixture has an auto property, an indexed ReadOnly property, a Function with a
        /// branch, an empty Sub and a Shared operator.
        /// </summary>
        internal const string VbSource =
            "Imports System.Text\r\n" +
            "\r\n" +
            "Namespace Acme.Billing\r\n" +
            "    Public Class Ledger\r\n" +
            "        Public Property Total As Decimal\r\n" +
            "        Public ReadOnly Property Item(ByVal index As Integer) As String\r\n" +
            "            Get\r\n" +
            "                Return \"x\"\r\n" +
            "            End Get\r\n" +
            "        End Property\r\n" +
            "        Public Function Sum(ByVal a As Integer, ByVal b As Integer) As Integer\r\n" +
            "            If a > 0 Then\r\n" +
            "                Return a + b\r\n" +
            "            End If\r\n" +
            "            Return b\r\n" +
            "        End Function\r\n" +
            "        Public Sub Clear()\r\n" +
            "        End Sub\r\n" +
            "        Public Shared Operator -(ByVal x As Ledger, ByVal y As Ledger) As Ledger\r\n" +
            "            Return x\r\n" +
            "        End Operator\r\n" +
            "    End Class\r\n" +
            "End Namespace\r\n";

        /// <summary>
        /// A GUID in "N" format keeps each test instance's directory distinct; xUnit creates a new
        /// instance for each test, so each test gets its own directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "nunitgen-" + Guid.NewGuid().ToString("N"));

        public LibraryTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Deletes recursively, removing every source and output file the test wrote.
            Directory.Delete(_dir, true);
        }

        internal static string Template(string name)
        {
            // Templates are looked up in a Templates folder under the test binaries' directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", name);
        }

        /// <summary>
        /// Only trial mode, project generation, overwriting and internal processing vary between
        /// tests; the other constructor arguments stay fixed, including "Test", "_" and camel
        /// casing.
        /// </summary>
        private static TestGenerator Generator(bool isTrialMode = true, bool generateProject = false, bool overwrite = false, bool processInternal = false)
        {
            return new TestGenerator(isTrialMode, false, null, "Test", "_", Casing.Camel, generateProject, processInternal, false, false, overwrite);
        }

        /// <summary>
        /// Creates any subfolder in the name first, so paths like "Lib/Lib.csproj" can be written
        /// directly.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void GetSourceFiles_ExpandsProjectsIntoTheirSourceFiles()
        {
            string ns = "http://schemas.microsoft.com/developer/msbuild/2003";
            // Only Compile items with a .cs extension are expected back: Res.resx is a Compile
            // item and C.cs is a None item, and both are left out.
            string csproj = Write("Lib/Lib.csproj", "<Project xmlns=\"" + ns + "\"><ItemGroup><Compile Include=\"A.cs\" /><Compile Include=\"Sub\\B.cs\" />" +
                "<Compile Include=\"Res.resx\" /><None Include=\"C.cs\" /></ItemGroup></Project>");
            // This project has no MSBuild namespace and still has its Compile item read.
            string vbproj = Write("VbLib/VbLib.vbproj", "<Project><ItemGroup><Compile Include=\"M.vb\" /></ItemGroup></Project>");
            string single = Write("Single.vb", VbSource);

            List<string> files = Generator().GetSourceFiles(new[] { csproj, vbproj, single });

            // Included paths are joined to the project file's folder as written, so "Sub\\B.cs"
            // keeps its backslash; a plain source file is passed through unchanged, after the
            // project entries.
            Assert.Equal(new[]
            {
                Path.Combine(_dir, "Lib", "A.cs"), Path.Combine(_dir, "Lib", "Sub\\B.cs"),
                Path.Combine(_dir, "VbLib", "M.vb"), single
            }, files);
            // A file that is neither a project nor a supported source file makes GetSourceFiles
            // throw ApplicationException.
            Assert.Throws<ApplicationException>(() => Generator().GetSourceFiles(new[] { Write("notes.txt", "x") }));
        }

        [Fact]
        public void GenerateTests_WritesFilesBacksUpOldOnesAndReportsProgress()
        {
            string source = Write("CustMgr.cs", CSharpSource);
            string outDir = Path.Combine(_dir, "Out");
            Directory.CreateDirectory(outDir);
            int processed = 0;

            // The callback is invoked once per processed source file, so processed counts files,
            // not test classes.
            GenerationResult result = Generator(overwrite: true).GenerateTests(new[] { source }, Template("NUnit.cs"), outDir, () => processed++);

            string testFile = Path.Combine(outDir, "CustMgrTest.cs");
            // The output file is named after the class plus "Test.cs", in the output folder.
            Assert.Equal(new[] { testFile }, result.ResultFiles);
            Assert.Equal(1, processed);
            string text = File.ReadAllText(testFile);
            Assert.Contains("public class CustMgrTest", text);
            Assert.Contains("using System.Text;", text);
            // Camel casing with the "_" prefix turns the class name into the field _custMgr, and
            // the non-void method's result is stored in a variable of its return type.
            Assert.Contains("int results = _custMgr.Add(a, b);", text);
            Assert.Contains("_custMgr.Reset(ref reason);", text);
            Assert.DoesNotContain("$", text);
            Assert.DoesNotContain("BeginHelp", text);
            // The first run finds no existing test file, so no Backup copy is made.
            Assert.False(File.Exists(Path.Combine(outDir, "Backup", "CustMgrTest.cs")));

            File.WriteAllText(testFile, "old");
            Generator(overwrite: true).GenerateTests(new[] { source }, Template("NUnit.cs"), outDir);
            // When a test file already exists and overwrite is set, its old content is moved to a
            // Backup subfolder, and the regenerated file matches the first run's output.
            Assert.Equal("old", File.ReadAllText(Path.Combine(outDir, "Backup", "CustMgrTest.cs")));
            Assert.Equal(text, File.ReadAllText(testFile));
        }

        [Fact]
        public void GenerateTests_KeepsTheUserTextAndAddsOnlyNewTestsWhenNotOverwriting()
        {
            string source = Write("CustMgr.cs", CSharpSource);
            string outDir = Path.Combine(_dir, "Out");
            Directory.CreateDirectory(outDir);
            // The default overwrite of false makes this run and the second one merge into the
            // existing file instead of replacing it.
            Generator().GenerateTests(new[] { source }, Template("NUnit.cs"), outDir);
            string testFile = Path.Combine(outDir, "CustMgrTest.cs");
            // The user's edit replaces a generated arrange line, so its survival shows the merge
            // keeps existing text.
            File.WriteAllText(testFile, File.ReadAllText(testFile).Replace("int a = 0;", "int a = 42; // mine"));

            // a new method in the source gets its test; the edited test stays as the user left it
            File.WriteAllText(source, CSharpSource.Replace("        public void Reset(", "        public long Twice(long x)\r\n        {\r\n            return x * 2;\r\n        }\r\n\r\n        public void Reset("));
            Generator().GenerateTests(new[] { source }, Template("NUnit.cs"), outDir);

            string text = File.ReadAllText(testFile);
            Assert.Contains("int a = 42; // mine", text);
            Assert.Contains("public void TwiceTest()", text);
            Assert.Contains("long results = _custMgr.Twice(x);", text);
            // Exactly one AddTest means a test that already exists is not generated again.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, "public void AddTest\\(\\)").Cast<object>());
        }

        [Fact]
        public void GenerateTests_WritesOneTestClassPerPublicClassOfAFile()
        {
            // One file holds two public classes, plus an internal method that the default
            // processInternal of false excludes.
            string source = Write("Billing.cs", "namespace Acme.Billing\r\n{\r\n    public class Calculator\r\n    {\r\n" +
                "        public int Total { get; set; }\r\n\r\n        public int Add(int a, int b)\r\n        {\r\n            return a + b;\r\n        }\r\n\r\n" +
                "        internal void Hidden()\r\n        {\r\n        }\r\n    }\r\n\r\n    public class Printer\r\n    {\r\n" +
                "        public void PrintLine(string text)\r\n        {\r\n        }\r\n    }\r\n}\r\n");

            GenerationResult result = Generator().GenerateTests(new[] { source }, Template("NUnit.cs"), _dir);

            // One test file per public class, listed in source order.
            Assert.Equal(new[] { "CalculatorTest.cs", "PrinterTest.cs" }, result.ResultFiles.Select(Path.GetFileName));
            string calculator = File.ReadAllText(Path.Combine(_dir, "CalculatorTest.cs"));
            string printer = File.ReadAllText(Path.Combine(_dir, "PrinterTest.cs"));
            // The test namespace is the source namespace with ".Tests" appended, for each class in
            // the file.
            Assert.Contains("namespace Acme.Billing.Tests", calculator);
            Assert.Contains("Tests of Calculator:", calculator);
            Assert.Contains("int results = _calculator.Add(a, b);", calculator);
            Assert.Contains("namespace Acme.Billing.Tests", printer);
            Assert.Contains("public class PrinterTest", printer);
            Assert.Contains("_printer.PrintLine(text);", printer);
        }

        [Fact]
        public void GenerateTests_TrialModeStopsAfterTwentyFiles()
        {
            // 21 copies of the fixture, each with a distinct class name, exceed the trial limit by
            // one.
            var sources = Enumerable.Range(1, 21).Select(i => Write("C" + i + ".cs", CSharpSource.Replace("CustMgr", "Calc" + i))).ToList();
            string outDir = Path.Combine(_dir, "Out");
            Directory.CreateDirectory(outDir);
            int processed = 0;

            GenerationResult trial = Generator().GenerateTests(sources, Template("NUnit.cs"), outDir, () => processed++);

            // In trial mode, processing stops after 20 files, so the 21st gets no callback and no
            // output.
            Assert.Equal(20, processed);
            Assert.Equal(20, trial.ResultFiles.Count());
            GenerationMessage message = Assert.Single(trial.Messages);
            Assert.Equal(MessageType.Information, message.Type);
            // The stop is reported as a single Information message, not as an error.
            Assert.Contains("20 files", message.Message);
        }

        [Fact]
        public void GenerateTests_WarnsOfSkippedFilesAndFailsOnAMissingTemplate()
        {
            // A file with only a comment has no class, so it produces a warning naming the file
            // instead of a test file.
            string empty = Write("Empty.cs", "// nothing here\r\n");
            GenerationResult result = Generator().GenerateTests(new[] { empty }, Template("NUnit.cs"), _dir);

            GenerationMessage message = Assert.Single(result.Messages);
            Assert.Equal(MessageType.Warning, message.Type);
            Assert.Contains("Empty.cs", message.Message);
            // A template path that does not exist makes the generator throw ApplicationException.
            Assert.Throws<ApplicationException>(() => Generator().GenerateTests(new[] { empty }, Path.Combine(_dir, "none.cs"), _dir));
        }

        [Fact]
        public void GenerateTests_InMemoryFromCSharpAndVbText()
        {
            // This overload takes source and template text and returns the generated text, with no
            // files written.
            string csharp = Generator().GenerateTests(CSharpSource, File.ReadAllText(Template("NUnit.cs")), true, "Billing").Single();
            Assert.Contains("namespace Acme.Billing.Tests", csharp);
            // The class summary "Sums invoices." is carried into the test class header.
            Assert.Contains("Tests of CustomerMgr: Sums invoices.", csharp);
            Assert.Contains("#region Method Tests", csharp);
            // An operator becomes an expression with the field as the left operand and parameter y
            // as the right, typed by the operator's return type.
            Assert.Contains("CustMgr results = _custMgr + y;", csharp);
            // Replacing + with != checks that the return type and the operator symbol both come
            // from the declaration.
            string notEqual = Generator().GenerateTests(CSharpSource.Replace("CustMgr operator +", "bool operator !="), File.ReadAllText(Template("NUnit.cs")), true, "Billing").Single();
            Assert.Contains("bool results = _custMgr != y;", notEqual);

            string vb = Generator().GenerateTests(VbSource, File.ReadAllText(Template("NUnit.vb")), false, "Billing", null, false).Single();
            Assert.Contains("Public Class LedgerTest", vb);
            // VB expected values start at a type-based zero, here Integer for Sum and Decimal for
            // the Total property.
            Assert.Contains("Dim expected As Integer = 0", vb);
            Assert.Contains("Dim results As Integer = _ledger.Sum(a, b)", vb);
            Assert.Contains("Public Sub ClearTest()", vb);
            Assert.Contains("Dim expected As Decimal = 0", vb);
            // The C# output carries a #region and the VB output carries no #Region.
            Assert.DoesNotContain("#Region", vb);
        }

        [Fact]
        public void GenerateTests_WritesAUnitTestsProjectAndReadsTheAssemblyNameOfTheSourceProject()
        {
            // The AssemblyName in the source's project is what the test header is expected to
            // read.
            Write("Lib/Lib.csproj", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><AssemblyName>Acme.Billing</AssemblyName></PropertyGroup>" +
                "<ItemGroup><Compile Include=\"CustMgr.cs\" /></ItemGroup></Project>");
            string source = Write("Lib/CustMgr.cs", CSharpSource);
            string outDir = Path.Combine(_dir, "Out");
            Directory.CreateDirectory(outDir);

            // With generateProject set, a UnitTests.csproj is written alongside the test files and
            // is listed in ResultFiles.
            GenerationResult result = Generator(generateProject: true).GenerateTests(new[] { source }, Template("NUnit.cs"), outDir);

            string project = Path.Combine(outDir, "UnitTests.csproj");
            Assert.Contains(project, result.ResultFiles);
            var document = System.Xml.Linq.XDocument.Load(project);
            System.Xml.Linq.XNamespace ns = "http://schemas.microsoft.com/developer/msbuild/2003";
            // The generated project uses the MSBuild namespace, lists only the generated test file
            // as a Compile item, and builds a Library.
            Assert.Equal("CustMgrTest.cs", document.Descendants(ns + "Compile").Single().Attribute("Include").Value);
            Assert.Equal("Library", document.Descendants(ns + "OutputType").Single().Value);
            // The header shows the assembly name read from the source project, twice in this case.
            Assert.Contains("Tests of Acme.Billing (Acme.Billing)", File.ReadAllText(Path.Combine(outDir, "CustMgrTest.cs")));
        }
    }
}
