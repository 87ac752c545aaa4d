using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

// ReSharper disable once CheckNamespace

namespace KellermanSoftware.Caching
{
    /// <summary>
    ///     Holds reflection lookups per type so the finding process
    ///     is only done once
    /// </summary>
    internal static class MetadataCache
    {
        /// <summary>
        /// Per-type caches. Each dictionary is used as its own lock object, so each cache is
        /// guarded separately and two different lookups can run at the same time.
        /// </summary>
        private static readonly Dictionary<Type, List<FieldInfo>> ColumnFields = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<Type, List<PropertyInfo>> ColumnProperties = new Dictionary<Type, List<PropertyInfo>>();
        private static readonly Dictionary<Type, List<Tuple<FieldInfo, Relationship>>> ForeignKeyFields = new Dictionary<Type, List<Tuple<FieldInfo, Relationship>>>();
        private static readonly Dictionary<Type, List<Tuple<PropertyInfo, Relationship>>> ForeignKeyProperties = new Dictionary<Type, List<Tuple<PropertyInfo, Relationship>>>();
        private static readonly Dictionary<Type, PropertyInfo> IDPropertyCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> BoolPropertyCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> DateTimePropertyCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> TimestampPropertyCache = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> NullableBoolPropertyCache = new Dictionary<Type, PropertyInfo>();

        /// <summary>
        ///     Returns a property on a model by name
        /// </summary>
        /// <param name="objectType">The object type</param>
        /// <param name="columnName">The column name we are looking for</param>
        /// <returns>The property or null</returns>
        public static PropertyInfo GetPropertyByName(Type objectType, string columnName)
        {
            IEnumerable<PropertyInfo> all = GetMappableProperties(objectType);
            // The name comparison is case-sensitive, and only mappable properties are searched.
            return all.FirstOrDefault(p => p.Name == columnName);
        }

        /// <summary>
        ///     Gets the value of a property by column name
        /// </summary>
        /// <param name="objectType">The type of object</param>
        /// <param name="o">The object</param>
        /// <param name="columnName">The column name to look for</param>
        /// <returns>The value, if not found return null</returns>
        public static object GetPropertyValue(Type objectType, object o, string columnName)
        {
            PropertyInfo pi = GetPropertyByName(objectType, columnName);
            if (pi == null) return null;

            // If o is not an instance of objectType, GetValue throws. The method does not return
            // null in that case.
            return pi.GetValue(o, null);
        }

        /// <summary>
        ///     Gets the first generic argument of the type (or of its matching base type)
        /// </summary>
        /// <param name="objectType">The object type</param>
        /// <returns>The element type or object when the type is not generic</returns>
        public static Type GetGenericElementType(Type objectType)
        {
            Type realType = GetUnderlyingType(objectType);

            // A non-generic type returns object instead of failing.
            if (realType.GetTypeInfo().IsGenericType)
                return realType.GetTypeInfo().GenericTypeArguments[0];

            return typeof(object);
        }

        /// <summary>
        ///     Get all the fields on the type that are decorated with [ForeignKey]
        /// </summary>
        /// <param name="objectType">The object type</param>
        /// <returns>The fields with their relationship</returns>
        public static List<Tuple<FieldInfo, Relationship>> GetForeignKeyFields(Type objectType)
        {
            List<Tuple<FieldInfo, Relationship>> theReturn;

            lock (ForeignKeyFields)
            {
                if (ForeignKeyFields.TryGetValue(objectType, out theReturn))
                {
                    return theReturn;
                }

                theReturn = new List<Tuple<FieldInfo, Relationship>>();

                // Foreign-key fields are taken only from mappable fields, so a [ForeignKey] on a
                // field that also has [IgnoreColumn] is not picked up.
                foreach (FieldInfo field in GetMappableFields(objectType))
                {
                    var attr = field.GetCustomAttribute<ForeignKeyAttribute>();
                    if (attr != null)
                    {
                        theReturn.Add(Tuple.Create(field, attr.Relationship));
                    }
                }

                // Add to cache
                ForeignKeyFields.Add(objectType, theReturn);
            }

            return theReturn;
        }

