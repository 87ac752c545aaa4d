/*
 * Lets the user choose a template directory, starting from the current one, and saves the choice
 * in application settings. It then asks the main window to reset its template directory watcher so
 * the template list follows the new folder.
 */
using System;
using System.Windows.Input;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class BrowseTemplateDirectoryCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //Choose a template directory
            try
            {
                using (var browseForFolder = new System.Windows.Forms.FolderBrowserDialog())
                {
                    browseForFolder.SelectedPath = ApplicationSettings.Instance.TemplateDirectory;
                    if (browseForFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ApplicationSettings.Instance.TemplateDirectory = browseForFolder.SelectedPath;

                        // The cast needs the command to be bound on a MainWindow. Any other sender
                        // throws InvalidCastException after the setting has already been saved,
                        // and the catch below reports it.
                        MainWindow mw = (MainWindow)sender;
                        mw.UpdateTemplateDirectory();
                    }
                }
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
