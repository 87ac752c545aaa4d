namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    /// <summary>
    /// Indicates a property is required
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the KellermanSoftware.NinjaDatabasePro.Constraint.RequiredAttribute class.
        /// </summary>
        public RequiredAttribute()
        {
        }
    }
}
