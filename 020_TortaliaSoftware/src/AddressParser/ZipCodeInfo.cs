using System.Collections.Generic;

namespace TortaliaSoftware.AddressParser
{
    /// <summary>
    /// One zip code record of ZipDb: the 5 digit zip, its primary city and the other city names accepted for it
    /// </summary>
    internal class ZipCodeInfo
    {
        public ZipCodeInfo()
        {
            AcceptableCities = new List<string>();
        }

        public string Zip { get; set; }

        public string PrimaryCity { get; set; }

        public List<string> AcceptableCities { get; set; }
    }
}
