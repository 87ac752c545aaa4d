using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows;

[assembly: CLSCompliant(true)] 
[assembly: AssemblyVersion("2.6.0.0")]
[assembly: AssemblyFileVersion("2.6.0.0")]
[assembly: AssemblyCopyright("Copyright © Example Author 2011")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]

#if SILVERLIGHT
[assembly: AssemblyDescription("Serializer for Silverlight / Windows Phone for object serialization into a file system heirarchy")]
[assembly: AssemblyProduct("TortaliaSoftware-Windows-Phone-Ninja-Database-Lite")]
[assembly: AssemblyTitle("TortaliaSoftware-Windows-Phone-Ninja-Database-Lite")]
#else
[assembly: AssemblyDescription("Serializer for Silverlight / Windows Phone for object serialization into a file system heirarchy")]
[assembly: AssemblyProduct("TortaliaSoftware-Windows-Phone-Ninja-Database-Lite")]
[assembly: AssemblyTitle("TortaliaSoftware-Windows-Phone-Ninja-Database-Lite")]
#endif
