namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Protects the method implementation from normal inspection by the IL Disassembler (Ildasm.exe).
	/// </summary>
	public class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// Parameterless, so it can be applied as a plain attribute.
        /// </summary>
        public SuppressIldasmAttribute()
        {
        }
	}
}