        /// <summary>
        ///     Get all the properties on the type that are decorated with [ForeignKey]
        /// </summary>
        /// <param name="objectType">The object type</param>
        /// <returns>The properties with their relationship</returns>
        public static List<Tuple<PropertyInfo, Relationship>> GetForeignKeyProperties(Type objectType)
        {
            List<Tuple<PropertyInfo, Relationship>> theReturn;

            lock (ForeignKeyProperties)
            {
                if (ForeignKeyProperties.TryGetValue(objectType, out theReturn))
                {
                    return theReturn;
                }

                theReturn = new List<Tuple<PropertyInfo, Relationship>>();

                foreach (PropertyInfo property in GetMappableProperties(objectType))
                {
                    var attr = property.GetCustomAttribute<ForeignKeyAttribute>();
                    if (attr != null)
                    {
                        theReturn.Add(Tuple.Create(property, attr.Relationship));
                    }
                }

                // Add to cache
                ForeignKeyProperties.Add(objectType, theReturn);
            }

            return theReturn;
        }

        /// <summary>
        ///     Finds the primary key property for this Type. Searches for the [PrimaryKey] attribute first,
        ///     then for an int or long property named by convention
        /// </summary>
        /// <param name="objectType">The object type</param>
        /// <returns>The property</returns>
        public static PropertyInfo GetPrimaryKeyProperty(Type objectType)
        {
            PropertyInfo theReturn;

            lock (IDPropertyCache)
            {
                if (IDPropertyCache.TryGetValue(objectType, out theReturn))
                {
                    return theReturn;
                }

                // The [PrimaryKey] marker wins over the naming convention. If several properties
                // carry it, the first one reflection returns is used.
                theReturn = FindPrimaryKeyAttributeProperty(objectType);
                if (theReturn == null)
                {
                    theReturn = FindConventionalIdProperty(objectType);
                }

                // Having no key is an error rather than a cached null. The throw happens before
                // Add, so every later call for that type searches again and throws again.
                if (theReturn == null)
                {
                    throw new NinjaDbProException(BaseStorage.ResolveCachedName(586852925, '\u00B1', 7, 4),
                        new object[] { objectType.Name });
                }

                IDPropertyCache.Add(objectType, theReturn);
            }

            return theReturn;
        }

        /// <summary>
        ///     Finds the named bool property that is not decorated with [DisableAuto]
        /// </summary>
        /// <param name="objectType">The object type to search</param>
        /// <returns>Null or the property</returns>
        public static PropertyInfo FindBoolProperty(Type objectType)
        {
            return FindFlagProperty(BoolPropertyCache, objectType, RecordKey.DecodeText(1752048889, 16, null, 2),
                typeof(bool), typeof(bool?));
        }

        /// <summary>
        ///     Determines whether the object has not been stored yet
        /// </summary>
        /// <param name="o">The object</param>
        /// <returns>True if the flag property is missing or set, or if the primary key is zero</returns>
        public static bool IsZeroValue(object o)
        {
            Type objectType = o.GetType();
            PropertyInfo flagProperty = FindBoolProperty(objectType);

            // A type with no flag property can't be tracked, so every instance of it is treated as
            // new.
            if (flagProperty == null)
                return true;

            // Convert.ToBoolean returns false for a null bool?, so an unset nullable flag falls
            // through to the key check.
            if (Convert.ToBoolean(flagProperty.GetValue(o, null)))
                return true;

            PropertyInfo keyProperty = GetPrimaryKeyProperty(objectType);
            // The key is widened to long so that int and long keys compare the same way. If the
            // key property returns null, Convert gives 0 and the object counts as new.
            long key = Convert.ToInt64(keyProperty.GetValue(o, null));
            return key == 0L;
        }

        /// <summary>
        ///     Finds the named DateTime property that is not decorated with [DisableAuto]
        /// </summary>
        /// <param name="objectType">The object type to search</param>
        /// <returns>Null or the property</returns>
        public static PropertyInfo FindDateTimeProperty(Type objectType)
        {
            return FindFlagProperty(DateTimePropertyCache, objectType, BaseStorage.ResolveCachedLabel(4, 396249507, 13),
                typeof(DateTime), typeof(DateTime?));
        }

        /// <summary>
        ///     Finds the named timestamp property that is not decorated with [DisableAuto]
        /// </summary>
        /// <param name="objectType">The object type to search</param>
        /// <returns>Null or the property</returns>
        public static PropertyInfo FindTimestampProperty(Type objectType)
        {
            return FindFlagProperty(TimestampPropertyCache, objectType, MemoryStorage.DecodeString(19, 3, 1902417609),
                typeof(DateTime), typeof(DateTime?));
        }

