// Stand-in for Visual Studio's TextTransform.exe (a command line T4 host that is not on this machine),
// run by the code generator as "TextTransform <template.tt>". Mono.TextTemplating turns the template
// (with its includes) into a class; the C# compiler of the runtime (CodeDom) builds it, and its
// TransformText() output is written beside the template with the extension of the template's output
// directive (.cs by default); -out names another output file. Assemblies named by the template are
// looked up beside the template and beside this program. Errors go to the error output, exit code 1.
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Mono.TextTemplating;

namespace TextTransform
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string input = null;
            string output = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-out" && i + 1 < args.Length)
                    output = args[++i];
                else
                    input = args[i];
            }

            if (input == null || !File.Exists(input))
            {
                Console.Error.WriteLine("Usage: TextTransform [-out <file>] <template.tt>");
                return 1;
            }

            try
            {
                string text = File.ReadAllText(input);
                Match extension = Regex.Match(text, @"<#@\s*output\s+extension\s*=\s*""([^""]*)""");
                output = output ?? Path.ChangeExtension(input, extension.Success ? extension.Groups[1].Value : ".cs");
                File.WriteAllText(output, Transform(input), Encoding.UTF8);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private static string Transform(string input)
        {
            var generator = new TemplateGenerator();
            string code = Path.GetTempFileName();
            try
            {
                generator.PreprocessTemplate(input, "GeneratedTemplate", "TextTransformHost", code, Encoding.UTF8, out string language, out string[] references);
                ThrowOnErrors(generator.Errors);

                var parameters = new CompilerParameters { GenerateInMemory = true };
                parameters.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", "System.Xml.dll", "System.Data.dll", "Microsoft.CSharp.dll" });
                parameters.ReferencedAssemblies.AddRange(references.Select(r => Resolve(r, input)).ToArray());

                using (var compiler = new CSharpCodeProvider())
                {
                    CompilerResults results = compiler.CompileAssemblyFromFile(parameters, code);
                    ThrowOnErrors(results.Errors);
                    dynamic template = Activator.CreateInstance(results.CompiledAssembly.GetType("TextTransformHost.GeneratedTemplate"));
                    return template.TransformText();
                }
            }
            finally
            {
                File.Delete(code);
            }
        }

        /// <summary>
        /// A named assembly found beside the template or beside this program, else the name as given
        /// </summary>
        private static string Resolve(string reference, string input)
        {
            foreach (string folder in new[] { Path.GetDirectoryName(Path.GetFullPath(input)), AppDomain.CurrentDomain.BaseDirectory })
            {
                string path = Path.Combine(folder, reference);
                if (File.Exists(path))
                    return path;
            }

            return reference;
        }

        private static void ThrowOnErrors(CompilerErrorCollection errors)
        {
            if (errors.HasErrors)
                throw new Exception(string.Join(Environment.NewLine, errors.Cast<CompilerError>().Select(e => e.ToString())));
        }
    }
}
