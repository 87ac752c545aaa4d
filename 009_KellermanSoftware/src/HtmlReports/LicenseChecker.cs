/*
 * Checks a user name and license key against a product id built from the running assembly's major
 * version. A failed check throws an exception carrying the library's extra information instead of
 * returning false, so callers only ever see true.
 */
using System.Reflection;
using KellermanSoftware.Licensing;

namespace KellermanSoftware.HtmlReports
{
    internal static class LicenseChecker
    {
        public static bool CheckLicense(string userName, string licenseKey)
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            // For an assembly with major version 3 the id becomes HTMLR-V3, so each major version
            // gets its own id.
            string uniqueProductId = "HTMLR-V" + version;
            string productName = "HTML Reports";
            string productLocation = "https://vendor.example/products/html-reports";
            LicensingLibrary licensingLibrary = new LicensingLibrary(uniqueProductId, productName, productLocation, userName, licenseKey);
            if (!licensingLibrary.CheckLicense())
            {
                throw new System.Exception(licensingLibrary.AdditionalInfo);
            }

            return true;
        }
    }
}
