using System;
using System.Windows.Forms;

namespace TortaliaSoftware.EasyDatabaseCreator
{
    internal static class Program
    {
        /// <summary>
        /// The dashboard picks the start action; the main window then runs it
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            DashboardChoice choice;
            string name;

            using (frmDashboard dashboard = new frmDashboard())
            {
                dashboard.ShowDialog();
                choice = dashboard.Choice;
                name = dashboard.Name;
            }

            if (choice == DashboardChoice.Cancel)
                return;

            Application.Run(new frmMain(choice, name));
        }
    }
}
