/*
 * Sets up a Scintilla editor for showing code: ApplyStyles turns off wrapping, shows indentation
 * guides and a gray selection, then runs three steps in order. The default style (10-point
 * Consolas) is reset and applied first, so the lexer picked by file extension can then override
 * single styles; when no lexer is found, the null lexer is used and the text is not
 * syntax-coloured. The line-number margin and indent-guide colours come last.
 */
using System;
using System.Drawing;
using ScintillaNET;
using KellermanSoftware.NetCodeGenerator.LexerStyles;
using System.IO;

namespace KellermanSoftware.NetCodeGenerator
{
    public class CodeStyleLogic
    {
        const int NUMBER_MARGIN = 1;
        const int BACK_COLOR = 0x2A211C;
        const int FORE_COLOR = 0xB7B7B7;

        public void ApplyStyles(Scintilla textArea, string filePath)
        {
            textArea.WrapMode = WrapMode.None;
            textArea.IndentationGuides = IndentView.LookBoth;

            textArea.SetSelectionBackColor(true, Color.Gray);

            InitSyntaxColoring(textArea);
            SetLexer(textArea, filePath);
            InitNumberMargin(textArea);
        }

        private void InitSyntaxColoring(Scintilla textArea)
        {
            // Configure the default style
            textArea.StyleResetDefault();
            textArea.Styles[Style.Default].Font = "Consolas";
            textArea.Styles[Style.Default].Size = 10;
            // StyleClearAll copies the default to every style, so it must run before SetLexer or
            // it would erase the lexer's colours.
            textArea.StyleClearAll();            
        }

        private void SetLexer(Scintilla textArea, string filePath)
        {
            textArea.Styles[0].ForeColor = Color.Black;
            // Lowercasing the path lets LexerFactory match extensions such as .CS and .cs alike.
            ILexerStyle lexer = LexerFactory.GetLexerStyle(Path.GetExtension(filePath.ToLower()));

            if (lexer != null)
            {
                lexer.SetLexerStyle(textArea, filePath);
            }
            else
            {
                textArea.Lexer = Lexer.Null;
            }
        }

        private void InitNumberMargin(Scintilla TextArea)
        {
            TextArea.Styles[Style.LineNumber].BackColor = System.Drawing.ColorTranslator.FromHtml("#E4E4E4");
            TextArea.Styles[Style.LineNumber].ForeColor = System.Drawing.ColorTranslator.FromHtml("#808080");

            TextArea.Styles[ScintillaNET.Style.IndentGuide].ForeColor = IntToColor(FORE_COLOR);
            TextArea.Styles[ScintillaNET.Style.IndentGuide].BackColor = IntToColor(BACK_COLOR);


            // Configure the number margin
            var margin = TextArea.Margins[NUMBER_MARGIN];
            margin.Width = 30;
            margin.Type = MarginType.Number;
            margin.Sensitive = true;
            margin.Mask = 0;
        }

        public static Color IntToColor(int rgb)
        {
            // Splits a 0xRRGGBB value into bytes, fully opaque; e.g. 0xB7B7B7 gives R=G=B=183.
            return Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }
    }
}
