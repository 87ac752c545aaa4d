/*
 * Colors a Scintilla control for ".htm", ".html" and ".aspx" files using the Hypertext lexer.
 * SetLexerStyle hands off to SetStyle, which first resets the default style, then writes colors by
 * style index in three blocks and selects the lexer last. Several indexes are written in more than
 * one block, and because the assignments run in order, the last write wins.
 */
using System.Collections.Generic;
using ScintillaNET;
using System.Drawing;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class HtmlLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            // One instance serves all three extensions: the factory adds a map entry for each item
            // here, each pointing at the same object.
            return new List<string>() { ".htm", ".html", ".aspx" };
        }

        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
            // filePath is ignored, so an .aspx page and a plain .html file get identical styling.
            SetStyle(textArea);
        }

        private void SetStyle(Scintilla textArea)
        {
            //Default
            textArea.Infrastructure.StyleResetDefault();
            // Style 0 gets #000080 (red 0, green 0, blue 128); this block also writes 5, 9, 10,
            // 13, 14, 20, 21 and 22, which are written again further down, some with a different
            // color.
            textArea.Styles[0].ForeColor = ColorTranslator.FromHtml("#000080");
            textArea.Styles[1].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[9].ForeColor = ColorTranslator.FromHtml("#0000FF");
            textArea.Styles[10].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[13].ForeColor = ColorTranslator.FromHtml("#808080");
            textArea.Styles[14].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[15].ForeColor = ColorTranslator.FromHtml("#000080");
            textArea.Styles[16].ForeColor = ColorTranslator.FromHtml("#0000FF");
            textArea.Styles[17].ForeColor = ColorTranslator.FromHtml("#808080");
            textArea.Styles[20].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[21].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[22].ForeColor = ColorTranslator.FromHtml("#808080");
            textArea.Styles[5].ForeColor = ColorTranslator.FromHtml("#c000c0");
            textArea.Styles[7].ForeColor = ColorTranslator.FromHtml("#FF8000");

            //XML with < > in different color
            textArea.Styles[9].ForeColor = ColorTranslator.FromHtml("#000080");
            // Together with index 9 just above, this overwrites first-block values: 9 and 10 go
            // from #0000FF and #FF0000 to #000080, 13 from #808080 to #000080, and 22 from #808080
            // to #FF8000; 14 and 21 are written again with the same colors.
            textArea.Styles[10].ForeColor = ColorTranslator.FromHtml("#000080");
            textArea.Styles[21].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[22].ForeColor = ColorTranslator.FromHtml("#FF8000");
            // Index 11 is set only here; this block's values for 11, 14, 21 and 22 are exactly the
            // ones XmlLexerStyle assigns.
            textArea.Styles[11].ForeColor = ColorTranslator.FromHtml("#0000FF");
            textArea.Styles[13].ForeColor = ColorTranslator.FromHtml("#000080"); //< >
            textArea.Styles[14].ForeColor = ColorTranslator.FromHtml("#FF0000"); //attributes

            //HTML
            textArea.Styles[5].ForeColor = ColorTranslator.FromHtml("#FF0000");
            // With index 5 just above (changed from #c000c0 to #FF0000), this block covers indexes
            // up to 79; index 20 is changed once more here, from #FF0000 to #804000.
            textArea.Styles[6].ForeColor = ColorTranslator.FromHtml("#000000");
            textArea.Styles[8].ForeColor = ColorTranslator.FromHtml("#00FF00");
            textArea.Styles[18].ForeColor = ColorTranslator.FromHtml("#FF00FF");
            textArea.Styles[19].ForeColor = ColorTranslator.FromHtml("#804000");
            textArea.Styles[20].ForeColor = ColorTranslator.FromHtml("#804000");
            textArea.Styles[24].ForeColor = ColorTranslator.FromHtml("#000000");
            textArea.Styles[25].ForeColor = ColorTranslator.FromHtml("#000000");
            textArea.Styles[26].ForeColor = ColorTranslator.FromHtml("#FF00FF");
            textArea.Styles[27].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[29].ForeColor = ColorTranslator.FromHtml("#00FF00");
            textArea.Styles[30].ForeColor = ColorTranslator.FromHtml("#B000FF");
            textArea.Styles[31].ForeColor = ColorTranslator.FromHtml("#FF00FF");
            textArea.Styles[35].ForeColor = ColorTranslator.FromHtml("#FF0000");
            // #01FF02 differs from the pure green #00FF00 used for 8 and 29 by one step in red and
            // blue; indexes 36 and 59 share it.
            textArea.Styles[36].ForeColor = ColorTranslator.FromHtml("#01FF02");
            textArea.Styles[37].ForeColor = ColorTranslator.FromHtml("#CF07B1");
            textArea.Styles[38].ForeColor = ColorTranslator.FromHtml("#FF00FF");
            textArea.Styles[40].ForeColor = ColorTranslator.FromHtml("#000000");
            textArea.Styles[41].ForeColor = ColorTranslator.FromHtml("#000000");
            textArea.Styles[42].ForeColor = ColorTranslator.FromHtml("#0000FF");
            textArea.Styles[43].ForeColor = ColorTranslator.FromHtml("#0000FF");
            textArea.Styles[44].ForeColor = ColorTranslator.FromHtml("#FF00FF");
            textArea.Styles[45].ForeColor = ColorTranslator.FromHtml("#FF00FF");
            textArea.Styles[46].ForeColor = ColorTranslator.FromHtml("#804000");
            textArea.Styles[47].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[57].ForeColor = ColorTranslator.FromHtml("#0080FF");
            textArea.Styles[58].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[59].ForeColor = ColorTranslator.FromHtml("#01FF02");
            textArea.Styles[66].ForeColor = ColorTranslator.FromHtml("#804000");
            textArea.Styles[71].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[72].ForeColor = ColorTranslator.FromHtml("#804000");
            textArea.Styles[73].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[76].ForeColor = ColorTranslator.FromHtml("#890FD0");
            textArea.Styles[78].ForeColor = ColorTranslator.FromHtml("#FF8000");
            textArea.Styles[79].ForeColor = ColorTranslator.FromHtml("#FF8000");
                                    
            // Set last, after all color writes. XmlLexerStyle selects this same lexer with a much
            // shorter color list, so if one control is styled by both classes, the indexes only
            // this class sets keep the colors written here.
            textArea.Lexer = Lexer.Hypertext;
        }
    }
}
