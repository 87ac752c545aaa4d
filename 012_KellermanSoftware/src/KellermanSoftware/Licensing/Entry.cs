/*
 * Holds one user-name and license pair for FraudLogic's deny list; FraudLogic matches UserName as
 * a prefix of the checked name and treats an empty License as matching any license.
 */
namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// This class is used internally by the FraudLogic class
    /// </summary>
    class Entry
    {
        /// <summary>
        /// Matched with StartsWith, so this is a name prefix rather than a full name.
        /// </summary>
        string _userName = string.Empty;
        string _license = string.Empty;

        /// <summary>
        /// This class is used internally by the FraudLogic class
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="license"></param>
        public Entry(string userName, string license)
        {
            // Values are stored as given; FraudLogic later reads their Length, so null would throw
            // there.
            _userName = userName;
            _license = license;
        }

        /// <summary>
        /// Offending username
        /// </summary>
        public string UserName { get { return _userName; } set { _userName = value; } }

        /// <summary>
        /// Offending license number
        /// </summary>
        public string License { get { return _license; } set { _license = value; } }
    }
}
