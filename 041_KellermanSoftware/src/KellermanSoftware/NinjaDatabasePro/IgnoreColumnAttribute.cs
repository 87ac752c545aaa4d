using System;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Attribute to ignore public properties or fields in a database POCO
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed partial class IgnoreColumnAttribute : Attribute
    {
    }
}
