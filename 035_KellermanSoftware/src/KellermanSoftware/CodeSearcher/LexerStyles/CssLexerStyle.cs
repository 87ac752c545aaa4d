/*
 * Colors a Scintilla control for ".css" files by assigning foreground colors to fourteen style
 * indexes and then selecting the Css lexer; SetLexerStyle ignores the file path.
 */
using System.Collections.Generic;
using ScintillaNET;
using System.Drawing;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class CssLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            return new List<string>() { ".css" };
        }

        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
           SetStyle(textArea);
        }

        private void SetStyle(Scintilla textArea)
        {
           textArea.Styles[0].ForeColor = Color.Black;
           textArea.Styles[1].ForeColor = ColorTranslator.FromHtml("#008000");
           // Apart from indexes 0 and 15, which are black here, these indexes and colors match the
           // first block of HtmlLexerStyle.SetStyle; unlike there, nothing later overwrites them.
           textArea.Styles[9].ForeColor = ColorTranslator.FromHtml("#0000FF");
           textArea.Styles[10].ForeColor = ColorTranslator.FromHtml("#FF0000");
           textArea.Styles[13].ForeColor = ColorTranslator.FromHtml("#808080");
           textArea.Styles[14].ForeColor = ColorTranslator.FromHtml("#FF0000");
           textArea.Styles[15].ForeColor = ColorTranslator.FromHtml("#000000");
           textArea.Styles[16].ForeColor = ColorTranslator.FromHtml("#0000FF");
           textArea.Styles[17].ForeColor = ColorTranslator.FromHtml("#808080");
           textArea.Styles[20].ForeColor = ColorTranslator.FromHtml("#FF0000");
           textArea.Styles[21].ForeColor = ColorTranslator.FromHtml("#FF8000");
           textArea.Styles[22].ForeColor = ColorTranslator.FromHtml("#808080");
           textArea.Styles[5].ForeColor = ColorTranslator.FromHtml("#c000c0");
           textArea.Styles[7].ForeColor = ColorTranslator.FromHtml("#FF8000");
           // Colors are set before the lexer is chosen; only the indexes above are touched, so any
           // others keep earlier values.
           textArea.Lexer = Lexer.Css;
        }
    }
}
