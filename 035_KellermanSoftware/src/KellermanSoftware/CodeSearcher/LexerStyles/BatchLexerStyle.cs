/*
 * Colors a Scintilla control for batch files: the factory maps ".bat" to this class, and
 * SetLexerStyle applies four foreground colors by style index and then selects the Batch lexer.
 */
using System.Collections.Generic;
using ScintillaNET;
using System.Drawing;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class BatchLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            return new List<string>() { ".bat" };
        }

        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
            // filePath is not used; every batch file gets the same colors.
            SetStyle(textArea);
        }

        private void SetStyle(Scintilla textArea)
        {
            textArea.Styles[0].ForeColor = ColorTranslator.FromHtml("#000000");
            textArea.Styles[5].ForeColor = ColorTranslator.FromHtml("#0000ff");
            textArea.Styles[4].ForeColor = ColorTranslator.FromHtml("#ff0000");
            textArea.Styles[11].ForeColor= ColorTranslator.FromHtml("#800000");
            textArea.Lexer = Lexer.Batch;
        }
    }
}
