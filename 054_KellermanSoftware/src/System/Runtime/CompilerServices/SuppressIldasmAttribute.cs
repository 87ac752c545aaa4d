/*
 * Declares an empty marker attribute type in this framework namespace.
 */
namespace System.Runtime.CompilerServices
{
    public class SuppressIldasmAttribute : Attribute
    {
    }
}
