/*
 * Property-only marker attribute with no constructor arguments or state; only its presence counts.
 */
using System;
namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    [System.AttributeUsageAttribute(System.AttributeTargets.Property)]
    public sealed partial class RequiredAttribute : System.Attribute
    {
        public RequiredAttribute()
        {
        }
    }
}
