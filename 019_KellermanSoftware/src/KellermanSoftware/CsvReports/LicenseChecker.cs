/*
 * Validates a user name and license key through the licensing library, using an application code
 * built from this assembly's major version (major version 3 gives "CSV-V3"). A failed check throws
 * an exception carrying the library's additional information; otherwise the method returns true.
 */
using System;
using System.Reflection;
using KellermanSoftware.Licensing;

namespace KellermanSoftware.CsvReports
{
    internal static class LicenseChecker
    {
        public static bool CheckLicense(string userName, string licenseKey)
        {
            var majorVersion = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();

            var appCode = string.Concat("CSV-V", majorVersion);
            var appName = "CSV Reports";
            var link = "https://vendor.example/products/csv-reports";

            var license = new LicensingLibrary(appCode, appName, link, userName, licenseKey);

            if (!license.CheckLicense()) throw new Exception(license.AdditionalInfo);

            return true;
        }
    }
}
