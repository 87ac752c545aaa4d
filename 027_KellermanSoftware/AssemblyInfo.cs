using System.Runtime.CompilerServices;

// The caching library (003) uses the ReflectionHelper compiled here instead of a second copy
[assembly: InternalsVisibleTo("KellermanSoftware.NetCachingLibrary")]
