/*
 * Handles the Exit command by shutting down the whole application and keeps it always enabled.
 */
using System.Windows;
using System.Windows.Input;

namespace KellermanSoftware.CheapTaxesForShopify.Commands
{
    static class ExitCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This ends the application, not only the window that raised the command.
            Application.Current.Shutdown();
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
