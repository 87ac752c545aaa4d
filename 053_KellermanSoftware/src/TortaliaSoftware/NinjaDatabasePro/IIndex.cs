/*
 * The contract shared by single and composite indexes: name, class, uniqueness style, dirty and
 * sort flags, database link, deletion, and primary-key lookups in either order.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro
{
  public interface IIndex
  {
    string IndexName { get; set; }

    string ClassName { get; set; }

    bool IsDirty { get; set; }

    IndexStyle Style { get; set; }

    bool NeedsSorted { get; set; }

    NinjaDbPro DatabaseReference { get; set; }

    void ClearLazyLoadedValues();

    void Clear();

    void Delete(long primaryKey);

    List<long> GetPrimaryKeys(object indexValue);

    List<long> GetAllPrimaryKeysDescending();

    List<long> GetAllPrimaryKeys();

    void SortIndex();
  }
}
