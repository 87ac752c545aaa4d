/*
 * Marks a property with a default value, which is kept exactly as passed and exposed read-only. It
 * also nests a cache shape keyed first by type, then by property.
 */
using KellermanSoftware.NinjaDatabasePro;

namespace KellermanSoftware.NinjaDatabasePro.Constraint {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Constraint;

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultValueAttribute : Attribute {
        private readonly object _defaultValue;

        public DefaultValueAttribute(object value) {
            _defaultValue = value;
        }

        public object DefaultValue {
            get {
                return _defaultValue;
            }
        }

        internal sealed class DefaultValueCache {
            /// <summary>
            /// Starts null, so whoever fills it must create the outer dictionary first.
            /// </summary>
            internal Dictionary<Type, Dictionary<PropertyInfo, object>> Values;
        }
    }
}
