/*
 * Colors a Scintilla control for ".vb" files: SetStyle writes colors to nine style indexes and
 * selects the Vb lexer, and SetLexerStyle then loads a long lowercase keyword list as set 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScintillaNET;
using System.Drawing;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class VbLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            return new List<string>() { ".vb" };
        }

        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
            SetStyle(textArea);
            // Runs after SetStyle so the list is attached to the Vb lexer it just selected. The
            // string puts current keywords together with words such as gosub, wend and variant and
            // query words like aggregate, skip and take, all in one space-separated set, so they
            // are all treated as one keyword group.
            textArea.SetKeywords(0, "addhandler addressof alias and andalso as boolean by byref byte byval call case catch cbool cbyte cchar cdate cdbl cdec char cint class clng cobj const continue csbyte cshort csng cstr ctype cuint culng cushort date decimal declare default delegate dim directcast do double each else elseif end endif enum erase error event exit false finally for friend function get gettype global gosub goto handles if implements imports in inherits integer interface is isnot let lib like long loop me mod module mustinherit mustoverride mybase myclass namespace narrowing new next not nothing notinheritable notoverridable object of on operator option optional or orelse out overloads overridable overrides paramarray partial private property protected public raiseevent readonly redim rem removehandler resume return sbyte select set shadows shared short single static step stop strict string structure sub synclock then throw to true try trycast typeof uinteger ulong ushort using variant wend when while widening with withevents writeonly xor attribute begin currency implement load lset rset type unload aggregate ansi assembly async auto await binary compare custom distinct equals explicit from group into isfalse istrue iterator join key mid off order preserve skip take text unicode until where yield");
        }

        private void SetStyle(Scintilla textArea)
        {
            textArea.Styles[0].ForeColor = Color.Black;
            // Indexes 1 and 19 both get #008000; 2 and 5 both get #FF0000.
            textArea.Styles[1].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[19].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[2].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[3].ForeColor = ColorTranslator.FromHtml("#0000FF");
            textArea.Styles[4].ForeColor = ColorTranslator.FromHtml("#808080");
            textArea.Styles[5].ForeColor = ColorTranslator.FromHtml("#FF0000");
            // Index 6 uses Color.Black, the same value #000000 would give; index 7 is skipped and
            // keeps its previous color.
            textArea.Styles[6].ForeColor = Color.Black;
            textArea.Styles[8].ForeColor = ColorTranslator.FromHtml("#00FF00");
            // The lexer is set after the colors; only the nine indexes above change.
            textArea.Lexer = Lexer.Vb;
        }
    }
}
