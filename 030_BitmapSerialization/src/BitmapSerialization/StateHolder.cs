/*
 * Declares a nested holder whose single field can hold any object value.
 */
namespace BitmapSerialization
{
    internal sealed class StateHolder
    {
        internal sealed class ValueHolder
        {
            internal object Value;

            internal ValueHolder()
            {
            }
        }
    }
}
