using System;
using System.Text;
using System.Linq;
using System.Security.Cryptography;

namespace KellermanSoftware.NetCachingLibrary
{
	internal class StringUtil
	{
        public static long GetInt64HashCode(string text)
        {
            // Null maps to -1 and empty to 0 without hashing, so those two values are reserved for
            // these inputs.
            if (text == null)
                return -1;

            if (text == string.Empty)
                return 0;

            var bytes = Encoding.Unicode.GetBytes(text);
            using (var cryptoService = SHA256.Create())
            {
                var bytesHash = cryptoService.ComputeHash(bytes);
                // Folds the 32-byte SHA-256 digest into 64 bits by XORing its four 8-byte blocks,
                // read at offsets 0, 8, 16 and 24.
                return new[] { 0, 8, 16, 24 }
                        .Select(i => BitConverter.ToInt64(bytesHash, i))
                        .Aggregate((x, y) => x ^ y);
            }
        }
        
		/// <summary>
		/// Removes a text from the end of a string.  Will not remove the middle of the string
		/// </summary>
		/// <param name="sIn">Main string</param>
		/// <param name="sTakeOff">Substring to remove from the end</param>
		/// <returns>A string with the end piece removed</returns>
		public static string TakeOffEnd(string sIn, string sTakeOff)
		{
			string sOut = sIn;

			// Removes one occurrence only, e.g. "a,b,," becomes "a,b,". A null sIn throws.
			if ((sIn.Length > 0) && sIn.EndsWith(sTakeOff))
				sOut = sIn.Substring(0, sIn.Length - sTakeOff.Length);

			return sOut;
		}

	}
}
