using System;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Attribute indicating column in a table should be considered primary key
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }
}
