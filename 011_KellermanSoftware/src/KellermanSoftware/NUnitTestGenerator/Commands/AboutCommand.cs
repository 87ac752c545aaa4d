/*
 * Shows a modal about window filled with resource strings, the running assembly's major and minor
 * version, and the license status. The window is owned by the window that raised the command, and
 * the command is always enabled.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class AboutCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            Window aboutWindow = new AboutWindow(new AboutSettings
            {
                CompanyName = Properties.Resources.CompanyName,
                ProgramName = Properties.Resources.ProductName,
                Version = string.Format("{0} {1}.{2}", Properties.Resources.ProductName, version.Major, version.Minor),
                SalesEmail = Properties.Resources.SalesEmail,
                SalesPhone = Properties.Resources.SalesPhone,
                SupportEmail = Properties.Resources.SupportEmail,
                WebSite = Properties.Resources.WebSite,
                LicenseStatus = LicenseManager.GetLicenseInfo()
            });

            // If the sender is not a Window, the 'as' cast yields null and the dialog opens with
            // no owner.
            aboutWindow.Owner = sender as Window;
            aboutWindow.ShowDialog();
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
