/*
 * Builds an application prefix from the executing assembly's major version, so major version 3
 * gives "PGEN-V3", then passes it to a LicensingLibrary with fixed product details and the
 * caller's user name and key. The method returns true or throws; it never returns false.
 */
using System;
using System.Reflection;
using TortaliaSoftware.Licensing;

namespace TortaliaSoftware.NetPasswordGenerator
{
    static class LicenseChecker
    {
        public static bool CheckLicense(string userName, string licenseKey)
        {
            string strMajorVersion = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            string strApplicationPrefix = "PGEN-V" + strMajorVersion;
            string strProductName = "NET Password Generator";
            string strEmail = "https://products.example/net-password-generator";
            LicensingLibrary l = new LicensingLibrary(strApplicationPrefix, strProductName, strEmail, userName,
                licenseKey);
            if (l.CheckLicense() == false)
                throw new Exception(l.AdditionalInfo);

            return true;
        }
    }
}
