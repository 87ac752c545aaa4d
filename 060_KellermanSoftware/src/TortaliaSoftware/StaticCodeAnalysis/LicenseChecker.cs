using System;
using System.Reflection;
using KellermanSoftware.Licensing;

namespace TortaliaSoftware.StaticCodeAnalysis
{
    /// <summary>
    /// Both QualityLogic constructors call this first, so constructing one throws when the license
    /// check fails.
    /// </summary>
    internal static class LicenseChecker
    {
        public static bool CheckLicense(string userName, string licenseKey)
        {
            // The product code follows the assembly major version, e.g. major 1 gives "SCA-V1".
            string majorVersion = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            string productCode = "SCA-V" + majorVersion;
            string productName = "Static Code Analysis";
            string productURL = "https://vendor.example/products/static-code-analysis";

            LicensingLibrary licenseLibrary = new LicensingLibrary(productCode, productName, productURL, userName, licenseKey);

            if (!licenseLibrary.CheckLicense())
            {
                throw new Exception(licenseLibrary.AdditionalInfo);
            }

            return true;
        }
    }
}
