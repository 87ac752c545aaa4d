/*
 * Holds one token of an entered name with its position in the input and a set of classification
 * flags that callers assign. ToString gives the cleaned token, which IsUpperLetter builds on.
 * EndsWithComma and EndsWithPeriod test the raw text instead. Because cleanup depends on
 * IsLastNamePrefix, ToString can change once that flag is set.
 */
using System.Linq;

namespace KellermanSoftware.NameParser
{
    internal sealed class ParsedNamePart
    {
        private readonly string _text;
        private readonly int _index;

        public ParsedNamePart(string text, int index)
        {
            _text = text;
            _index = index;
        }

        public int Index => _index;

        public long CensusUsage { get; set; }

        public bool IsNickName { get; set; }

        public bool IsRank { get; set; }

        public bool IsCompanyIdentifier { get; set; }

        public bool IsMarried { get; set; }

        public bool IsMaleName { get; set; }

        public bool IsFemaleName { get; set; }

        public bool IsFirstName { get; set; }

        public bool IsHonorific { get; set; }

        public bool IsSuffix { get; set; }

        public bool IsLastNamePrefix { get; set; }

        public bool IsLastName { get; set; }

        public bool IsHispanic { get; set; }

        public bool IsDoubleFirstName { get; set; }

        /// <summary>
        /// Name part ends with comma
        /// </summary>
        public bool EndsWithComma => _text.EndsWith(",");

        /// <summary>
        /// Name part ends with period
        /// </summary>
        public bool EndsWithPeriod => _text.EndsWith(".");

        /// <summary>
        /// True only for a single uppercase letter after ToString cleanup, so an initial written
        /// "J." or "J," qualifies but "Jo" or "j" does not.
        /// </summary>
        public bool IsUpperLetter
        {
            get
            {
                var ltext = ToString();
                return ltext.Length == 1 && char.IsLetter(ltext[0]) && ltext.ToUpper() == ltext;
            }
        }

        /// <summary>
        /// Removes comma/periods from the returned value
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var ltext = _text;

            // Periods survive only in last-name prefixes. For example, "Jr.," loses its period
            // here and its trailing comma below, giving "Jr". EndsWithComma still reads the raw
            // text, so it sees the comma.
            if (!IsLastNamePrefix && ltext.Contains("."))
                ltext = ltext.Replace(".", "");

            //Names may end with comma
            if (EndsWithComma)
                return ltext.TrimEnd(',');

            return ltext;

        }

    }
}
