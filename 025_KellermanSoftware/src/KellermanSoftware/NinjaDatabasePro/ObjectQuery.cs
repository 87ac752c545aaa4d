/*
 * Enumerates objects for a fixed list of primary keys, loading each one through NinjaDbPro.Load
 * only when iteration reaches it.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    using System.Collections;
    using System.Collections.Generic;

    using KellermanSoftware.NinjaDatabasePro;

    public class ObjectQuery<T> : IEnumerable<T> where T : class, new()
    {
        private readonly List<long> _primaryKeys;
        private readonly NinjaDbPro _ninjaDbPro;

        public ObjectQuery(List<long> primaryKeys, NinjaDbPro ninjaDbPro)
        {
            _primaryKeys = primaryKeys;
            _ninjaDbPro = ninjaDbPro;
        }

        /// <summary>
        /// Retrieve the objects for the keys
        /// Objects are loaded with a lazy loaded approach
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // Deferred: nothing loads until MoveNext, and each new enumeration loads the objects
            // again. The list is the caller's own, so changes made before enumerating change the
            // results, and changing it during enumeration makes List throw.
            foreach (long primaryKey in _primaryKeys)
            {
                yield return _ninjaDbPro.Load<T>(primaryKey);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
