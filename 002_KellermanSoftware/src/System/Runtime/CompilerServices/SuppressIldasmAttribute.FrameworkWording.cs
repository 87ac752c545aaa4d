namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Protects the method implementation from normal inspection by the IL Disassembler (Ildasm.exe).
	/// </summary>
	public partial class SuppressIldasmAttribute : Attribute
    {
        // The parameterless constructor: one copy, in SuppressIldasmAttribute.cs (the same in both).
	}
}
