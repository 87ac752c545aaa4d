/*
 * Holds one user-name and license pair. FraudLogic stores a list of these as blocklist records,
 * where License is compared against either a license key or a product code, and an empty License
 * acts as a match-any value for that user name.
 */
namespace KellermanSoftware.Licensing
{
    /// <summary>
    ///     Represents a UserName and License
    /// </summary>
    internal class Entry
    {
        /// <summary>
        ///     Initializes a new instance of the <see
        ///     cref="Entry" /> class
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="license">License key or product code</param>
        public Entry(string userName, string license)
        {
            // Neither value is checked. A null passed in replaces the empty-string defaults of the
            // backing fields.
            _userName = userName;
            _license = license;
        }

        /// <summary>
        ///     The entered user name
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        ///     The license key or product code
        /// </summary>
        public string License
        {
            get { return _license; }
            set { _license = value; }
        }


        /// <summary>
        ///     Backing member for user name
        /// </summary>
        private string _userName = string.Empty;

        /// <summary>
        ///     Backing member for license key or product code
        /// </summary>
        private string _license = string.Empty;
    }
}
