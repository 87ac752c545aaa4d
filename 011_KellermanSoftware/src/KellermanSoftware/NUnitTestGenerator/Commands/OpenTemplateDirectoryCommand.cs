/*
 * Opens the template directory through the shell, and is enabled only while that directory exists
 * on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class OpenTemplateDirectoryCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Process.Start(ApplicationSettings.Instance.TemplateDirectory);
            }
            catch (Exception ex)
            {
                // This catches failures such as the directory being removed between the enable
                // check and the click.
                GuiException.HandleException(ex);
            }
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Directory.Exists returns false for a null or empty path, which keeps the command
            // disabled.
            e.CanExecute = Directory.Exists(ApplicationSettings.Instance.TemplateDirectory);
        }
    }
}
