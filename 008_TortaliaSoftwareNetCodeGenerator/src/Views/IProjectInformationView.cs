/*
 * Read/write project plus company and project names and namespaces, letting a view show and edit
 * project-level settings.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Models;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Views
{

    public interface IProjectInformationView 
    {

        CodeGenProject Project { get; set; }


        string CompanyName { get; set; }

        string CompanyNamespace { get; set; }

        string ProjectName { get; set; }

        string ProjectNamespace { get; set; }

    }
}
