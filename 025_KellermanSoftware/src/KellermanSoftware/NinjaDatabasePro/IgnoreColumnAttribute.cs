namespace KellermanSoftware.NinjaDatabasePro
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    /// <summary>
    /// Indicates a field or property should not be saved to the database
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IgnoreColumnAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the KellermanSoftware.NinjaDatabasePro.IgnoreColumnAttribute class.
        /// </summary>
        public IgnoreColumnAttribute()
        {
        }
    }
}
