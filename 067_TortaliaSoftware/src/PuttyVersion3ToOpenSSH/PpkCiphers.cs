/*
 * Maps a cipher name to its descriptor and factory; lookup is exact and case-sensitive.
 */
using System.Linq;

namespace PuttyVersion3ToOpenSSH
{
    class PpkCiphers
    {
        private static PpkCipherInfo[] All()
        {
            return new[] {
          new PpkCipherInfo("none", 1, 0, 0, () => new PpkCipherNone()),
          new PpkCipherInfo("aes256-cbc", 16, 32, 16, () => new PpkCipherAes256("CBC"))
            };
        }

        public static PpkCipherInfo Get(string name)
        {
            // First throws InvalidOperationException when no name matches.
            return All().First(t => t.Name == name);
        }
    }
}
