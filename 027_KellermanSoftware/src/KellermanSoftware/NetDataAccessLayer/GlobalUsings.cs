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

namespace TortaliaSoftware.NetDataAccessLayer.Attributes { internal static class AttributesNamespace { } }
namespace TortaliaSoftware.NetDataAccessLayer.Providers { internal static class ProvidersNamespace { } }
namespace KellermanSoftware.NetDataAccessLayer.Properties { internal static class PropertiesNamespace { } }
