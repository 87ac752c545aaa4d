/*
 * Copies the selected template to a new file in the template directory under a name the user
 * types, keeping the original's extension. The copy then becomes the selected template. The
 * command is enabled only while the selected template file exists.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using KellermanSoftware.Common;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class CloneTemplateCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)sender;
            InputWindow inputWindow;

            // Prompts again until a non-empty name is entered. Cancelling or closing the prompt
            // returns without copying anything.
            while (true)
            {
                inputWindow = new InputWindow("Clone", Properties.Resources.CloneTemplatePrompt) {Owner = mw};
                bool? result = inputWindow.ShowDialog();

                if (result == true)
                {
                    if (string.IsNullOrEmpty(inputWindow.Input))
                    {
                        MessageBox.Show("File name is required", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    return;
                }
            }


            // Any folder or extension the user typed is dropped. For example, the input
            // sub\MyTest.txt with the selected template Default.cs gives MyTest.cs in the template
            // directory.
            string userInput = Path.GetFileNameWithoutExtension(inputWindow.Input);
            string extension = Path.GetExtension(ApplicationSettings.Instance.SelectedTemplate); 
            string newName = Path.Combine(ApplicationSettings.Instance.TemplateDirectory,userInput+extension);            
            // The copy target is the path returned here, not the one built above.
            newName = FileUtil.RenameIfFileExists(newName);

            try
            {
                File.Copy(Path.Combine(ApplicationSettings.Instance.TemplateDirectory, ApplicationSettings.Instance.SelectedTemplate), newName);
                // Only the file name is stored, because each use of the selected template in these
                // commands combines it with the template directory.
                ApplicationSettings.Instance.SelectedTemplate = Path.GetFileName(newName);
            }
            catch(Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string selectedFilename = Path.Combine(ApplicationSettings.Instance.TemplateDirectory, ApplicationSettings.Instance.SelectedTemplate);
            e.CanExecute = File.Exists(selectedFilename);
        }
    }
}
