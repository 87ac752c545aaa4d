/*
 * Colors a Scintilla control for ".cpp" files: SetLexerStyle hands off to SetStyle, which assigns
 * foreground colors to fourteen style indexes and then selects the Cpp lexer. Indexes not listed
 * keep whatever color the control already holds.
 */
using System.Collections.Generic;
using ScintillaNET;
using System.Drawing;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class CppLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            // Only the lowercase ".cpp" key is registered, and the factory matches keys exactly,
            // so other C or C++ extensions get no style from it.
            return new List<string>() { ".cpp" };
        }

        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
            SetStyle(textArea);
        }

        private void SetStyle(Scintilla textArea)
        {
            textArea.Styles[0].ForeColor = Color.Black;
            // Indexes 1, 2, 4 and 23 all get #008000 (red 0, green 128, blue 0), so text in those
            // four styles looks the same.
            textArea.Styles[1].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[2].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[23].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[3].ForeColor = ColorTranslator.FromHtml("#0000FF");
            textArea.Styles[4].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[5].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[6].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[7].ForeColor = ColorTranslator.FromHtml("#808080");
            textArea.Styles[8].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[9].ForeColor = ColorTranslator.FromHtml("#808080");
            textArea.Styles[14].ForeColor = ColorTranslator.FromHtml("#002080");
            textArea.Styles[25].ForeColor = ColorTranslator.FromHtml("#000080");
            textArea.Styles[24].ForeColor = ColorTranslator.FromHtml("#FF00FF");
            textArea.Lexer = Lexer.Cpp;
        }
    }
}
