using System;

namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// Define the start of a Composite Key.  This attribute should only be placed
    /// on one field.  The AutoMap plumbing will automatically perform insert/update/deletes
    /// based upon the full composite key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CompositeKeyAttribute : Attribute
    {
    }
}
