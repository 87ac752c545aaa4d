/*
 * Ends the whole application on Exit, whichever window raised it; CanExecute always reports true,
 * so Exit is never disabled.
 */
using System.Windows.Input;
using System.Windows;

namespace KellermanSoftware.CheapReportsForShopify.Commands
{
    static class ExitCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
