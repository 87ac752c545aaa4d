using System.Text;

namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// Made up lower case words that can be read aloud: consonants and vowels take turns
    /// </summary>
    class ReadableNonsenseLogic : GeneratedWordLogic
    {
        private const string Consonants = "bcdfghjklmnprstvwz";
        private const string Vowels = "aeiou";

        protected override string MakeWord(int length)
        {
            var word = new StringBuilder();
            bool vowel = _randomGenerator.Next(0, 2) == 0;
            for (int i = 0; i < length; i++)
            {
                string letters = vowel ? Vowels : Consonants;
                word.Append(letters[_randomGenerator.Next(0, letters.Length)]);
                vowel = !vowel;
            }

            return word.ToString();
        }
    }
}
