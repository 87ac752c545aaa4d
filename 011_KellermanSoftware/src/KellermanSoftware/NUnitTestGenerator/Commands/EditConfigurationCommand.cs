/*
 * Opens the configuration dialog loaded with the current settings and saves the edited
 * configuration only when the dialog is accepted. CanExecute reports the command as enabled every
 * time.
 */
using System.Windows.Input;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    internal static class EditConfigurationCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Owner is null when the sender is not a Window, and the dialog then has no owner.
            ConfigurationWindow dialog = new ConfigurationWindow( ApplicationSettings.Instance.GetConfiguration())
                                         {
                                             Owner = sender as System.Windows.Window
                                         };

            dialog.ShowDialog();

            // DialogResult is a nullable bool, so cancelling or closing leaves it false or null
            // and nothing is saved.
            if (dialog.DialogResult == true)
            {
                ApplicationSettings.Instance.SaveConfiguration(dialog.Configuration);
            }
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
