using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
// HtmlReports (009) converts its values with this part's ConvertLogic
[assembly: InternalsVisibleTo("KellermanSoftware.HtmlReports")]
