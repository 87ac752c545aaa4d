using System.Reflection;
using System.Runtime.CompilerServices;

// The constructor reads the database version (major.minor) from this four-part version.
[assembly: AssemblyVersion("3.0.0.0")]
[assembly: InternalsVisibleTo("Tests")]
