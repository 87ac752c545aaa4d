using System;
using System.Collections.Generic;
using System.Reflection;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This attribute is applied to properties and fields to denote a ForeignKey
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ForeignKeyAttribute : Attribute
    {
        /// <summary>
        /// Set only by the constructor, so a relationship cannot be changed once the attribute is
        /// applied.
        /// </summary>
        private Relationship _Relationship;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="relationship">Define how this key is used (i.e. One to Many)</param>
        public ForeignKeyAttribute(Relationship relationship)
        {
            _Relationship = relationship;
        }

        /// <summary>
        /// Relationship of the key using it (i.e. Many to One or One to Many)
        /// </summary>
        public Relationship Relationship
        {
            get
            {
                return _Relationship;
            }
        }

        /// <summary>
        /// The fields are never initialized by the constructor, so each dictionary stays null until
        /// it is assigned.
        /// </summary>
        internal sealed class PropertyCache
        {
            internal Dictionary<Type, Dictionary<PropertyInfo, object>> ValueCache;
            internal Dictionary<Type, List<PropertyInfo>> PropertyList;
            internal Dictionary<Type, List<PropertyInfo>> AttributeProperties;

            internal PropertyCache()
            {
            }
        }
    }
}
