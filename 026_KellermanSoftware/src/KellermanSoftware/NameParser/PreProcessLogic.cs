/*
 * Normalizes raw name text before parsing. Preprocess strips a leading ATTN prefix, puts a space
 * before each "(" and after each ",", turns CR and LF into spaces, then splits words at an inner
 * period. PreprocessCompany applies only the ATTN and line-break steps. The comma spacing runs
 * before PeriodInMiddle, which skips a word whose period is followed only by a comma, such as
 * "Jr.,".
 */
namespace KellermanSoftware.NameParser
{
    internal sealed class PreProcessLogic
    {
        /// <summary>
        /// Preprocess the full name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string Preprocess(string name)
        {
            string nameLite = TrimAttn(name);
            nameLite = nameLite.Replace("(", " (");
            nameLite = nameLite.Replace(",", ", ");
            nameLite = ReplaceCRLF(nameLite);
            nameLite = PeriodInMiddle(nameLite);
            return nameLite;
        }

        public string PreprocessCompany(string name)
        {
            string nameLite = TrimAttn(name);
            nameLite = ReplaceCRLF(nameLite);
            return nameLite;
        }

        private string ReplaceCRLF(string name)
        {
            return name.Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// Splits each space-separated word on periods. A word with two or more non-empty pieces
        /// gets a space after its first period, so "J.R." becomes "J. R.", while "J." and "Jr.,"
        /// are left alone. The words are rejoined with single spaces only if one of them changed.
        /// </summary>
        private string PeriodInMiddle(string name)
        {
            bool periodInMiddle = false;
            string[] words = name.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < words.Length; i++)
            {
                string[] hasPeriodMiddle = words[i].Split(new[] { '.' }, System.StringSplitOptions.RemoveEmptyEntries);

                if (hasPeriodMiddle.Length > 1)
                {
                    if (hasPeriodMiddle[1] != ",")
                    {
                        periodInMiddle = true;
                        int index = words[i].IndexOf('.');
                        words[i] = words[i].Substring(0, index + 1) + " " + words[i].Substring(index + 1);
                    }
                }
            }

            if (periodInMiddle)
            {
                return string.Join(" ", words);
            }

            return name;
        }

        /// <summary>
        /// Remove ATTN: or ATTN. from the start of a company name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string TrimAttn(string name)
        {
            if (name.ToUpper().StartsWith("ATTN:") ||
                name.ToUpper().StartsWith("ATTN."))
            {
                // Five characters covers both "ATTN:" and "ATTN.", and the ToUpper checks make the
                // match case-insensitive, so "attn: Sales" becomes "Sales".
                name = name.Substring(5).Trim();
            }
            return name;
        }
    }

}
