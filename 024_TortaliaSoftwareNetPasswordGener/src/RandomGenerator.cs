using System;
using System.Security.Cryptography;

namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// Cryptographically strong random numbers for password generation
    /// </summary>
    class RandomGenerator
    {
        private static readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();

        /// <summary>
        /// A random number from minValue up to but not including maxValue; minValue when they are equal
        /// </summary>
        public int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue)
                throw new ArgumentOutOfRangeException(nameof(minValue), "minValue cannot be greater than maxValue");

            uint range = (uint)(maxValue - minValue);
            if (range == 0)
                return minValue;

            //Reject values past the last whole multiple of range so every result is equally likely
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            byte[] bytes = new byte[4];
            uint value;
            do
            {
                lock (_rng)
                {
                    _rng.GetBytes(bytes);
                }
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);

            return (int)(minValue + value % range);
        }
    }
}
