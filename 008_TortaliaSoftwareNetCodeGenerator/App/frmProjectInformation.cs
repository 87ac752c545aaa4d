using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace TortaliaSoftware.NetCodeGenerator
{
    /// <summary>
    /// Company and project names and namespaces of the project; OK saves them into it
    /// </summary>
    public class frmProjectInformation : KryptonForm, IProjectInformationView
    {
        private readonly KryptonTextBox txtCompanyName = new KryptonTextBox { Dock = DockStyle.Fill };
        private readonly KryptonTextBox txtCompanyNamespace = new KryptonTextBox { Dock = DockStyle.Fill };
        private readonly KryptonTextBox txtProjectName = new KryptonTextBox { Dock = DockStyle.Fill };
        private readonly KryptonTextBox txtProjectNamespace = new KryptonTextBox { Dock = DockStyle.Fill };

        public frmProjectInformation(CodeGenProject project)
        {
            Project = project;
            Text = "Project Information";
            DialogLayout.Build(this, new Size(460, 200),
                new[] { "Company Name", "Company Namespace", "Project Name", "Project Namespace" },
                new Control[] { txtCompanyName, txtCompanyNamespace, txtProjectName, txtProjectNamespace },
                Save);
            Presenter = new ProjectInformationPresenter(this);
            Presenter.Load();
        }

        public ProjectInformationPresenter Presenter { get; private set; }

        public CodeGenProject Project { get; set; }

        public new string CompanyName { get => txtCompanyName.Text; set => txtCompanyName.Text = value; }

        public string CompanyNamespace { get => txtCompanyNamespace.Text; set => txtCompanyNamespace.Text = value; }

        public string ProjectName { get => txtProjectName.Text; set => txtProjectName.Text = value; }

        public string ProjectNamespace { get => txtProjectNamespace.Text; set => txtProjectNamespace.Text = value; }

        /// <summary>
        /// Saves the fields into the project and closes with OK
        /// </summary>
        public void Save()
        {
            Presenter.Save();
            DialogResult = DialogResult.OK;
        }
    }
}
