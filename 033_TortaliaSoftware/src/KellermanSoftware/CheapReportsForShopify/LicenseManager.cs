/*
 * Decides at startup whether the program runs licensed or in trial, and offers registration later.
 * Each entry point builds a fresh LicensingLibrary through CreateLicensingLibrary, checks it, and
 * clears ApplicationSettings.Instance.IsTrialMode for a licensed user; nothing here sets that flag
 * back to true.
 */
using System;
using System.Windows;
using CyreVan;
using KellermanSoftware.CheapReportsForShopify.Properties;
using KellermanSoftware.Licensing;
using KellermanSoftware.Common;
using System.Reflection;

namespace KellermanSoftware.CheapReportsForShopify
{
    internal static class LicenseManager
    {
        static string _license = null;
        public static string License
        {
            get { return _license; }
        }

        public static void Register(Window parentWindow)
        {
            var window = new RegistrationWindow(CreateLicensingLibrary())
            {
                Owner = parentWindow
            };

            var result = window.ShowDialog();

            // Only a dialog closed with a true result leaves trial mode; a cancelled window gives
            // null or false and changes nothing.
            if (result.HasValue && result.Value)
                ApplicationSettings.Instance.IsTrialMode = false;
              
        }

        public static void CheckLicense(Window parentWindow)
        {

            var licLibrary = CreateLicensingLibrary();
            licLibrary.CheckLicense();

            if (licLibrary.LicensedUser)
            {
                ApplicationSettings.Instance.IsTrialMode = false;
                return;
            }

            // After the nag window closes the license is checked again, so a registration made
            // inside it counts in this run, and a failed check shuts the application down.
            var window = new NagWindow(licLibrary, Resources.WebSite) {Owner = parentWindow};
            window.ShowDialog();

            if (!licLibrary.CheckLicense())
            {
                Application.Current.Shutdown();
            }

            if (licLibrary.LicensedUser)
            {
                ApplicationSettings.Instance.IsTrialMode = false;
            }

            _license = licLibrary.License;
        }

        public static string GetLicenseInfo()
        {
            var licLibrary = CreateLicensingLibrary();
            licLibrary.CheckLicense();
            return licLibrary.AdditionalInfo;
        }

        private static LicensingLibrary CreateLicensingLibrary()
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            var result = new LicensingLibrary(string.Format(Resources.ProductCode, ver.Major.ToString()) , Resources.ProductName,
                Resources.WebSite, string.Empty, string.Empty) { TrialDays = int.Parse(Resources.TrialDays) };

            return result;
        }
        
    }
}
