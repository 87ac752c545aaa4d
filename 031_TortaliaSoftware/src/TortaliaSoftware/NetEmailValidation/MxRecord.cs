using System.Collections.Generic;

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    ///     The result of an MX Record lookup (MxRecord for a domain)
    /// </summary>
    internal class MxRecord
    {
        /// <summary>
        ///     A list of valid MxRecord servers
        /// </summary>
        public List<string> MxRecords = new List<string>();

        /// <summary>
        ///     A preferred MxRecord
        /// </summary>
        public string PreferredMxRecord = string.Empty;
    }
}
