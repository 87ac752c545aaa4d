/*
 * Lets the user choose how to start: a new project, a recent or other project, or a recent or
 * other database. Each handler stores the choice in Choice, copies the selected list text into
 * Name for the two recent choices, then closes the form so both properties can be read afterwards.
 * On load, both lists are filled with sorted keys from the "RecentFiles" and "RecentDatabases"
 * settings sections.
 */
using TortaliaSoftware.Common;
using TortaliaSoftware.EasyDatabaseCreator.Properties;
using System;
using System.Linq;
using System.Windows.Forms;

namespace TortaliaSoftware.EasyDatabaseCreator
{
    public partial class frmDashboard : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        public DashboardChoice Choice { get; set; }
        /// <summary>
        /// Set only when a recent project or recent database is chosen, to that list entry's text;
        /// otherwise it is never assigned here.
        /// </summary>
        public string Name { get; set; }

        public frmDashboard()
        {
            InitializeComponent();
            // Closing the window without pressing a button leaves Cancel as the result.
            Choice = DashboardChoice.Cancel;
        }

        private void btnNewProject_Click(object sender, EventArgs e)
        {
            Choice = DashboardChoice.NewProject;
            Close();
        }

        private void btnOpenOtherProject_Click(object sender, EventArgs e)
        {
            Choice = DashboardChoice.OpenOtherProject;
            Close();
        }

        private void lstRecentDatabases_DoubleClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when no item is selected, for example after a double-click on
            // empty space below the items, so the form stays open.
            if (lstRecentDatabases.SelectedIndex >= 0)
            {
                Choice = DashboardChoice.OpenRecentDatabase;
                Name = lstRecentDatabases.Text;
                Close();
            }
        }

        private void lstRecentProjects_DoubleClick(object sender, EventArgs e)
        {
            if (lstRecentProjects.SelectedIndex >= 0)
            {
                Choice = DashboardChoice.OpenRecentProject;
                Name = lstRecentProjects.Text;
                Close();
            }
        }

        private void btnOpenRecentProject_Click(object sender, EventArgs e)
        {
            // The button starts disabled and is enabled only with a selection, but this guard
            // still keeps Name from becoming an empty selection.
            if (lstRecentProjects.SelectedIndex >= 0)
            {
                Choice = DashboardChoice.OpenRecentProject;
                Name = lstRecentProjects.Text;
                Close();
            }
        }

        private void btnOpenOtherDatabase_Click(object sender, EventArgs e)
        {
            Choice = DashboardChoice.OpenOtherDatabase;
            Close();
        }

        private void btnOpenRecentDatabase_Click(object sender, EventArgs e)
        {
            if (lstRecentDatabases.SelectedIndex >= 0)
            {
                Choice = DashboardChoice.OpenRecentDatabase;
                Name = lstRecentDatabases.Text;
                Close();
            }
        }

        private void frmDashboard_Load(object sender, EventArgs e)
        {
            SettingsLogic settingsLogic = new SettingsLogic(new SettingsConfig
            {
                CompanyName = "TortaliaSoftware",
                ProjectName = "EasyDatabaseCreator"
            });

            var projects = settingsLogic.GetSettingsForSection("RecentFiles");
            if (projects.Count > 0)
            {
                // Only the keys are listed, in ascending order, so keys "b" and "a" show as "a",
                // "b".
                lstRecentProjects.Items.AddRange(projects.Keys.OrderBy(o => o).ToArray());
            }

            var databases = settingsLogic.GetSettingsForSection("RecentDatabases");
            if (databases.Count > 0)
            {
                lstRecentDatabases.Items.AddRange(databases.Keys.OrderBy(o => o).ToArray());
            }
        }

        private void lstRecentProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the Open Recent button enabled only while an item is selected.
            btnOpenRecentProject.Enabled = lstRecentProjects.SelectedIndex >= 0;
        }

        private void lstRecentDatabases_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOpenRecentDatabase.Enabled = lstRecentDatabases.SelectedIndex >= 0;
        }
    }
}
