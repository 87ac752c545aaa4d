/*
 * Checks the method summaries QualityLogic builds from source files in several languages. Each
 * sample holds the functions add and twice, with twice's body one line longer, and is written
 * through Write with CRLF line endings into the test's own folder. The file theory runs once for
 * every key of Sources and OtherForms. The directory test writes all of Sources plus a repeated C#
 * file and a text file into two subfolders, then compares a scan of the root with a scan of the
 * subfolder list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KellermanSoftware.StaticCodeAnalysis;
using TortaliaSoftware.StaticCodeAnalysis;
using Xunit;

namespace Tests.StaticCodeAnalysis
{
    /// <summary>
    /// Job 2: method summaries of a file, a directory and several directories, in every language.
    /// </summary>
    public class MethodSummaryTests : AnalysisTestBase
    {
        /// <summary>
        /// Two functions per language: add (one statement) and twice (two statements)
        /// </summary>
        public static readonly Dictionary<string, string> Sources = new Dictionary<string, string>
        {
            { "calc.cs", "namespace Calc\n{\n    public class Calc\n    {\n        // adds\n        public int add(int a, int b)\n        {\n            return a + b;\n        }\n\n        /* doubles */\n        public static int twice(int a)\n        {\n            int r = a * 2;\n            return r;\n        }\n    }\n}\n" },
            { "calc.razor", "<h1>Calc</h1>\n@code {\n    private int add(int a, int b)\n    {\n        return a + b;\n    }\n    private int twice(int a)\n    {\n        int r = a * 2;\n        return r;\n    }\n}\n" },
            { "calc.c", "#include <stdio.h>\n\nint add(int a, int b)\n{\n    return a + b;\n}\n\nint twice(int a)\n{\n    int r = a * 2;\n    return r;\n}\n" },
            { "calc.cpp", "int Calc::add(int a, int b)\n{\n    return a + b;\n}\n\nint Calc::twice(int a)\n{\n    int r = a * 2;\n    return r;\n}\n" },
            { "Calc.java", "public class Calc {\n    public int add(int a, int b) {\n        return a + b;\n    }\n\n    public static int twice(int a) {\n        int r = a * 2;\n        return r;\n    }\n}\n" },
            { "calc.js", "function add(a, b) {\n    return a + b;\n}\n\nfunction twice(a) {\n    var r = a * 2;\n    return r;\n}\n" },
            { "calc.ts", "function add(a: number, b: number): number {\n    return a + b;\n}\n\nfunction twice(a: number): number {\n    let r = a * 2;\n    return r;\n}\n" },
            { "calc.py", "# calc\ndef add(a, b):\n    return a + b\n\ndef twice(a):\n    r = a * 2\n    return r\n" },
            { "calc.php", "<?php\nfunction add($a, $b) {\n    return $a + $b;\n}\n\nfunction twice($a) {\n    $r = $a * 2;\n    return $r;\n}\n" },
            { "calc.go", "package calc\n\nfunc add(a int, b int) int {\n    return a + b\n}\n\nfunc twice(a int) int {\n    r := a * 2\n    return r\n}\n" },
            { "calc.kt", "public fun add(a: Int, b: Int): Int {\n    return a + b\n}\n\npublic fun twice(a: Int): Int {\n    val r = a * 2\n    return r\n}\n" },
        };

        /// <summary>
        /// The same two functions in other common forms: code after a closed block comment, a
        /// catch on the line of the try's closing brace, a body on the header line, return types,
        /// module code after the last function, a receiver, no return type and no modifier, and a
        /// line that closes one block and opens two
        /// </summary>
        public static readonly Dictionary<string, string> OtherForms = new Dictionary<string, string>
        {
            { "forms.cs", "namespace Calc\n{\n    public class Calc\n    {\n        /* adds */ public int add(int a, int b)\n        {\n            return a + b;\n        }\n\n        /* doubles */ public static int twice(int a)\n        {\n            int r = a * 2;\n            return r;\n        }\n    }\n}\n" },
            { "blocks.cs", "class Calc\n{\n    public int add(int a, int b)\n    {\n        if (a > 0) {\n            if (b > 0) { a++; } else {\n                a--;\n            }\n        }\n        return a + b;\n    }\n\n    public int twice(int a)\n    {\n        if (a > 0) {\n            if (a > 1) { a++; } else {\n                a--;\n            }\n        }\n        int r = a * 2;\n        return r;\n    }\n}\n" },
            { "forms.cpp", "int Calc::add(int a, int b)\n{\n    return a + b;\n}\n\nint Calc::twice(int a)\n{\n    try { return a * 2; } catch (...) { throw; }\n    return 0;\n}\n" },
            { "forms.js", "function add(a, b) { return a + b; }\n\nfunction twice(a) {\n    return a * 2;\n}\n" },
            { "forms.ts", "function add(a: number, b: number): number { return a + b; }\n\nfunction twice(a: number): number {\n    return a * 2;\n}\n" },
            { "forms.py", "def add(a, b):\n    return a + b\n\ndef twice(a):\n    r = a * 2\n    return r\n\nprint(twice(2))\n" },
            { "forms.php", "<?php\nfunction add($a, $b): int {\n    return $a + $b;\n}\n\nfunction twice($a): int {\n    $r = $a * 2;\n    return $r;\n}\n" },
            { "forms.go", "package calc\n\nfunc (c Calc) add(a int, b int) (int, error) {\n    return a + b, nil\n}\n\nfunc twice(a int) {\n    r := a * 2\n    fmt.Println(r)\n}\n" },
            { "forms.kt", "fun add(a: Int, b: Int): Int {\n    return a + b\n}\n\nfun twice(a: Int) {\n    val r = a * 2\n    println(r)\n}\n" },
        };

        /// <summary>
        /// Sources and OtherForms share no keys, so their 11 and 9 names give 20 cases, each
        /// wrapped as the one argument MemberData passes.
        /// </summary>
        public static IEnumerable<object[]> Files()
        {
            return Sources.Keys.Concat(OtherForms.Keys).Select(o => new object[] { o });
        }

        [Theory]
        [MemberData(nameof(Files))]
        public void SummaryOfFile_FindsBothMethods(string fileName)
        {
            // The name says which dictionary holds the text; Sources is tried first.
            string path = Write(fileName, Sources.ContainsKey(fileName) ? Sources[fileName] : OtherForms[fileName]);

            // Summaries come back in source order, so index 0 must be add and index 1 twice.
            List<MethodSummary> summaries = new QualityLogic().GetMethodSummaryForFile(path);

            Assert.Equal(2, summaries.Count);
            Assert.Contains("add(", summaries[0].MethodSignature);
            Assert.Contains("twice(", summaries[1].MethodSignature);
            // Only the difference is fixed: twice always has one line more, such as the assignment
            // to r, so the counts may start from any base, even with add's body on its header
            // line. In forms.py the print after twice must not be counted into it, or the gap
            // would be two.
            Assert.Equal(summaries[0].BodyLineCount + 1, summaries[1].BodyLineCount);
            // Directory is the folder holding the file, here Root itself, and File is the bare
            // file name.
            Assert.All(summaries, o => Assert.Equal(Root, o.Directory));
            Assert.All(summaries, o => Assert.Equal(fileName, o.File));
        }

        [Fact]
        public void SummaryOfDirectories_CoversEveryLanguageInOrder()
        {
            foreach (var source in Sources)
                Write("src/" + source.Key, source.Value);
            // The same C# source in a second folder adds two more summaries; notes.txt holds
            // Python-looking text under an extension that isn't scanned.
            Write("more/calc.cs", Sources["calc.cs"]);
            Write("more/notes.txt", "def add(a, b):");
            var logic = new QualityLogic();

            List<MethodSummary> ofDirectory = logic.GetMethodSummaryForDirectory(Root);
            List<MethodSummary> ofDirectories = logic.GetMethodSummaryForDirectories(
                new List<string> { Path.Combine(Root, "src"), Path.Combine(Root, "more") });

            // The 11 files in src at two functions each give 22, and more/calc.cs adds 2; 24 means
            // notes.txt contributed none.
            Assert.Equal(24, ofDirectory.Count);
            // The scan of Root reached more before src, so its first summary comes from
            // more/calc.cs.
            Assert.Equal(Path.Combine(Root, "more"), ofDirectory[0].Directory);
            // Past more's two summaries, the src files follow in the order of their names under
            // the default string comparison.
            Assert.Equal(Sources.Keys.OrderBy(o => o), ofDirectory.Skip(2).Select(o => o.File).Distinct());
            // The list names src before more, yet both results must agree signature for signature,
            // in the root scan's order.
            Assert.Equal(ofDirectory.Select(o => o.MethodSignature), ofDirectories.Select(o => o.MethodSignature));
        }
    }
}
