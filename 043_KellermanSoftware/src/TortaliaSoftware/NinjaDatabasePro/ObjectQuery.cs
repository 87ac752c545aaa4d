/*
 * Enumerates objects lazily by primary key: each step calls the database's Load for the next key.
 * Nothing is loaded until iteration, and each new pass loads the objects again.
 */
using System.Collections;
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro;

public class ObjectQuery<T> : IEnumerable<T>, IEnumerable where T : class, new()
{
    private readonly List<long> primaryKeys;

    private readonly NinjaDbPro database;

    /// <summary>
    /// The key list is kept by reference, so later changes to it show up in enumeration.
    /// </summary>
    public ObjectQuery(List<long> primaryKeys, NinjaDbPro ninjaDbPro)
    {
        this.primaryKeys = primaryKeys;
        database = ninjaDbPro;
    }

    public IEnumerator<T> GetEnumerator()
    {
        foreach (long item in primaryKeys)
        {
            yield return database.Load<T>(item);
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
