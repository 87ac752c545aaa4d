// Joins the two vendor namespaces of this library (one class under two names) and the shared helpers.
global using KellermanSoftware.Common;
global using KellermanSoftware.NetDataAccessLayer;
global using KellermanSoftware.NetDataAccessLayer.Attributes;
global using KellermanSoftware.NetDataAccessLayer.Providers;
global using TortaliaSoftware.NetDataAccessLayer;
global using TortaliaSoftware.NetDataAccessLayer.Providers;
global using TortaliaSoftware.NetCachingLibrary.DatabaseProviders;
global using ForeignKeyConstraint = KellermanSoftware.NetDataAccessLayer.Providers.ForeignKeyConstraint;
global using Index = TortaliaSoftware.NetDataAccessLayer.Index;

// Namespaces that files of the part name in using directives; their types stand under the other vendor name.
namespace TortaliaSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// Names this namespace for other assemblies (038 uses it); the attribute types are in
    /// KellermanSoftware.NetDataAccessLayer.Attributes.
    /// </summary>
    public static class AttributesNamespace
    {
    }
}

namespace KellermanSoftware.NetDataAccessLayer.Properties
{
}
