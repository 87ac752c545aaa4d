/*
 * Groups the connection string providers offered under one database name, and is the unit that
 * DatabaseLogic builds, sorts and looks up by name. Name and Providers both have public setters,
 * so either can be replaced after construction.
 */
using System.Collections.Generic;

using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;

namespace TortaliaSoftware.ManagedConnectionDialog
{
  /// <summary>
  /// A database is a container for groups of providers
  /// </summary>
  public class Database
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name"></param>
    public Database(string name)
    {
      Name = name;
      // Starts with an empty provider list so providers can be added immediately without a null
      // check.
      Providers = new List<BaseConnectionStringProvider>();
    }

    /// <summary>
    /// The name of the database
    /// </summary>
    public string Name { set; get; }

    /// <summary>
    /// The list of connection string providers used to create connection strings
    /// </summary>
    public List<BaseConnectionStringProvider> Providers { set; get; }
  }
}
