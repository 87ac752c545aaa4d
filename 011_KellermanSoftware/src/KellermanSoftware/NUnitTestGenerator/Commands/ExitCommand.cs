/*
 * Shuts down the whole application when invoked, and reports the command as enabled every time it
 * is queried.
 */
using System.Windows;
using System.Windows.Input;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    internal static class ExitCommand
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
