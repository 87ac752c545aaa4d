using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KellermanSoftware.NetDataAccessLayer;

namespace TortaliaSoftware.NetCachingLibrary.DatabaseProviders
{
    /// <summary>
    /// The relation lookups of the data access library on the shared reflection cache.
    /// </summary>
    internal static partial class ReflectionHelper
    {
        /// <summary>Properties that hold a parent object (a mapped foreign key).</summary>
        public static List<PropertyInfo> GetParentProperties(Type type, IAutoMap mapper)
        {
            Table table = mapper.GetObjectMap(type);
            return table.Fields
                .Where(o => o.ForeignKeyTable != null && o.PropertyInfo != null && o.PropertyInfo.PropertyType == o.ForeignKeyTable.ClassType)
                .Select(o => o.PropertyInfo)
                .Distinct()
                .ToList();
        }

        /// <summary>Properties that hold the child objects, as a List of a mapped class.</summary>
        public static List<PropertyInfo> GetChildProperties(Type type, IAutoMap mapper)
        {
            var result = new List<PropertyInfo>();
            foreach (PropertyInfo property in GetProperties(type))
            {
                Type childType = GetElementType(property.PropertyType);
                if (childType == null || !property.PropertyType.IsGenericType || !typeof(IList).IsAssignableFrom(property.PropertyType))
                    continue;
                if (AutoMap.IsMappableClass(childType) && property.CanWrite && !GetAttributes(property).OfType<IgnoreColumnAttribute>().Any())
                    result.Add(property);
            }
            return result;
        }
    }
}
