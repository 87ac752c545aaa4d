using System;
using System.Security;
using System.Xml.Serialization;

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    /// <summary>
    /// disallow nulls for a property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotNullAttribute : Attribute
    { }
}
