namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// What ReadableNonsenseLogic and UnreadableLogic share: made up lower case words of 1 to 8 letters
    /// </summary>
    abstract class GeneratedWordLogic
    {
        private const int MinWordLength = 1;
        private const int MaxWordLength = 8;
        protected readonly RandomGenerator _randomGenerator = new RandomGenerator();

        public int GetMinWordLength()
        {
            return MinWordLength;
        }

        public int GetMaxWordLength()
        {
            return MaxWordLength;
        }

        public string Generate(int randomLength)
        {
            if (randomLength < MinWordLength)
                randomLength = MinWordLength;

            if (randomLength > MaxWordLength)
                randomLength = MaxWordLength;

            return MakeWord(randomLength);
        }

        public string Generate(int fromLength, int toLength)
        {
            if (fromLength < MinWordLength)
                fromLength = MinWordLength;

            if (toLength > MaxWordLength)
                toLength = MaxWordLength;

            //No room for a longer word: the shortest allowed
            if (toLength < fromLength)
                return Generate(fromLength);

            return Generate(_randomGenerator.Next(fromLength, toLength + 1));
        }

        /// <summary>
        /// A word of exactly this many lower case letters
        /// </summary>
        protected abstract string MakeWord(int length);
    }
}