        /// <summary>
        ///     Finds the named bool property that is not decorated with [DisableAuto]
        /// </summary>
        /// <param name="objectType">The object type to search</param>
        /// <returns>Null or the property</returns>
        public static PropertyInfo FindNullableBoolProperty(Type objectType)
        {
            return FindFlagProperty(NullableBoolPropertyCache, objectType, MaxLengthAttribute.DecodeString(null, 0, 1680976305),
                typeof(bool), typeof(bool?));
        }

        /// <summary>
        ///     Converts a value from one type to another
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="fromType">The type of the value</param>
        /// <param name="toType">The type to convert to</param>
        /// <returns>The converted value</returns>
        public static object ConvertValue(object value, Type fromType, Type toType)
        {
            // A null target for a nullable type returns null at once. A null target for a
            // non-nullable type goes on to ChangeType and may end up in ThrowInvalidCast.
            if (IsNullable(toType))
            {
                if (value == null)
                    return null;

                toType = Nullable.GetUnderlyingType(toType);
            }

            if (IsNullable(fromType))
            {
                Type underlyingType = Nullable.GetUnderlyingType(fromType);
                // The source is unwrapped only when the target is string, or when an int? is going
                // to an enum. In every other case fromType stays nullable, so the char and
                // primitive checks below don't match it.
                if (toType == typeof(string) || (underlyingType == typeof(int) && IsEnumType(toType)))
                {
                    fromType = underlyingType;
                }
            }

            // A char is turned into its numeric code first, so a char going to a number type
            // converts through ushort. For example, 'A' becomes 65.
            if (fromType == typeof(char) && toType != typeof(string))
            {
                value = Convert.ToUInt16(value);
            }

            // Any conversion from another primitive type into char is refused before ChangeType is
            // tried.
            if (fromType.GetTypeInfo().IsPrimitive && toType == typeof(char) && fromType != toType)
            {
                ThrowInvalidCast(fromType, toType, value);
            }

            object result = null;
            try
            {
                // ChangeType can't produce an enum, so an int going to an enum uses Enum.ToObject.
                // Any other source going to an enum type ends in the catch below.
                if (fromType == typeof(int) && IsEnumType(toType))
                    result = Enum.ToObject(toType, value);
                else
                    result = Convert.ChangeType(value, toType, CultureInfo.CurrentCulture);

                // A double that is too large for float turns into infinity instead of failing. For
                // example, 1e300 becomes +∞, so this case is reported as an invalid cast.
                if (toType == typeof(float) && float.IsInfinity((float)result))
                {
                    ThrowInvalidCast(fromType, toType, value);
                }
            }
            catch
            {
                ThrowInvalidCast(fromType, toType, value);
            }

            return result;
        }

