/*
 * Marks a property as not-null; the attribute holds no data.
 */
namespace TortaliaSoftware.NinjaDatabasePro.Constraint
{
    using System;
    
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
