using System;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// The Ignore Database attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IgnoreColumnAttribute : Attribute
    {
    }
}
