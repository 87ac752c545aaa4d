using System;

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// Marks a method that the reference documentation shows on the single e-mail validation page
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ReferenceSinglePageAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a method that the reference documentation shows on the multiple e-mail validation page
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ReferenceMultiplePageAttribute : Attribute
    {
    }
}
