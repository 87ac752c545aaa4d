/*
 * Colors a Scintilla control for ".json" files: SetStyle assigns colors through the library's
 * named Js style constants rather than raw numbers and selects the Json lexer, then SetLexerStyle
 * registers true, false and null as keyword set 0.
 */
using System;
using System.Collections.Generic;
using ScintillaNET;
using System.Drawing;
using System.Security.Policy;
using System.Diagnostics.Contracts;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class JsonLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            return new List<string>() { ".json" };
        }

        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
            SetStyle(textArea);
            // Runs after SetStyle has selected the lexer, so the keyword list goes to the Json
            // lexer; the words are space-separated in one string.
            textArea.SetKeywords(0, "true false null");            
        }

        private void SetStyle(Scintilla textArea)
        {
            textArea.Styles[Style.Js.Default].ForeColor = Color.Black;
            textArea.Styles[Style.Js.Identifier].ForeColor = Color.Black;
            textArea.Styles[Style.Js.Commentline].ForeColor = Color.Green;
            textArea.Styles[Style.Js.Commentlinedoc].ForeColor = Color.Green;
            textArea.Styles[Style.Js.Stringeol].ForeColor = Color.Black;
            textArea.Styles[Style.Js.Char].ForeColor = Color.Blue;
            textArea.Styles[Style.Js.Double].ForeColor = Color.Blue;
            textArea.Styles[Style.Js.Number].ForeColor = Color.Blue;
            textArea.Styles[Style.Js.Operator].ForeColor = Color.Black;
            // #c000c0 is red 192, green 0, blue 192, the same value CssLexerStyle and
            // HtmlLexerStyle use.
            textArea.Styles[Style.Js.Regex].ForeColor = ColorTranslator.FromHtml("#c000c0");            
            textArea.Styles[Style.Js.Verbatim].ForeColor = Color.Blue;
            textArea.Styles[Style.Js.Primary].ForeColor = Color.Blue;
            textArea.Lexer = Lexer.Json;
        }
    }
}
