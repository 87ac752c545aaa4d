/*
 * Lets the user pick a folder with the Windows Forms folder dialog and stores it as the output
 * path in the shared application settings. Any failure goes to the common GUI exception handler.
 */
using System;
using System.Windows.Input;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class BrowseOutputDirectoryCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The using block disposes the dialog whether or not a folder was chosen. The
                // dialog does not start at the current output path.
                using (var browseForFolder = new System.Windows.Forms.FolderBrowserDialog())
                {
                    //Save the output directory
                    if (browseForFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Only an OK result changes the setting, so cancelling keeps the previous
                        // output path.
                        ApplicationSettings.Instance.OutputPath = browseForFolder.SelectedPath;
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
