/*
 * Passes the window that raised Register to LicenseManager.Register; a sender that is not a Window
 * arrives as null. The command is always enabled.
 */
using System.Windows;
using System.Windows.Input;

namespace KellermanSoftware.CheapReportsForShopify.Commands
{
    static class RegisterCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Window parentWindow = sender as Window;
            LicenseManager.Register(parentWindow);
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
