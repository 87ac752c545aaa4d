namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Suppress ILDasm from being able read the IL
    /// </summary>
    public partial class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SuppressIldasmAttribute()
        {
        }
    }
}
