using System;
using System.Windows.Input;
using KellermanSoftware.Common;
using CyreVan;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class OpenGeneratedFileCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is the selected item, which is null when nothing is selected; nothing
            // happens then.
            string selectedFile = e.Parameter as string;
            if (!string.IsNullOrEmpty(selectedFile))
            {
                //Launch the file with the associated editor
                try
                {
                    FileUtil.OpenWithAssociatedEditor(selectedFile);
                }
                catch (Exception ex)
                {
                    GuiException.HandleException(ex);
                }                
            }
        }

        /// <summary>
        /// It is always enabled; an empty parameter is handled in Executed instead.
        /// </summary>
        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            //Always enabled
            e.CanExecute = true;
        }
    }
}
