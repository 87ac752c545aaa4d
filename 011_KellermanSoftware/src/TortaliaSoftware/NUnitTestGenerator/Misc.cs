/*
 * Expands abbreviations in a string by replacing each tab-separated abbreviation, read from an
 * embedded resource, with its proper-cased definition. ExpandAbbreviation loads the list on its
 * first call, normalizes the input's spacing, applies every replacement in file order, then trims.
 * AbbrTranslation holds one abbreviation and its definition.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using TortaliaSoftware.Common;

namespace TortaliaSoftware.NUnitTestGenerator
{
    public static class AbbreviationExpansion
    {
        /// <summary>
        /// Null until the first ExpandAbbreviation call, then filled once and reused.
        /// </summary>
        private static IList<AbbrTranslation> _translationList;

        private static void LoadTranslations()
        {
            string line;
            var sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("TortaliaSoftware.NUnitTestGenerator.Abbreviations.txt"));
            _translationList = new List<AbbrTranslation>();

            while ((line = sr.ReadLine()) != null)
            {
                string[] rows = line.Split('\t');
                string abbr = rows.Length > 0 ? rows[0] : string.Empty;
                string definition = rows.Length > 1 ? rows[1] : string.Empty;

                // Skips lines without a second tab-separated field, lines with an empty field, and
                // entries that map to themselves.
                if (abbr != definition && abbr != string.Empty && abbr.Length > 0 && definition.Length > 0)
                {
                    var temp = new AbbrTranslation();

                    // The trailing space means a match must end at a word boundary, though it can
                    // still match the tail of a longer word.
                    temp.Abbr = string.Format("{0} ", abbr);
                    temp.Definition = string.Format(" {0} ", StringUtil.ProperCase(definition));
                    _translationList.Add(temp);
                }
            }

            sr.Close();
        }

        public static string ExpandAbbreviation(string value)
        {
            StringBuilder builder;
            int length;
            int i;
            string returnValue;

            if (_translationList == null)
            {
                LoadTranslations();
            }
            // The appended space lets the last word match, since every Abbr ends in a space, and
            // collapsing the whitespace keeps single spaces between words.
            value = TextUtil.ConvertWhiteSpaceToSingleSpaces(string.Format("{0} ", value));
            builder = new StringBuilder(value.Length * 2);
            builder.Append(value);
            length = _translationList.Count;

            // Replacements run in list order, so text inserted by an earlier definition can be
            // matched by a later abbreviation.
            for (i = 0; i < length; i++)
            {
                builder.Replace(_translationList[i].Abbr, _translationList[i].Definition);
            }

            // Trim strips the padding added by the appended space and by each definition.
            returnValue = builder.ToString().Trim();
            return returnValue;
        }
    }

    public class AbbrTranslation
    {
        private string _abbr;
        private string _definition;

        public string Abbr
        {
            get
            {
                return _abbr;
            }
            set
            {
                _abbr = value;
            }
        }

        public string Definition
        {
            get
            {
                return _definition;
            }
            set
            {
                _definition = value;
            }
        }

        public AbbrTranslation()
        {
            _abbr = string.Empty;
            _definition = string.Empty;
        }
    }
}
