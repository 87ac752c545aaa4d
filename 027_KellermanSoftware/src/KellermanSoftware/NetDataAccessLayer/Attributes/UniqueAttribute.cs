using System;

// ReSharper disable once CheckNamespace
namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// Used to specify a unique column for a table
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class UniqueAttribute : Attribute
    {
    }
}
