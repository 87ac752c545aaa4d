using System;
using System.Security;

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    /// <summary>
    /// ignore a field or property for storage
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class IgnoreColumnAttribute : Attribute
    { }
}
