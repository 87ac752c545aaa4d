using System;

namespace KellermanSoftware.NinjaDatabasePro
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IgnoreColumnAttribute : Attribute
    {

    }
}
