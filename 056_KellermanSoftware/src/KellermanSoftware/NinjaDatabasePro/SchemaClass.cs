using System;

namespace KellermanSoftware.NinjaDatabasePro
{
  /// <summary>
  /// Holds information about the user-defined schemas
  /// </summary>
  public class SchemaClass
  {
    /// <summary>
    /// The .NET assembly type name
    /// </summary>
    public String FullName;

    /// <summary>
    /// The schema name
    /// </summary>
    public String Name;

    /// <summary>
    /// The original source data 
    /// </summary>
    public String Definition;

    /// <summary>
    /// The creation date
    /// </summary>
    public DateTime CreateDate;

    /// <summary>
    /// The last edit date
    /// </summary>
    public DateTime UpdateDate;
  }
}
