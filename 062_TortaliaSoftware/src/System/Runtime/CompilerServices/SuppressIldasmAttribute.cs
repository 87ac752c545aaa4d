/*
 * Declares an empty attribute class that carries no data or behaviour.
 */
namespace System.Runtime.CompilerServices
{
    public class SuppressIldasmAttribute : Attribute
    {
    }
}
