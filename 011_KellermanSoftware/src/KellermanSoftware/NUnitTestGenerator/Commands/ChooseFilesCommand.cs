using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using KellermanSoftware.Common;
using CyreVan;
using Microsoft.Win32;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class ChooseFilesCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                MainWindow mw = (MainWindow)sender;

                OpenFileDialog dlg = new OpenFileDialog
                                         {
                                             Title = Properties.Resources.ChooseFilesTitle,
                                             Multiselect = true,
                                             Filter = Properties.Resources.FilesFilter
                                         };

                // FileOk validates the selection before the dialog closes, so the dialog can stay
                // open when a file is invalid.
                dlg.FileOk += OpenFileDialog_FileOk;

                if (dlg.ShowDialog(mw) == true)
                {
                    // A successful choice replaces the previous list.
                    mw.ChosenFiles.Clear();
                    foreach (string filename in dlg.FileNames)
                    {
                        mw.ChosenFiles.Add(filename);
                    }

                    //If no output path specified save the output path
                    if (string.IsNullOrEmpty(ApplicationSettings.Instance.OutputPath) && dlg.FileNames.Length > 0)
                    {
                        // As with drops, a default output path of a Tests subfolder next to the
                        // first file is set only when empty.
                        ApplicationSettings.Instance.OutputPath = Path.Combine(FileUtil.ExtractPath(dlg.FileNames[0]), "Tests");
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// The file open dialog is closing now validate the file (.cs file only)
        /// </summary>
        private static void OpenFileDialog_FileOk(object sender, CancelEventArgs e)
        {
            //Check any filenames in the list
            foreach (string filename in ((OpenFileDialog)sender).FileNames)
            {
                // True is passed here, unlike the drag check; the validator shows its own message.
                if (InputFileValidator.CheckIsValid(filename, true))
                {
                    e.Cancel = false;
                }
                else
                {
                    //Box already shown stop the closing of the file dialog so user can fix problem
                    e.Cancel = true;
                    // The first invalid file keeps the dialog open and the rest are not checked.
                    return;
                }
            }
        }
    }
}
