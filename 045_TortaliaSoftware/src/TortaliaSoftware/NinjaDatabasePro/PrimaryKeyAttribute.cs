using System;

namespace TortaliaSoftware.NinjaDatabasePro {
    /// <summary>
    /// Annotation to explicitly mark a property as the primary key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute {
    }
}
