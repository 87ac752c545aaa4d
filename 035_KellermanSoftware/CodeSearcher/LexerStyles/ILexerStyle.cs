using System.Collections.Generic;
using ScintillaNET;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    /// <summary>
    /// A syntax colouring for the file extensions it names; LexerFactory maps each extension to one.
    /// </summary>
    public interface ILexerStyle
    {
        List<string> GetSupportedExtensions();

        void SetLexerStyle(Scintilla textArea, string filePath);
    }
}
