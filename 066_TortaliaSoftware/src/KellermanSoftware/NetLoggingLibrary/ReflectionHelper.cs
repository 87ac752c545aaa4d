/*
 * Caches each Type's public fields and properties in two static dictionaries, so reflection runs
 * once per type and later calls reuse the stored array. The lookups by name search those cached
 * arrays and return null for a null or empty name or when nothing matches. Entries are never
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace KellermanSoftware.NetLoggingLibrary
{
    internal static class ReflectionHelper
    {
        /// <summary>
        /// Every caller for a type gets this same cached array, so changing an element affects
        /// later lookups.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo[]> _propertyList = new Dictionary<Type, PropertyInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> _fieldList =  new Dictionary<Type, FieldInfo[]>();

        public static FieldInfo[] GetFields(Type type)
        {
            // Each dictionary is locked, so concurrent first calls for the same type add one
            // entry.
            lock (_fieldList)
            {
                if (_fieldList.ContainsKey(type))
                {
                    return _fieldList[type];
                }

                // Type.GetFields() with no binding flags returns only public fields, both instance
                // and static.
                var fields = type.GetFields();
                _fieldList.Add(type, fields);
                return fields;
            }
        }

        public static FieldInfo GetField(Type type, string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                return null;
            }

            // The name match is exact and case-sensitive, and the first match wins.
            return GetFields(type).FirstOrDefault(p => p.Name == fieldName);
        }

        public static PropertyInfo[] GetProperties(Type type)
        {
            // This lock is separate from the field lock, so field and property lookups don't block
            // each other.
            lock (_propertyList)
            {
                if (_propertyList.ContainsKey(type))
                {
                    return _propertyList[type];
                }

                var properties = type.GetProperties();
                _propertyList.Add(type, properties);
                return properties;
            }
        }

        public static PropertyInfo GetProperty(Type type, string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            return GetProperties(type).FirstOrDefault(p => p.Name == propertyName);
        }


    }


    
}
