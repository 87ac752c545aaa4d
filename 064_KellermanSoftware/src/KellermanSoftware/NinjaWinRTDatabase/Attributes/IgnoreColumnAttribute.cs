using System;
using System.Linq;

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    /// <summary>
    /// Used to exclude a public property from being saved in the database.  May be used for calculated properties or complex objects 
    /// that are not serializable
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed partial class IgnoreColumnAttribute : Attribute
    {
    }
}
