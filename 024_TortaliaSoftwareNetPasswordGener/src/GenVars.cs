/*
 * Carries the running state of one password build: the text so far, counts of digits, special
 * characters, upper and lower letters and words, and a step budget starting at 1000.
 */
namespace TortaliaSoftware.NetPasswordGenerator
{
    class GenVars
    {
        public const int GenNumber = 0;
        public const int GenSpecial = 1;
        public const int GenWord = 2;

        public string Password { get; set; } = string.Empty;
        public int NumberCount { get; set; } = 0;
        public int SpecialCount { get; set; } = 0;
        public int UpperCount { get; set; } = 0;
        public int LowerCount { get; set; } = 0;
        public int WordCount { get; set; } = 0;
        public int Max { get; set; } = 1000;
    }
}
