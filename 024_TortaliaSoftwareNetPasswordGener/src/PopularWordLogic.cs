/*
 * Chooses words of a requested length from the shared PasswordConfig.Words list. Each public
 * method first calls PopulateLengthIndex, which lowercases, deduplicates and sorts the list by
 * length, then maps each length to the index of its first word. The Generate overloads clamp the
 * requested lengths to the shortest and longest word and draw a random index between the start of
 * one length's run and the start of the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.NetPasswordGenerator
{
    class PopularWordLogic
    {
        /// <summary>
        /// Both fields are static, so every instance shares one index; -1 never equals a list
        /// count, which forces a build on first use.
        /// </summary>
        static int _totalLength = -1;
        static Dictionary<int, int> _lengthIndex = new Dictionary<int, int>();
        private RandomGenerator _randomGenerator;
        private object _locker = new object();

        public PopularWordLogic()
        {
            _randomGenerator = new RandomGenerator();
        }

        public int GetMinWordLength()
        {
            PopulateLengthIndex();
            return PasswordConfig.Words[0].Length;
        }

        public int GetMaxWordLength()
        {
            PopulateLengthIndex();
            return PasswordConfig.Words[_totalLength - 1].Length;
        }

        public string Generate(int randomLength)
        {
            PopulateLengthIndex();

            int minLength = GetMinWordLength();
            int maxLength = GetMaxWordLength();

            if (randomLength < minLength)
            {
                randomLength = minLength;
            }

            if (randomLength > maxLength)
            {
                randomLength = maxLength;
            }

            int index;
            if (randomLength == minLength)
            {
                index = _randomGenerator.Next(0, _lengthIndex[minLength + 1]);
            }
            else if (randomLength == maxLength)
            {
                index = _randomGenerator.Next(_lengthIndex[randomLength], _totalLength);
            }
            else
            {
                // With the map from the build example, Generate(4) is neither the shortest nor the
                // longest length, so it calls Next(2, 4), the run that holds "lamp" and "tree".
                index = _randomGenerator.Next(_lengthIndex[randomLength], _lengthIndex[randomLength + 1]);
            }

            return PasswordConfig.Words[index];
        }

        public string Generate(int fromLength, int toLength)
        {
            PopulateLengthIndex();

            int minLength = GetMinWordLength();
            int maxLength = GetMaxWordLength();

            if (fromLength < minLength)
            {
                fromLength = minLength;
            }

            if (toLength > maxLength)
            {
                toLength = maxLength;
            }

            int index;

            // The branches key on toLength, so at minLength the range is just the shortest words
            // whatever fromLength is, and at maxLength it runs from fromLength to the longest
            // words.
            if (toLength == minLength)
            {
                index = _randomGenerator.Next(0, _lengthIndex[toLength + 1]);
            }
            else if (toLength == maxLength)
            {
                index = _randomGenerator.Next(_lengthIndex[fromLength], _totalLength);
            }
            else
            {
                index = _randomGenerator.Next(_lengthIndex[fromLength], _lengthIndex[toLength + 1]);
            }

            return PasswordConfig.Words[index];
        }

        private void PopulateLengthIndex()
        {
            lock (_locker)
            {
                //Already populated
                if (_totalLength == PasswordConfig.Words.Count)
                    return;

                if (PasswordConfig.Words.Any(o => o == null))
                    throw new ArgumentException("PasswordConfig.Words, no words may be null");

                // Distinct after ToLower merges "Cat" and "cat", so the count can shrink; sorting
                // by length puts the shortest word at index 0 and the longest at the end, where
                // GetMinWordLength and GetMaxWordLength read them.
                PasswordConfig.Words = PasswordConfig.Words.Select(o => o.ToLower()).Distinct().OrderBy(o => (o ?? string.Empty).Length).ToList();

                _totalLength = PasswordConfig.Words.Count;
                _lengthIndex = new Dictionary<int, int>();
                int minLength = PasswordConfig.Words[0].Length;

                _lengthIndex.Add(minLength, 0);

                // Records the first index of each new length. For
                // ["cat","dog","lamp","tree","apple"] the map becomes {3:0, 4:2, 5:4} with
                // _totalLength 5, and lengths absent from the list get no key.
                for (int index = 0; index < PasswordConfig.Words.Count; index++)
                {
                    int currentLength = PasswordConfig.Words[index].Length;

                    if (currentLength > minLength)
                    {
                        _lengthIndex.Add(currentLength, index);
                        minLength = PasswordConfig.Words[index].Length;
                    }
                }
            }
        }
    }
}
