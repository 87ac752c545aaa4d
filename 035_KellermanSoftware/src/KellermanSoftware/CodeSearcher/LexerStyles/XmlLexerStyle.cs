/*
 * Colors a Scintilla control for ".xml" and ".config" files by writing four foreground colors and
 * selecting the Hypertext lexer, the same lexer HtmlLexerStyle uses.
 */
using System.Collections.Generic;
using ScintillaNET;
using System.Drawing;
using System.Security.Policy;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class XmlLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            return new List<string>() { ".xml", ".config" };
        }

        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
            SetStyle(textArea);
        }

        private void SetStyle(Scintilla textArea)
        {            
            //XML            
            textArea.Styles[11].ForeColor = ColorTranslator.FromHtml("#0000FF");
            // With index 11 above, these four values equal those HtmlLexerStyle sets for indexes
            // 11, 14, 21 and 22; no default reset happens here, so every other index keeps its
            // earlier color.
            textArea.Styles[14].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[21].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[22].ForeColor = ColorTranslator.FromHtml("#FF8000");
                                    
            textArea.Lexer = Lexer.Hypertext;
        }
    }
}
