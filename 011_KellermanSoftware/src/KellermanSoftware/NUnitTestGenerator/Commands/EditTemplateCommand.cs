using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using KellermanSoftware.Common;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class EditTemplateCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {            
            // The path is built outside the try; CanExecute only allows this command when the file
            // exists.
            string filename = Path.Combine(ApplicationSettings.Instance.TemplateDirectory, ApplicationSettings.Instance.SelectedTemplate);            
            try
            {
                //Edit the selected file
                ProcessUtil.Shell(filename, string.Empty, ProcessWindowStyle.Normal, false);
            }
            catch(Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        /// <summary>
        /// Editing is disabled when no existing template file is selected.
        /// </summary>
        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string selectedFilename = Path.Combine(ApplicationSettings.Instance.TemplateDirectory, ApplicationSettings.Instance.SelectedTemplate);
            //Only allow edit to a valid file
            e.CanExecute = File.Exists(selectedFilename);
        }
    }
}
