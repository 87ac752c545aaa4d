using System;

namespace TortaliaSoftware.NameParser
{
    /// <summary>
    /// Internal class used to track each name part and Census information
    /// </summary>
    internal sealed class ParsedNamePart
    {
        /// <summary>
        /// The raw word is kept unchanged so that EndsWithComma, EndsWithPeriod and OriginalText
        /// still see the punctuation that the cleaned forms drop.
        /// </summary>
        private readonly String _text;
        /// <summary>
        /// Computed from the clean string on the first read of UpperText and then cached, so a
        /// later change to IsLastNamePrefix does not alter it.
        /// </summary>
        private String _upperText;
        /// <summary>
        /// Shared cache for ToString and UpperText; whichever runs first fixes the clean form for
        /// the life of the part.
        /// </summary>
        private String _cleanString;
        /// <summary>
        /// Nullable so that a false result is cached too, not only a true one.
        /// </summary>
        private bool? _isUpperLetter;

        /// <summary>
        /// Create a new part for a name
        /// </summary>
        /// <param name="text"></param>
        /// <param name="index"></param>
        public ParsedNamePart(String text, int index)
        {
            _text = text;
            Index = index;
        }

        /// <summary>
        /// The index in the parts list
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Last name in the Census applies to how many people?
        /// </summary>
        public long CensusUsage { get; set; }

        /// <summary>
        /// Name is a nickname
        /// </summary>
        public bool IsNickName { get; set; }

        /// <summary>
        /// Name is a rank
        /// </summary>
        public bool IsRank { get; set; }

        /// <summary>
        /// Name is a company identifier
        /// </summary>
        public bool IsCompanyIdentifier { get; set; }

        /// <summary>
        /// Name is married
        /// </summary>
        public bool IsMarried { get; set; }

        /// <summary>
        /// Name is typically a male name
        /// </summary>
        public bool IsMaleName { get; set; }

        /// <summary>
        /// Name is typically a female name
        /// </summary>
        public bool IsFemaleName { get; set; }

        /// <summary>
        /// Name is a first name based on census data
        /// </summary>
        public bool IsFirstName { get; set; }

        /// <summary>
        /// Name is an honorific
        /// </summary>
        public bool IsHonorific { get; set; }

        /// <summary>
        /// Name is a suffix
        /// </summary>
        public bool IsSuffix { get; set; }

        /// <summary>
        /// Name is a last name prefix
        /// </summary>
        public bool IsLastNamePrefix { get; set; }

        /// <summary>
        /// Name is a last name based on census data
        /// </summary>
        public bool IsLastName { get; set; }

        /// <summary>
        /// The name is was found in the Hispanic dictionary
        /// </summary>
        public bool IsHispanic { get; set; }

        /// <summary>
        /// The name was found as part of a double first name
        /// </summary>
        public bool IsDoubleFirstName { get; set; }

        /// <summary>
        /// The name has a comma on the end
        /// </summary>
        public bool EndsWithComma => _text.EndsWith(",");

        /// <summary>
        /// The name has as period on the end
        /// </summary>
        public bool EndsWithPeriod => _text.EndsWith(".");

        /// <summary>
        /// The name is a single character A-Z
        /// </summary>
        public bool IsUpperLetter =>
            _isUpperLetter ?? (_isUpperLetter = UpperText.Length == 1 && char.IsLetter(UpperText[0])).Value;

        /// <summary>
        /// Returns the upper case version of this name
        /// </summary>
        public String UpperText => _upperText ?? (_upperText = (_cleanString ?? (_cleanString = GetCleanString())).ToUpper());

        /// <summary>
        /// Test to see if we know what a name part is
        /// </summary>
        /// <returns></returns>
        public bool IsUnknownText()
        {
            // True means none of these flags is set, so the name is unknown. IsMarried and
            // IsDoubleFirstName do not count as a match.
            var foundMatch = !IsNickName &&
                             !IsRank && 
                             !IsCompanyIdentifier &&
                             !IsMaleName && 
                             !IsFemaleName &&
                             !IsFirstName && 
                             !IsHonorific &&
                             !IsSuffix && 
                             !IsLastNamePrefix &&
                             !IsLastName && 
                             !IsHispanic;

            return foundMatch;
        }

        /// <summary>
        /// Returns the original string without any commas
        /// </summary>
        /// <returns>String without commas</returns>
        public override String ToString() => _cleanString ?? (_cleanString = GetCleanString());

        /// <summary>
        /// IsLastNamePrefix must be set before the first read of ToString or UpperText, because the
        /// result is cached. For example "St." cleans to "St" unless it is already flagged as a
        /// prefix, in which case it stays "St.".
        /// </summary>
        private String GetCleanString()
        {
            var clean = _text;

            // Every period is removed, not only a trailing one, so "J.R." becomes "JR".
            if (!IsLastNamePrefix && clean.Contains("."))
                clean = clean.Replace(".", null);

            // Only trailing commas are trimmed, and all of them, so "Smith,," becomes "Smith". A
            // comma inside the word stays.
            return EndsWithComma ? clean.TrimEnd(',') : clean;
        }

        /// <summary>
        /// The original text passed into the constructor
        /// </summary>
        public string OriginalText => _text;
    }
}
