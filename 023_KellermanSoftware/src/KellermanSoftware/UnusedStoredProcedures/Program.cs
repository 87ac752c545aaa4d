/*
 * Starts the Windows Forms application on an STA thread: enables visual styles, selects GDI text
 * rendering for new controls, then runs frmUnused until that form closes.
 */
using System;
using System.Windows.Forms;

namespace KellermanSoftware.UnusedStoredProcedures
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        // ReSharper disable once UnusedMember.Local
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmUnused());
        }
    }
}
