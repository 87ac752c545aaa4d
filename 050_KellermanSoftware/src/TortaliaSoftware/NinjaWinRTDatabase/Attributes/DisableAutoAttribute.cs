namespace TortaliaSoftware.NinjaWinRTDatabase.Attributes
{
    using System;

    /// <summary>
    /// Use this attribute to disable auto load/save on read for child tables. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DisableAutoAttribute : Attribute
    {
        #region Constructor
        /// <summary>
        /// The marker carries no data; only its presence on a property matters.
        /// </summary>
        public DisableAutoAttribute()
        {
        }
        #endregion
    }
}
