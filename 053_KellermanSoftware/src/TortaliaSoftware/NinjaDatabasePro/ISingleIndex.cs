/*
 * An index over one named property, taking one value per primary key.
 */
namespace TortaliaSoftware.NinjaDatabasePro
{
  public interface ISingleIndex : IIndex
  {
    string PropertyName { get; set; }

    void Insert(long primaryKey, object indexValue);

    void Update(long primaryKey, object indexValue);
  }
}
