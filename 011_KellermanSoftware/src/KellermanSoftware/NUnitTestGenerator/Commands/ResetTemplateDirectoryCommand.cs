/*
 * Sets the template directory back to the default directory from application settings, then has
 * the main window reset its template watcher.
 */
using System;
using System.Windows.Input;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class ResetTemplateDirectoryCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ApplicationSettings.Instance.TemplateDirectory = ApplicationSettings.Instance.DefaultTemplateDirectory;
                // The setting changes before the cast. If the sender is not a MainWindow, the
                // directory is still reset but the watcher is not updated, and the exception goes
                // to the handler.
                MainWindow mw = (MainWindow)sender;
                mw.UpdateTemplateDirectory();
            }
            catch(Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
