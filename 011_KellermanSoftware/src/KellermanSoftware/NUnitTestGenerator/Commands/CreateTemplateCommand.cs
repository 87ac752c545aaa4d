/*
 * Asks for a location with a save dialog, writes an empty UTF-8 file there and opens it through
 * the shell so the user can start writing a template. Errors are reported through the GUI
 * exception handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Input;
using KellermanSoftware.Common;
using CyreVan;
using Microsoft.Win32;

namespace KellermanSoftware.NUnitTestGenerator.Commands
{
    /// <summary>
    ///  Instead of using App.xaml.cs to track the command this static class is used
    /// </summary>
    static class CreateTemplateCommand
    {
        public static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                SaveFileDialog sfd = new SaveFileDialog();

                if (sfd.ShowDialog() == true)
                {
                    // WriteAllText replaces any file already at that path with empty content.
                    File.WriteAllText(sfd.FileName, string.Empty, Encoding.UTF8);
                    // The dialog sets no initial folder, so the new file is not placed in the
                    // template directory unless the user browses there.
                    ProcessUtil.Shell(sfd.FileName, string.Empty, ProcessWindowStyle.Normal, false);
                }    
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }   
        }

        public static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            //Nothing to prevent this from executing
            e.CanExecute = true;
        }
    }
}
