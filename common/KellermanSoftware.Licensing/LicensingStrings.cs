using System;

namespace TortaliaSoftware.Licensing
{
    internal sealed partial class SilverlightLicensing
    {
        private static byte[] HexStringToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        internal DateTime ReadExpirationDate(string matchingFile)
        {
            return GetExpirationDate(matchingFile);
        }

        /// <summary>
        ///     The clock the caching product's CacheInfo dates and expiry checks read.
        /// </summary>
        internal static DateTime DateTimeNow
        {
            get { return DateTime.Now; }
        }
    }

    internal static class LicensingStrings
    {
        public const string CipherKey = "NinjaDB";
        public const string CipherSeed = CipherKey;
        public const string ComponentShortName1 = "NinjaDatabase";
        public const string ComponentShortName2 = "NinjaDatabaseLite";
        public const string ComponentShortName3 = "NinjaSockets";
        public const string ComponentShortName4 = "NinjaSerialization";
        public const string SuiteShortName = "FreeDatabaseLite";
        public const string ExpirationDateReadFormat = "MM/dd/yyyy HH:mm:ss";
        public const string ExpirationDateWriteFormat = ExpirationDateReadFormat;
        public const string KeyDerivationSalt = "jhjkehrkjhfkjdshfkjud";
        public const string LicenseKeyPassword = "LICENSE_PASSWORD";
        public const string TrialFilePassword = "Firefly";
        public const string NewLicensePrefix = ";";
        public const string NewTargetFormat = "{0};{1}";
        public const string OldTargetFormat = "{0};{1};{2}";
        public const string TrialFileSearchPattern = "*.dat";
        public const string TrialFileMatchFormat = "{0}-{1}-";
        public const string TrialFileNameFormat = "{0}-{1}-{2}.dat";
        public const string TrialExpirationTooLong = "There is a security bug if the expirationDays is more than 62 days.";
        public const string StorageUnavailableMessage = "Checking license failed, but we could not generate TrialExpiration.dat because we lack additional permission";
        public const string TrialActiveMessage = "Trial version";
        public const string TrialExpiredFormat = "The trial period for {0} has expired. {1}";
        public const string TrialExpiredContact = "Please purchase a license.";
        public const string LicenseMatchedMessage = "The license is valid.";
        public const string LicenseCoveredMessage = "The license is valid for this product.";
        public const string InvalidLicenseFormat = "The license specified for Product:{0} is invalid. {1}";
        public const string InvalidLicenseContact = "Please verify the user name and license key.";
    }
}
