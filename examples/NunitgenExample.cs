using System;
using System.IO;
using KellermanSoftware.NUnitTestGenerator_Library;

namespace Examples
{
    /// <summary>
    /// nunitgen &lt;source or project&gt; &lt;outdir&gt;: generates NUnit tests for a .cs/.vb file or a .csproj/.vbproj
    /// into the folder with the shipped template (Templates/NUnit.cs or NUnit.vb), through the generator's console mode.
    /// It runs as the trial: at most 20 files.
    /// </summary>
    internal static class NunitgenExample
    {
        public static void Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Examples.exe nunitgen <source or project> <outdir>");
                return;
            }

            var generator = new TestGenerator(true, true, null, "Test", "_", Casing.Camel, true, false, false, false, false);
            var sourceFiles = generator.GetSourceFiles(new[] { args[0] });

            string language = Path.GetExtension(sourceFiles.Count > 0 ? sourceFiles[0] : args[0]) == ".vb" ? "NUnit.vb" : "NUnit.cs";
            string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", language);

            Directory.CreateDirectory(args[1]);
            GenerationResult result = generator.GenerateTests(sourceFiles, template, args[1]);

            foreach (string file in result.ResultFiles)
                Console.WriteLine("Wrote {0}", file);
        }
    }
}
