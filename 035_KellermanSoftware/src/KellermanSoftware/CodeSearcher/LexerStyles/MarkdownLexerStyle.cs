/*
 * Colors a Scintilla control for ".md" and ".markdown" files by writing foreground colors to ten
 * style indexes and then selecting the Markdown lexer; the file path passed in is ignored.
 */
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using ScintillaNET;
using System.Drawing;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class MarkdownLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            return new List<string>() { ".md", ".markdown" };
        }

        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
           SetStyle(textArea);
        }

        private void SetStyle(Scintilla textArea)
        {
            textArea.Styles[0].ForeColor = ColorTranslator.FromHtml("#000080");
            textArea.Styles[18].ForeColor = ColorTranslator.FromHtml("#8000FF");
            // Indexes 19 and 20 share Color.Green, which is red 0, green 128, blue 0, the same as
            // the #008000 used in other classes.
            textArea.Styles[19].ForeColor = Color.Green;
            textArea.Styles[20].ForeColor = Color.Green;
            // Indexes 6 through 11 all get #FF8000 (red 255, green 128, blue 0).
            textArea.Styles[6].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[7].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[8].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[9].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[10].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[11].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Lexer = Lexer.Markdown;
        }
    }
}
