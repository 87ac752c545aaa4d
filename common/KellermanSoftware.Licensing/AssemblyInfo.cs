using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("KellermanSoftware.Caching")]
