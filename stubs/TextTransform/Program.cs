// Stand-in for Visual Studio's TextTransform.exe (a command line T4 host that is not on this machine),
// run by the code generator as "TextTransform <template.tt>". Transforms the template with
// Mono.TextTemplating into the file beside it, with the extension of its output directive (.cs by
// default); -out names another output file. Errors go to the error output and the exit code is 1.
using System;
using System.IO;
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

            var generator = new TemplateGenerator();
            generator.ReferencePaths.Add(AppDomain.CurrentDomain.BaseDirectory);
            generator.ProcessTemplate(input, output ?? Path.ChangeExtension(input, ".cs"));

            foreach (var error in generator.Errors)
                Console.Error.WriteLine(error);

            return generator.Errors.HasErrors ? 1 : 0;
        }
    }
}
