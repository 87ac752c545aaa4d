/*
 * Shows the CyreVan.AboutWindow dialog modally, filled from the resource strings, the running
 * assembly's version and LicenseManager.GetLicenseInfo(). A window reaches it through
 * CommandsBinder.BindAboutCommand.
 */
using System;
using System.Windows.Input;
using System.Reflection;
using System.Windows;

namespace KellermanSoftware.CheapReportsForShopify.Commands
{
    static class AboutCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;

            CyreVan.AboutWindow frm = new CyreVan.AboutWindow(new CyreVan.AboutSettings() { CompanyName = Properties.Resources.CompanyName, ProgramName = Properties.Resources.ProductName, Version = string.Format("{0} {1}.{2}", Properties.Resources.ProductName, appVersion.Major.ToString(), appVersion.Minor.ToString()), SalesEmail = Properties.Resources.SalesEmail, SalesPhone = Properties.Resources.SalesPhone, SupportEmail = Properties.Resources.SupportEmail, WebSite = Properties.Resources.WebSite, LicenseStatus = LicenseManager.GetLicenseInfo() });
            // When the sender is not a Window, the cast yields null and the dialog opens with no
            // owner.
            Window parentWindow = sender as Window;
            frm.Owner = parentWindow;
            frm.ShowDialog();
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
