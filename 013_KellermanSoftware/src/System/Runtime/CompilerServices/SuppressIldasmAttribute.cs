namespace System.Runtime.CompilerServices
{
    using System;

    /// <summary>
    /// This attribute suppresses disassembly via Ildasm
    /// </summary>
    public class SuppressIldasmAttribute : Attribute
    {
    }
}
