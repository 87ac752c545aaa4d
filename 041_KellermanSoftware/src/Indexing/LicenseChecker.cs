using KellermanSoftware.Licensing;

namespace Indexing
{
    /// <summary>
    /// The licence check of OpenDatabase. No user name and key: a trial of 31 days from the first
    /// use, kept in the user's isolated store; a user name with a key: the key is checked. The
    /// work is the suite's licensing library's.
    /// </summary>
    internal sealed class LicenseChecker
    {
        public string ErrorMessage { get; private set; }

        public bool IsValidLicense(string productId, string productName, int maxLast, string userName, string licenseKey)
        {
            var library = new LicensingLibrary(productId, productName, string.Empty, userName, licenseKey);
            bool valid = library.CheckLicense();
            ErrorMessage = library.AdditionalInfo;
            return valid;
        }
    }
}
