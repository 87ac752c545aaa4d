using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KellermanSoftware.StaticCodeAnalysis.Languages
{
    /// <summary>
    /// Picks the language parser for a file by its extension
    /// </summary>
    public static class LanguageFactory
    {
        /// <summary>
        /// A new parser of every supported language
        /// </summary>
        internal static List<BaseLanguageParser> GetLanguages()
        {
            return new List<BaseLanguageParser>
            {
                new CSharpParser(),
                new RazorParser(),
                new CParser(),
                new CPlusPlusParser(),
                new JavaParser(),
                new JavaScriptParser(),
                new TypeScriptParser(),
                new PythonParser(),
                new PhpParser(),
                new GoParser(),
                new KotlinParser()
            };
        }

        /// <summary>
        /// A new parser for the extension of the file path (or the extension itself, e.g. ".cs")
        /// </summary>
        public static BaseLanguageParser GetLanguageForExtension(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower();
            BaseLanguageParser language = GetLanguages().FirstOrDefault(o => o.Extensions.Contains(extension));

            if (language == null)
                throw new NotSupportedException("No language parser for extension: " + extension);

            return language;
        }
    }
}
