/*
 * An index over several named properties, taking a list of values per primary key.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro
{
  public interface ICompositeIndex : IIndex
  {
    List<string> Properties { get; set; }

    void Insert(long primaryKey, List<object> indexValues);

    void Update(long primaryKey, List<object> indexValues);
  }
}
