namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks an assembly or type as not to be disassembled
    /// </summary>
    public class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// Marker only, with no behaviour of its own.
        /// </summary>
        public SuppressIldasmAttribute()
        {
        }
    }
}
