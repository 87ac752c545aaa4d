using System;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// The property is a primary key
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
        #region Constructors

        /// <summary>
        /// The property is a primary key
        /// </summary>
        public PrimaryKeyAttribute()
            : base()
        { }
        #endregion
    }
}
