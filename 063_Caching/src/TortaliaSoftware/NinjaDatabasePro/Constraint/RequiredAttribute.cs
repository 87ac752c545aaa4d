using System;

namespace TortaliaSoftware.NinjaDatabasePro.Constraint
{
    /// <summary>
    /// Decorates Propeties for fields that require a value
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredAttribute : Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RequiredAttribute()
        {
            
        }
    }
}
