/*
 * Adds an ordered property list and insert and update calls that take one value per property.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    ///     An index over several properties
    /// </summary>
    public interface ICompositeIndex : IIndex
    {
        List<string> Properties { get; set; }

        void Insert(long primaryKey, List<object> indexValues);

        void Update(long primaryKey, List<object> indexValues);
    }
}
