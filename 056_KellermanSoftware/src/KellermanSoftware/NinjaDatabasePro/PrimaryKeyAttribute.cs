using System;

namespace KellermanSoftware.NinjaDatabasePro
{
  /// <summary>
  /// Marks a property as the primary key if it exists
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class PrimaryKeyAttribute : System.Attribute
  { }
}
