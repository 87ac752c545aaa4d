using System;

namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// Signifies the property in which it is contained is nullable in the database.
    /// If specified, the Data Access Layer will make the column nullable on 
    /// table creation.  Nullable types (such as, int? or DateTime?) are automatically
    /// nullable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NullableAttribute : Attribute
    {
    }
}
