using System;
using System.Collections;
using System.Collections.Generic;

namespace KellermanSoftware.NinjaDatabasePro
{
  /// <summary>
  /// Class for a LINQ query against a particular object type
  /// </summary>
  /// <typeparam name="T">The type of object to apply LINQ syntax to</typeparam>
  public class ObjectQuery<T> : IEnumerable<T> where T : class, new()
  {
    /// <summary>
    /// A list of primary keys
    /// </summary>
    private readonly List<long> _primaryKeys;

    /// <summary>
    /// The NinjaDbPro class
    /// </summary>
    private readonly NinjaDbPro ninjaDbPro;

    /// <summary>
    /// Constructor for an IObjectQuery
    /// </summary>
    /// <param name="primaryKeys">Object primary keys</param>
    /// <param name="ninjaDbPro">The Ninja database</param>
    public ObjectQuery(List<long> primaryKeys, NinjaDbPro ninjaDbPro)
    {
      _primaryKeys = primaryKeys;
      this.ninjaDbPro = ninjaDbPro;
    }

    /// <summary>
    /// Returns the objects in the query
    /// </summary>
    /// <returns>Objects in the query</returns>
    public IEnumerator<T> GetEnumerator()
    {
      // Each object is loaded lazily as enumeration reaches its key, so enumerating twice loads
      // twice and sees current storage.
      foreach (long t in _primaryKeys)
      {
        yield return ninjaDbPro.Load<T>(t);
      }
    }

    /// <summary>
    /// IEnumerable interface
    /// </summary>
    /// <returns>An IEnumerable of the type</returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
