/*
 * Copies the company and project names and namespaces from the view's project object into the
 * view's edit fields, and back again on Save. Save changes only that in-memory project and
 * persists nothing itself.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Views;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Presenters
{
    public class ProjectInformationPresenter
    {
        public ProjectInformationPresenter(IProjectInformationView view)
        {
            View = view;
        }

        public IProjectInformationView View { get; set; }

        public void Load()
        {
            View.CompanyName = View.Project.CompanyName;
            View.CompanyNamespace = View.Project.CompanyNamespace;
            View.ProjectName = View.Project.ProjectName;
            View.ProjectNamespace = View.Project.ProjectNamespace;
        }

        public void Save()
        {
            View.Project.CompanyName = View.CompanyName;
            View.Project.CompanyNamespace = View.CompanyNamespace;
            View.Project.ProjectName = View.ProjectName;
            View.Project.ProjectNamespace = View.ProjectNamespace;
        }
    }
}
