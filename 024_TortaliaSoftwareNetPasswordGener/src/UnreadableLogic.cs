/*
 * Builds words of random lower case letters, one letter for each position, drawn from the shared
 * _randomGenerator.
 */
using System.Text;

namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// Words of random lower case letters
    /// </summary>
    class UnreadableLogic : GeneratedWordLogic
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyz";

        protected override string MakeWord(int length)
        {
            var word = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                // The upper bound of Next is exclusive, so indexes run from 0 to 25.
                word.Append(Letters[_randomGenerator.Next(0, Letters.Length)]);
            }

            return word.ToString();
        }
    }
}
