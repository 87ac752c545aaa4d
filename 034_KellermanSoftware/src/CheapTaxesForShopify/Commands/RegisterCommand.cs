/*
 * Handles the Register command by handing the window that raised it to licensing registration, and
 * keeps the command always enabled.
 */
using System.Windows;
using System.Windows.Input;
using KellermanSoftware.Licensing;

namespace KellermanSoftware.CheapTaxesForShopify.Commands
{
    static class RegisterCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender is the element holding the binding, normally the window; if it is not a
            // Window, a null is passed.
            LicenseManager.Register(sender as Window);
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
