using System;
using System.IO;
using System.Windows.Input;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class ProcessCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)sender;

            //Try to create the directory
            if (!Directory.Exists(ApplicationSettings.Instance.OutputPath))
            {
                // The output directory is created on demand; if that fails, an error is shown and
                // generation does not start.
                try
                {
                    Directory.CreateDirectory(ApplicationSettings.Instance.OutputPath);
                }
                catch
                {
                    MessageBoxManager.ShowError(
                        String.Format(Properties.Resources.CreateOutputDirectoryError,ApplicationSettings.Instance.OutputPath),
                        "Error");

                    return;
                }                
            }

            //Send the file list and log to the async processor
            mw.Generator.GenerateAsync(mw.ChosenFiles, mw.TestFiles);
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)sender;
            string templateFullPath = Path.Combine(ApplicationSettings.Instance.TemplateDirectory, ApplicationSettings.Instance.SelectedTemplate);

            //Only allow a processing command if there are chosen files and a template
            e.CanExecute = mw.ChosenFiles.Count > 0 && File.Exists(templateFullPath);
        }
    }
}
