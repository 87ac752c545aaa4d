using System;
using System.Reflection;
using KellermanSoftware.Licensing;

namespace KellermanSoftware.ConfigHelper
{
    /// <summary>
    /// Both constructors of AppSettingsReaderWriter call this, so constructing one throws when the
    /// license check fails (the same shape as the other libraries' LicenseChecker).
    /// </summary>
    internal static class LicenseChecker
    {
        public static bool CheckLicense(string userName, string licenseKey)
        {
            string majorVersion = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            string productCode = "CONFIG-V" + majorVersion;
            string productName = "Config Helper";
            string productURL = "https://vendor.example/products/config-helper";

            LicensingLibrary licenseLibrary = new LicensingLibrary(productCode, productName, productURL, userName, licenseKey);

            if (!licenseLibrary.CheckLicense())
            {
                throw new Exception(licenseLibrary.AdditionalInfo);
            }

            return true;
        }
    }
}
