namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    /// <summary>
    /// Indicates a property may not be null
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotNullAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the KellermanSoftware.NinjaDatabasePro.Constraint.NotNullAttribute class.
        /// </summary>
        public NotNullAttribute()
        {
        }
    }
}
