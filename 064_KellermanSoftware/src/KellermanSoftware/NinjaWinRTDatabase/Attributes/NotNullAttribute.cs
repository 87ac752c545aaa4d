/*
 * Argument-free marker attribute, valid only on properties, where its presence is the only
 * information.
 */
using System;
namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    [System.AttributeUsageAttribute(System.AttributeTargets.Property)]
    public sealed partial class NotNullAttribute : System.Attribute
    {
        public NotNullAttribute()
        {
        }
    }
}
