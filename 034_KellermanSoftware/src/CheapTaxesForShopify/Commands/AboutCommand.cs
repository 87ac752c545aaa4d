/*
 * Shows the About dialog when the About command runs. It fills an AboutSettings object from the
 * project resources, the assembly version and the current license details. The calling window
 * becomes the dialog's owner. CanExecute keeps the command available at all times.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using CyreVan;
using KellermanSoftware.CheapTaxesForShopify.Properties;

namespace KellermanSoftware.CheapTaxesForShopify.Commands
{
    internal static class AboutCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;

            Window window = new AboutWindow(new AboutSettings
                                                {
                                                    CompanyName = Resources.CompanyName,
                                                    ProgramName = Resources.ProductName,
                                                    Version = string.Format("{0} {1}.{2}", Resources.ProductName, ver.Major.ToString(), ver.Minor.ToString()),
                                                    SalesEmail = Resources.SalesEmail,
                                                    SalesPhone = Resources.SalesPhone,
                                                    SupportEmail = Resources.SupportEmail,
                                                    WebSite = Resources.WebSite, LicenseStatus=LicenseManager.GetLicenseInfo()
                                                }) { Owner = sender as Window };
            window.ShowDialog();
        }
        
        
        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
