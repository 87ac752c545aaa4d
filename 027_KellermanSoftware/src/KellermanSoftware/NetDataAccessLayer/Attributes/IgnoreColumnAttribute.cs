using System;

namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// If this attribute is included, the DAL will ignore the property.  Normally
    /// you don't want to ignore columns, so many times people create other
    /// classes that are extensions of existing DAL classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreColumnAttribute : Attribute
    {
    }
}
