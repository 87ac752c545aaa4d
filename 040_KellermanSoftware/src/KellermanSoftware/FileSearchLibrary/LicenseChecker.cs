/*
 * Builds a product code from the executing assembly's major version, so major 5 gives "FSL-V5",
 * and asks LicensingLibrary to validate the user name and key against it. A failed check throws a
 * plain Exception carrying the library's AdditionalInfo. Success returns true, so callers only
 * ever observe failure through the exception.
 */
using System;
using System.Reflection;
using KellermanSoftware.Licensing;
// ReSharper disable UnusedVariable

namespace KellermanSoftware.FileSearchLibrary
{
    internal static class LicenseChecker
    {
        public static bool CheckLicense(string userName, string licenseKey)
        {
            string majorVersion = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            string productCode = "FSL-V" + majorVersion;
            string productName = "File Search Library";
            string productURL = "https://vendor.example/products/file-search-library";

            LicensingLibrary licenseLibrary = new LicensingLibrary(productCode, productName, productURL, userName, licenseKey);
            
            if (!licenseLibrary.CheckLicense())
            {
                throw new Exception(licenseLibrary.AdditionalInfo);
            }

            return true;
        }
    }
}
