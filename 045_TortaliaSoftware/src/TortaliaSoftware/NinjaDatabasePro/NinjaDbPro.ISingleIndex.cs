using System.Linq.Expressions;
#pragma warning disable 1591

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Defines methods for a single index
    /// </summary>
    public interface ISingleIndex : IIndex
    {
        /// <summary>
        /// Name of the property that this index is based on
        /// </summary>
        string PropertyName { get; set; }

        /// <summary>
        /// Raw insert without saving to the database
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValue"></param>
        void Insert(long primaryKey, object indexValue);

        /// <summary>
        /// Raw update without saving to the database
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValue"></param>
        void Update(long primaryKey, object indexValue);
    }
}
#pragma warning restore 1591
