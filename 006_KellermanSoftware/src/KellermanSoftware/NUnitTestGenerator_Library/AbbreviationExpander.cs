/*
 * Expands a leading abbreviation in an identifier-style string into its proper-cased expansion,
 * using a tab-separated table from the embedded resources. ExpandAbbreviation loads that table on
 * first use, then matches prefixes case-sensitively, longest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.Common;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    internal static partial class AbbreviationExpander
    {

        /// <summary>
        /// The translations.
        /// </summary>
        private static Dictionary<string, string> _translations;
        /// <summary>
        /// Expands the abbreviation.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>System.String.</returns>
        public static string ExpandAbbreviation(string text)
        {
            if (_translations == null)
            {
                LoadTranslations();
            }

            //Use the longest first.
            foreach (var abbreviation in _translations.Keys.Where(abbreviation => text.StartsWith(abbreviation, StringComparison.Ordinal) && (text.Length == abbreviation.Length || !Char.IsLower(text, abbreviation.Length))).OrderByDescending(abbreviation => abbreviation.Length))
            {
                // The text changes after each replacement, so shorter candidates are rechecked:
                // once "MsgBox" becomes "MessageBox" through "Msg", a shorter key such as "Ms" no
                // longer matches.
                if (text.StartsWith(abbreviation, StringComparison.Ordinal))
                {
                    text = ReplaceFirst(text, abbreviation, _translations[abbreviation]);
                }
            }
            return text;
        }




        /// <summary>
        /// Loads the translations.
        /// </summary>
        private static void LoadTranslations()
        {
            _translations = new Dictionary<string, string>();

            // Splitting on both newline characters and dropping empty entries keeps blank lines
            // out of the table.
            string[] words = Properties.Resources.Abbreviations.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string word in words)
            {
                string[] columns = word.Split('\t');
                string abbreviation = columns[0];
                // A line with no tab has no expansion and is skipped by the check below.
                string expanded = columns.Length > 1 ? columns[1] : null;
                // Rows with an empty column or an abbreviation equal to its expansion are ignored,
                // and for a repeated abbreviation the first row wins.
                if (!String.IsNullOrEmpty(abbreviation) && !String.IsNullOrEmpty(expanded) && abbreviation != expanded && !_translations.ContainsKey(abbreviation))
                {
                    _translations.Add(abbreviation, StringUtil.ProperCase(expanded));
                }
            }
        }


      

    }//End of class
}//End of namespace
