/*
 * Sets up a ScintillaNET editor to show a file. ApplyStyles turns off wrapping and shows
 * indentation guides. It resets the default style to Consolas 10, picks a lexer from the file
 * extension, and then sets up a line-number margin. The order matters, because clearing styles
 * copies the default onto every style and would wipe out any colors set earlier.
 */
using System;
using ScintillaNET;
using TortaliaSoftware.CodeSearcher.LexerStyles;
using System.Drawing;
using System.IO;

namespace TortaliaSoftware.CodeSearcher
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
            textArea.SetSelectionBackColor(true, Color.Gray); //Selected Text Background

            // This must run before SetLexer and InitNumberMargin, or StyleClearAll would overwrite
            // the lexer and margin colors they set.
            InitSyntaxColoring(textArea);
           
            SetLexer(textArea, filePath);

            //Add numbering
            InitNumberMargin(textArea);

        }
        private void InitSyntaxColoring(Scintilla textArea)
        {
           
            // Reset the styles
            textArea.StyleResetDefault();

            Style style;
            style = textArea.Styles[Style.Default];
            
            style.Font = "Consolas";
            style.Size = 10;
            // Copies the Consolas 10 default onto all other styles, so each lexer style starts
            // from the same font.
            textArea.StyleClearAll();

        }
        private void SetLexer(Scintilla textArea, string filePath)
        {
            textArea.Styles[0].ForeColor = Color.Black;

            // Lowercasing first makes the lookup case-insensitive, so "Main.CS" gives ".cs".
            string extension = Path.GetExtension(filePath.ToLower());

            ILexerStyle style = LexerFactory.GetLexerStyle(extension);

            // When the factory has no style for the extension, the lexer is set to Null and the
            // text shows unstyled.
            if (style != null)
            {
                style.SetLexerStyle(textArea, filePath);
                return;
            }

            textArea.Lexer = Lexer.Null;
        }



        private void InitNumberMargin(Scintilla TextArea)
        {
            TextArea.Styles[Style.LineNumber].BackColor = ColorTranslator.FromHtml("#E4E4E4");
            TextArea.Styles[Style.LineNumber].ForeColor = ColorTranslator.FromHtml("#808080");
            TextArea.Styles[Style.IndentGuide].ForeColor = IntToColor(FORE_COLOR);
            TextArea.Styles[Style.IndentGuide].BackColor = IntToColor(BACK_COLOR);

            var nums = TextArea.Margins[NUMBER_MARGIN];
            nums.Width = 30;
            nums.Type = MarginType.Number;
            nums.Sensitive = true;
            // A mask of 0 shows no markers in this margin, so it holds only line numbers.
            nums.Mask = 0;
        }

        public static Color IntToColor(int rgb)
        {
            // Each shift followed by a byte cast keeps the low 8 bits, so 0x2A211C gives R 0x2A, G
            // 0x21, B 0x1C, with alpha 255 for full opacity.
            return Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }

    }
}
