/*
 * Colors a Scintilla control for ".py" and ".pww" files: SetStyle writes colors to fourteen style
 * indexes and selects the Python lexer, then SetLexerStyle gives that lexer a keyword list as set
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScintillaNET;
using System.Drawing;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class PythonLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            return new List<string>() { ".py", ".pww" };
        }

        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
            SetStyle(textArea);
            // Called after SetStyle so the list reaches the Python lexer it has already chosen;
            // the words are space-separated, and True, False and None keep their capitals while
            // the rest are lowercase.
            textArea.SetKeywords(0, "and as assert async await break class continue def del elif else except exec False finally for from global if import in is lambda None nonlocal not or pass print raise return True try while with yield");
        }

        private void SetStyle(Scintilla textArea)
        {
            textArea.Styles[0].ForeColor = Color.Black;
            textArea.Styles[1].ForeColor = ColorTranslator.FromHtml("#008000");
            // Indexes 1 and 12 both get #008000, and 3 and 4 both get #808080 (128 in each
            // channel).
            textArea.Styles[12].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[2].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[3].ForeColor = ColorTranslator.FromHtml("#808080");
            textArea.Styles[4].ForeColor = ColorTranslator.FromHtml("#808080");
            textArea.Styles[5].ForeColor = ColorTranslator.FromHtml("#0000FF");
            textArea.Styles[6].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[7].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[8].ForeColor = ColorTranslator.FromHtml("#000000");
            textArea.Styles[9].ForeColor = ColorTranslator.FromHtml("#FF00FF");
            textArea.Styles[10].ForeColor = ColorTranslator.FromHtml("#000080");
            textArea.Styles[11].ForeColor = ColorTranslator.FromHtml("#000000");
            textArea.Styles[15].ForeColor = ColorTranslator.FromHtml("#FF8000");

            // Chosen after the colors; indexes not listed above keep whatever the control already
            // had.
            textArea.Lexer = Lexer.Python;
        }
    }
}
