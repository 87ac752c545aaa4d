/*
 * Colors a Scintilla control for ".sql" files: SetStyle writes colors to twelve style indexes and
 * selects the Sql lexer, and SetLexerStyle then loads one long keyword list as set 0.
 */
using System.Collections.Generic;
using System.Linq;
using ScintillaNET;
using System.Drawing;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    internal class SqlLexerStyle : ILexerStyle
    {
        public List<string> GetSupportedExtensions()
        {
            return new List<string>() { ".sql" };
        }

        /// <summary>
        /// The file path is not read; every .sql file is styled the same way.
        /// </summary>
        public void SetLexerStyle(Scintilla textArea, string filePath)
        {
           SetStyle(textArea);
           // Called after SetStyle so the keywords go to the Sql lexer it selected. The list is a
           // single space-separated string of lowercase words. To add a word, insert it with a
           // space on each side, because a word joined to its neighbor is not treated as a
           // separate keyword.
           textArea.SetKeywords(0, "absolute action add alter as asc at authorization begin bit bottom break browse bulk by cascade case char character check close cluster coalesce collate column commit committed computer connect constraint continue controlrow convert create current current_date current_time current_timestamp current_user cursor data database datetime day deallocate dec decimal declare default delete deny desc disk distinct distributed double drop dump else end errlvl error escape except exec execute exists external fetch file fillfactor first float for foreign format forward free from full function goto grant group having holdlock identity identitycol ident_seed ident_incr identity_insert if image in index inner insert int integer intersect into is isolation join key kill last left level like lineno load max min mirrorexit national next nocheck nolock nonclustered none not null ntext numeric of off offsets on once only open option order outer output over percent perm permanent pipe plan precision prepare primary print privileges proc procedure processexit public raiserror read readtext real recon references relative reconfigure repeatable restrict return returns revoke right role rollback row rowcount rowguidcol rule save scroll select set setuser shutdown smallint statistics syscomments table tablock temp temporary text then to top tran transaction transaction trigger truncate tsequal uncommitted union unique update use user values varchar varying view waitfor when where while with work");
        }

        private void SetStyle(Scintilla textArea)
        {
            textArea.Styles[0].ForeColor = Color.Black;
            // Indexes 1, 2 and 23 share #008000, matching CppLexerStyle, which gives those same
            // three indexes the same color.
            textArea.Styles[1].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[2].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[23].ForeColor = ColorTranslator.FromHtml("#008000");
            textArea.Styles[3].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[4].ForeColor = ColorTranslator.FromHtml("#0000FF");
            textArea.Styles[5].ForeColor = ColorTranslator.FromHtml("#808080");
            textArea.Styles[6].ForeColor = ColorTranslator.FromHtml("#FF0000");
            textArea.Styles[7].ForeColor = ColorTranslator.FromHtml("#000000");
            // #00FF00 is full green (red 0, green 255, blue 0), brighter than the #008000 above.
            textArea.Styles[9].ForeColor = ColorTranslator.FromHtml("#00FF00");
            textArea.Styles[11].ForeColor = ColorTranslator.FromHtml("#FF00FF");
            // #800000 is red 128 with no green or blue; this is the last color set before the
            // lexer is chosen.
            textArea.Styles[15].ForeColor = ColorTranslator.FromHtml("#800000");

            textArea.Lexer = Lexer.Sql;
        }
    }
}
