using System;
using System.IO.IsolatedStorage;
using KellermanSoftware.Common;
using TortaliaSoftware.Licensing;

namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// The suite's licence check: an empty user name and key run a trial of <see cref="TrialDays"/> days
    /// counted from first use; a user name with a key is checked as the Silverlight licensing checks one.
    /// </summary>
    public class LicensingLibrary : ILicenseInterface
    {
        private readonly string _productCode;
        private readonly string _productName;

        public LicensingLibrary(string productCode, string productName, string productUrl, string userName, string licenseKey)
        {
            _productCode = productCode;
            _productName = productName;
            ProductUrl = productUrl;
            UserName = userName;
            LicenseKey = licenseKey;
            TrialDays = 31;
            AdditionalInfo = string.Empty;
        }

        public string ProductUrl { get; private set; }

        /// <summary>The registered user name; empty for the trial.</summary>
        public string UserName { get; set; }

        /// <summary>The licence key; empty for the trial.</summary>
        public string LicenseKey { get; set; }

        /// <summary>Length of a new trial in days.</summary>
        public int TrialDays { get; set; }

        /// <summary>Why the last check passed or failed.</summary>
        public string AdditionalInfo { get; private set; }

        /// <summary>True after a check passed with a user name and key.</summary>
        public bool LicensedUser { get; private set; }

        public string License
        {
            get { return LicenseKey; }
        }

        public bool CheckLicense()
        {
            LicensedUser = false;
            string userName = UserName ?? string.Empty;
            string licenseKey = LicenseKey ?? string.Empty;
            FraudLogic fraud = new FraudLogic(_productCode, _productName, ProductUrl, userName, licenseKey);
            if (!fraud.ValidLicense)
            {
                AdditionalInfo = fraud.AdditionalInfo;
                return false;
            }

            if (userName.Length == 0 && licenseKey.Length == 0)
                return TrialValid();

            // A key is only taken where the licence store can be reached.
            SilverlightLicensing licensing = new SilverlightLicensing();
            LicensedUser = licensing.CheckLicense(_productCode, _productName, userName, licenseKey)
                && licensing.AdditionalInfo != LicensingStrings.StorageUnavailableMessage;
            AdditionalInfo = licensing.AdditionalInfo;
            return LicensedUser;
        }

        /// <summary>
        /// True while the trial runs; the first call starts it.
        /// </summary>
        public bool TrialValid()
        {
            try
            {
                SilverlightLicensing licensing = new SilverlightLicensing();
                string matchingFile = licensing.GetMatchingFile(ShortName, MajorVersion);
                if (matchingFile == null)
                {
                    licensing.GenerateTrialExpirationFile(ShortName, MajorVersion, TrialDays);
                }
                else if (DateTime.Now > licensing.ReadExpirationDate(matchingFile))
                {
                    AdditionalInfo = string.Format(LicensingStrings.TrialExpiredFormat, _productName, LicensingStrings.TrialExpiredContact);
                    return false;
                }
            }
            catch (Exception ex)
            {
                AdditionalInfo = ex.Message;
                return false;
            }

            AdditionalInfo = LicensingStrings.TrialActiveMessage;
            return true;
        }

        /// <summary>
        /// Restarts the trial for the number of days a valid extension code names.
        /// The code is a hex key that decrypts, as licence keys do, to "productCode;days".
        /// </summary>
        public bool ExtendTrial(string code)
        {
            try
            {
                SilverlightLicensing licensing = new SilverlightLicensing();
                string[] parts = licensing.DecryptString(code, LicensingStrings.LicenseKeyPassword).Split(';');
                int days;
                if (parts.Length == 2
                    && string.Equals(parts[0], _productCode, StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(parts[1], out days) && days > 0 && days <= 62)
                {
                    IsolatedStorageFile store = licensing.GetIsolatedStorage();
                    string matchingFile = licensing.GetMatchingFile(ShortName, MajorVersion);
                    if (matchingFile != null)
                        store.DeleteFile(matchingFile);
                    licensing.GenerateTrialExpirationFile(ShortName, MajorVersion, days);
                    AdditionalInfo = "The trial has been extended by " + days + " days.";
                    return true;
                }
            }
            catch (Exception)
            {
            }

            AdditionalInfo = "The trial extension code for " + _productName + " is invalid.";
            return false;
        }

        private string ShortName
        {
            get { return _productCode.Split('-')[0]; }
        }

        private int MajorVersion
        {
            get
            {
                string[] tokens = _productCode.Split('-');
                int major;
                return tokens.Length > 1 && int.TryParse(tokens[1].TrimStart('V', 'v'), out major) ? major : 0;
            }
        }
    }
}