        /// <summary>
        ///     Determines if the type is or implements a generic IList
        /// </summary>
        /// <param name="objectType">The object type</param>
        /// <returns>True if a generic list</returns>
        public static bool IsEnumerableType(Type objectType)
        {
            TypeInfo typeInfo = objectType.GetTypeInfo();

            // This checks for IList<T> either as the type itself or among the interfaces it
            // implements. A type that is only IEnumerable<T> returns false despite the method's
            // name.
            if (typeInfo.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(IList<>))
                return true;

            foreach (Type implemented in typeInfo.ImplementedInterfaces)
            {
                if (implemented.GetTypeInfo().IsGenericType &&
                    implemented.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Gets the public instance fields on a type that are not ignored
        /// </summary>
        /// <param name="objectType">The object type</param>
        /// <returns>The list of fields</returns>
        public static List<FieldInfo> GetMappableFields(Type objectType)
        {
            List<FieldInfo> theReturn;

            lock (ColumnFields)
            {
                if (!ColumnFields.TryGetValue(objectType, out theReturn))
                {
                    theReturn =
                        objectType.GetRuntimeFields().Where(
                            field => field.IsPublic && !field.IsStatic &&
                                     !field.IsDefined(typeof(IgnoreColumnAttribute))).ToList();

                    ColumnFields.Add(objectType, theReturn);
                }
            }

            return theReturn;
        }

        /// <summary>
        ///     Gets the properties with a public instance getter and setter that are not ignored
        /// </summary>
        /// <param name="objectType">The object type</param>
        /// <returns>The list of properties</returns>
        public static List<PropertyInfo> GetMappableProperties(Type objectType)
        {
            List<PropertyInfo> theReturn;

            lock (ColumnProperties)
            {
                if (!ColumnProperties.TryGetValue(objectType, out theReturn))
                {
                    // Read-only and write-only properties are left out because a column needs both
                    // a getter and a setter. The same list backs key, flag and foreign-key
                    // discovery.
                    theReturn = objectType.GetRuntimeProperties().Where(x => x.GetMethod != null &&
                                                                             x.GetMethod.IsPublic &&
                                                                             !x.GetMethod.IsStatic &&
                                                                             x.SetMethod != null &&
                                                                             x.SetMethod.IsPublic &&
                                                                             !x.SetMethod.IsStatic &&
                                                                             !x.IsDefined(typeof (IgnoreColumnAttribute))).
                                                                             ToList();
                    ColumnProperties.Add(objectType, theReturn);
                }
            }

            return theReturn;
        }

        /// <summary>
        ///     Returns the base type when it is generic or its name matches, otherwise the type itself
        /// </summary>
        /// <param name="type">The type</param>
        /// <returns>The underlying type</returns>
        private static Type GetUnderlyingType(Type type)
        {
            // Only the direct base type is checked, not the ones above it. When it is generic or its
            // full name contains the marker text, the base type is used instead of the type itself.
            Type baseType = type.GetTypeInfo().BaseType;

            if (baseType != null && (baseType.GetTypeInfo().IsGenericType || baseType.FullName.Contains(BaseStorage.ResolveCachedLabel(0, 396249514, 14))))
                return baseType;

            return type;
        }

        /// <summary>
        /// Shared lookup for the specially named flag and date properties. Only mappable properties
        /// are searched, so the property needs a public instance getter and setter and must not be
        /// ignored.
        /// </summary>
        private static PropertyInfo FindFlagProperty(Dictionary<Type, PropertyInfo> cache, Type objectType, string name,
            Type valueType, Type nullableType)
        {
            PropertyInfo theReturn;

            lock (cache)
            {
                if (cache.TryGetValue(objectType, out theReturn))
                {
                    return theReturn;
                }

                foreach (PropertyInfo property in GetMappableProperties(objectType))
                {
                    if (!string.Equals(property.Name, name))
                        continue;

                    // A property marked [DisableAuto], or inheriting that marker, is passed over
                    // even when its name matches. The search then goes on to the remaining
                    // properties.
                    if (property.IsDefined(typeof(DisableAutoAttribute), true))
                        continue;

                    // The name must match and the type must be exactly the plain type or its
                    // nullable form. A matching name with any other type is skipped rather than
                    // cached.
                    if (property.PropertyType == valueType || property.PropertyType == nullableType)
                    {
                        cache.Add(objectType, property);
                        return property;
                    }
                }

                // Null is cached too, so a type without a matching property is scanned only once.
                // Later calls get null straight from TryGetValue without searching again.
                cache.Add(objectType, null);
            }

            return null;
        }

        private static PropertyInfo FindPrimaryKeyAttributeProperty(Type objectType)
        {
            List<PropertyInfo> all = GetMappableProperties(objectType);
            return all.Where(pi => pi.IsDefined(typeof(PrimaryKeyAttribute))).FirstOrDefault();
        }

        private static PropertyInfo FindConventionalIdProperty(Type objectType)
        {
            return GetMappableProperties(objectType).Where(pi => IsIdProperty(objectType, pi)).FirstOrDefault();
        }

        private static bool IsIdProperty(Type ownerType, PropertyInfo pi)
        {
            bool nameMatches =
                string.Equals(pi.Name, "ID") ||
                string.Equals(pi.Name, "Id") ||
                string.Equals(pi.Name, ownerType.Name + "ID") ||
                pi.Name == ownerType.Name + "Id";

            if (!nameMatches)
                return false;

            // A property whose name matches but whose type is not int or long is not taken as the
            // key. For example, a string named by the convention is rejected.
            return pi.PropertyType == typeof(int) || pi.PropertyType == typeof(long);
        }

        private static bool IsNullable(Type type)
        {
            if (!type.GetTypeInfo().IsGenericType)
                return false;

            return type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        private static bool IsEnumType(Type type)
        {
            return type.GetTypeInfo().IsEnum;
        }

        private static void ThrowInvalidCast(Type fromType, Type toType, object value)
        {
            // If ToString itself throws, the exception is swallowed and valueText stays null. The
            // message is still built.
            string valueText = null;
            try
            {
                if (value != null)
                    valueText = value.ToString();
                else
                    valueText = CacheStore.DecodeString(5, 593056080, null, value);
            }
            catch
            {
            }

            string message = string.Format(RecordKey.DecodeText(1752048886, 12, null, 3), fromType, toType, valueText);
            throw new InvalidCastException(message);
        }
    }
}
