using System.Collections.Generic;
using System.Linq.Expressions;
#pragma warning disable 1591

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Defines methods for a composite index
    /// </summary>
    public interface ICompositeIndex : IIndex
    {
        /// <summary>
        /// These are the properties on the type that the index is built from
        /// </summary>
        List<string> Properties { get; set; }

        /// <summary>
        /// Insert into the index. Warning: This is raw access to the index (not automatic)
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValues"></param>
        void Insert(long primaryKey, List<object> indexValues);

        /// <summary>
        /// Update into the index. Warning: This is raw access to the index (not automatic)
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValues"></param>
        void Update(long primaryKey, List<object> indexValues);
    }
}
#pragma warning restore 1591
