/*
 * Attaches a default value to a property, fixed at construction and exposed read-only. A nested
 * internal RowIndex holds two lookups of CacheSegment entries by BlockKind, then by a long key.
 */
using System;
using System.Collections.Generic;
using App.Indexing;

namespace TortaliaSoftware.NinjaDatabasePro.Constraint
{
    /// <summary>
    /// Specifies a default value for a property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultValueAttribute : Attribute
    {
        private readonly object _defaultValue;

        public DefaultValueAttribute(object value)
        {
            _defaultValue = value;
        }

        /// <summary>
        /// The default value
        /// </summary>
        public object DefaultValue
        {
            get { return _defaultValue; }
        }

        internal sealed class RowIndex
        {
            internal Dictionary<BlockKind, Dictionary<long, CacheSegment>> RowsByKey;
            /// <summary>
            /// Unlike RowsByKey, keys stay in ascending order and each key maps to a list, so
            /// several segments can share a key.
            /// </summary>
            internal Dictionary<BlockKind, SortedDictionary<long, List<CacheSegment>>> SortedRowsByKey;

            internal RowIndex()
            {
            }
        }
    }
}
