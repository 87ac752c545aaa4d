/*
 * Marker attribute for classes only, not inherited, applied once.
 */
namespace Microsoft.CodeAnalysis
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
