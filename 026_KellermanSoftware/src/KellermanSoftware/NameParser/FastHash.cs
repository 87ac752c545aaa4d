/*
 * Computes the 32-bit FNV-1a hash of a string by XORing each UTF-16 char into the hash before
 * multiplying by the prime. A null string yields 0, and an empty string yields the offset basis.
 */
namespace KellermanSoftware.NameParser
{
    internal sealed class FastHash
    {
        private const uint FNV_OFFSET_BASIS_32 = 2166136261;
        private const uint FNV_PRIME_32 = 16777619;

        internal static uint ComputeStringHash(string s)
        {
            uint h = default(uint);
            if (s != null)
            {
                h = FNV_OFFSET_BASIS_32;
                for (int i = 0; i < s.Length; i++)
                {
                    h = (s[i] ^ h) * FNV_PRIME_32;
                }
            }
            return h;
        }
    }
}
