/*
 * Finds and caches reflection metadata for record types so the database layer can read, identify
 * and convert their members without repeating reflection work. GetDataProperties and GetDataFields
 * are the base filters. The key, foreign-key, Id, LastEditedOn and IsDeleted lookups scan the
 * cached lists those filters produce, and each stores its answer in its own per-type
 * ConcurrentDictionary, sometimes including null. ConvertValue coerces a stored value into a
 * member's type and turns any failure into an InvalidCastException. IsZeroValue combines the
 * boolean and identity lookups to decide whether a record still carries an unset key.
 */
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace KellermanSoftware.Indexing
{
    static class ReflectionCache
    {
        /// <summary>
        /// Filled lazily by GetDataFields. It holds only public instance fields without
        /// IgnoreColumnAttribute.
        /// </summary>
        static readonly ConcurrentDictionary<Type, List<FieldInfo>> FieldCache = new ConcurrentDictionary<Type, List<FieldInfo>>();
        /// <summary>
        /// Filled lazily by GetDataProperties. It holds properties whose getter and setter are both
        /// public and non-static, and that lack IgnoreColumnAttribute.
        /// </summary>
        static readonly ConcurrentDictionary<Type, List<PropertyInfo>> PropertyCache = new ConcurrentDictionary<Type, List<PropertyInfo>>();
        /// <summary>
        /// Pairs each foreign-key member with the Relationship from its attribute. An empty list is
        /// cached for types without one, so the scan runs once per type.
        /// </summary>
        static readonly ConcurrentDictionary<Type, List<Tuple<FieldInfo, Relationship>>> ForeignKeyFieldCache = new ConcurrentDictionary<Type, List<Tuple<FieldInfo, Relationship>>>();
        static readonly ConcurrentDictionary<Type, List<Tuple<PropertyInfo, Relationship>>> ForeignKeyPropertyCache = new ConcurrentDictionary<Type, List<Tuple<PropertyInfo, Relationship>>>();
        /// <summary>
        /// Only non-null results are stored here, so a type with no key is rescanned on every call
        /// and throws each time.
        /// </summary>
        static readonly ConcurrentDictionary<Type, PropertyInfo> IdentityPropertyCache = new ConcurrentDictionary<Type, PropertyInfo>();
        /// <summary>
        /// This cache and the three below it also store null for types with no match, so
        /// TryGetValue succeeds with a null result and the scan is not repeated.
        /// </summary>
        static readonly ConcurrentDictionary<Type, PropertyInfo> BooleanPropertyCache = new ConcurrentDictionary<Type, PropertyInfo>();
        static readonly ConcurrentDictionary<Type, PropertyInfo> DateTimePropertyCache = new ConcurrentDictionary<Type, PropertyInfo>();
        static readonly ConcurrentDictionary<Type, PropertyInfo> DateTimeColumnCache = new ConcurrentDictionary<Type, PropertyInfo>();
        static readonly ConcurrentDictionary<Type, PropertyInfo> BooleanColumnCache = new ConcurrentDictionary<Type, PropertyInfo>();

        /// <summary>
        /// The match is a linear, case-sensitive name compare over the cached data properties. It
        /// returns null when the name is absent, and fields are never searched.
        /// </summary>
        public static PropertyInfo FindPropertyByName(Type Table, string Field)
        {
            return GetDataProperties(Table).FirstOrDefault(x => x.Name == Field);
        }

        /// <summary>
        /// Returns null both when no data property has that name and when the property's value is
        /// null, so callers cannot tell these cases apart.
        /// </summary>
        public static object GetPropertyValueByName(Type Table, object Record, string Column)
        {
            var pi = FindPropertyByName(Table, Column);
            return pi == null ? null : pi.GetValue(Record, null);
        }

        /// <summary>
        /// For a class deriving from List&lt;Order&gt;, GetListBaseType yields List&lt;Order&gt;
        /// and the result is Order. For typeof(List&lt;int&gt;) itself, the base is object, so the
        /// type is kept and the result is int.
        /// </summary>
        public static Type GetCollectionItemType(Type Table)
        {
            Type type = GetListBaseType(Table);

            if (!type.GetTypeInfo().IsGenericType)
            {
                return typeof(object);
            }

            return type.GetTypeInfo().GenericTypeArguments[0];
        }

        public static List<Tuple<FieldInfo, Relationship>> GetForeignKeyFields(Type Table)
        {
            List<Tuple<FieldInfo, Relationship>> result;

            if (ForeignKeyFieldCache.TryGetValue(Table, out result))
            {
                return result;
            }

            result = new List<Tuple<FieldInfo, Relationship>>();

            // Only members passed by GetDataFields are examined, so non-public, static or ignored
            // fields never count as foreign keys.
            foreach (FieldInfo fi in GetDataFields(Table))
            {
                ForeignKeyAttribute attribute = fi.GetCustomAttribute<ForeignKeyAttribute>();

                if (attribute != null)
                {
                    result.Add(Tuple.Create(fi, attribute.Relationship));
                }
            }

            // If two threads build the list at once, TryAdd keeps the first one stored; the other
            // thread returns its own equal list.
            ForeignKeyFieldCache.TryAdd(Table, result);
            return result;
        }

        public static List<Tuple<PropertyInfo, Relationship>> GetForeignKeyProperties(Type Table)
        {
            List<Tuple<PropertyInfo, Relationship>> result;

            if (ForeignKeyPropertyCache.TryGetValue(Table, out result))
            {
                return result;
            }

            result = new List<Tuple<PropertyInfo, Relationship>>();

            // Only members passed by GetDataProperties are examined, so read-only, static or
            // ignored properties never count as foreign keys.
            foreach (PropertyInfo pi in GetDataProperties(Table))
            {
                ForeignKeyAttribute attribute = pi.GetCustomAttribute<ForeignKeyAttribute>();

                if (attribute != null)
                {
                    result.Add(Tuple.Create(pi, attribute.Relationship));
                }
            }

            ForeignKeyPropertyCache.TryAdd(Table, result);
            return result;
        }

        public static PropertyInfo GetIdentityProperty(Type Table)
        {
            PropertyInfo result;

            if (IdentityPropertyCache.TryGetValue(Table, out result))
            {
                return result;
            }

            // An explicit PrimaryKeyAttribute takes precedence over naming conventions. Within
            // each strategy, the first match in reflection order wins.
            result = FindPrimaryKeyProperty(Table);
            if (result != null)
            {
                IdentityPropertyCache.TryAdd(Table, result);
                return result;
            }

            result = FindPrimaryKeyPropertyByConvention(Table);
            if (result != null)
            {
                IdentityPropertyCache.TryAdd(Table, result);
                return result;
            }

            throw new NinjaDbProException("PrimaryKeyAttribute is not set on {0}", Table.Name);
        }

        /// <summary>
        /// Returns the data property named "Id" when its type is bool or bool? and it lacks
        /// DisableAutoAttribute. Otherwise it returns null.
        /// </summary>
        public static PropertyInfo GetBooleanProperty(Type Table)
        {
            PropertyInfo result;

            if (BooleanPropertyCache.TryGetValue(Table, out result))
            {
                return result;
            }

            foreach (PropertyInfo pi in GetDataProperties(Table))
            {
                // This check and the next share the name and DisableAuto tests and differ only in
                // accepting bool versus bool?.
                if (pi.Name == "Id" && !pi.IsDefined(typeof(DisableAutoAttribute), true) && pi.PropertyType == typeof(bool))
                {
                    BooleanPropertyCache.TryAdd(Table, pi);
                    return pi;
                }

                if (pi.Name == "Id" && !pi.IsDefined(typeof(DisableAutoAttribute), true) && pi.PropertyType == typeof(bool?))
                {
                    BooleanPropertyCache.TryAdd(Table, pi);
                    return pi;
                }
            }

            BooleanPropertyCache.TryAdd(Table, null);
            return null;
        }

        /// <summary>
        /// A true value in the boolean Id property short-circuits to true. Otherwise the identity
        /// value is widened to long, so an int key of 0 and a long key of 0 both give true.
        /// Convert.ToBoolean and Convert.ToInt64 treat a null value as false and 0. A type with no
        /// key throws from GetIdentityProperty.
        /// </summary>
        public static bool IsZeroValue(object Record)
        {
            Type type = Record.GetType();
            PropertyInfo pi = GetBooleanProperty(type);

            if (pi != null && Convert.ToBoolean(pi.GetValue(Record, null)))
            {
                return true;
            }

            PropertyInfo idProperty = GetIdentityProperty(type);
            long id = Convert.ToInt64(idProperty.GetValue(Record, null));
            return id == 0L;
        }

        /// <summary>
        /// Same pattern as GetBooleanProperty, but it accepts an "Id" property of type DateTime or
        /// DateTime?.
        /// </summary>
        public static PropertyInfo GetDateTimeProperty(Type Table)
        {
            PropertyInfo result;

            if (DateTimePropertyCache.TryGetValue(Table, out result))
            {
                return result;
            }

            foreach (PropertyInfo pi in GetDataProperties(Table))
            {
                if (pi.Name == "Id" && !pi.IsDefined(typeof(DisableAutoAttribute), true) && pi.PropertyType == typeof(DateTime))
                {
                    DateTimePropertyCache.TryAdd(Table, pi);
                    return pi;
                }

                if (pi.Name == "Id" && !pi.IsDefined(typeof(DisableAutoAttribute), true) && pi.PropertyType == typeof(DateTime?))
                {
                    DateTimePropertyCache.TryAdd(Table, pi);
                    return pi;
                }
            }

            DateTimePropertyCache.TryAdd(Table, null);
            return null;
        }

        /// <summary>
        /// Returns the "LastEditedOn" data property typed DateTime or DateTime? and not marked
        /// DisableAuto, or null, caching either answer.
        /// </summary>
        public static PropertyInfo GetDateTimeColumnProperty(Type Table)
        {
            PropertyInfo result;

            if (DateTimeColumnCache.TryGetValue(Table, out result))
            {
                return result;
            }

            foreach (PropertyInfo pi in GetDataProperties(Table))
            {
                if (pi.Name == "LastEditedOn" && !pi.IsDefined(typeof(DisableAutoAttribute), true) && pi.PropertyType == typeof(DateTime))
                {
                    DateTimeColumnCache.TryAdd(Table, pi);
                    return pi;
                }

                if (pi.Name == "LastEditedOn" && !pi.IsDefined(typeof(DisableAutoAttribute), true) && pi.PropertyType == typeof(DateTime?))
                {
                    DateTimeColumnCache.TryAdd(Table, pi);
                    return pi;
                }
            }

            DateTimeColumnCache.TryAdd(Table, null);
            return null;
        }

        /// <summary>
        /// Returns the "IsDeleted" data property typed bool or bool? and not marked DisableAuto, or
        /// null, caching either answer.
        /// </summary>
        public static PropertyInfo GetBooleanColumnProperty(Type Table)
        {
            PropertyInfo result;

            if (BooleanColumnCache.TryGetValue(Table, out result))
            {
                return result;
            }

            foreach (PropertyInfo pi in GetDataProperties(Table))
            {
                if (pi.Name == "IsDeleted" && !pi.IsDefined(typeof(DisableAutoAttribute), true) && pi.PropertyType == typeof(bool))
                {
                    BooleanColumnCache.TryAdd(Table, pi);
                    return pi;
                }

                if (pi.Name == "IsDeleted" && !pi.IsDefined(typeof(DisableAutoAttribute), true) && pi.PropertyType == typeof(bool?))
                {
                    BooleanColumnCache.TryAdd(Table, pi);
                    return pi;
                }
            }

            BooleanColumnCache.TryAdd(Table, null);
            return null;
        }

        /// <summary>
        /// Record is the raw value, Table is the stored type and PropertyType is the local member
        /// type, as the exception message labels them. Every failure is reported through
        /// ThrowCastException.
        /// </summary>
        public static object ConvertValue(object Record, Type Table, Type PropertyType)
        {
            // A nullable target maps null to null. Otherwise it is unwrapped, so int? is converted
            // as int.
            if (IsNullableType(PropertyType))
            {
                if (Record == null)
                {
                    return null;
                }

                PropertyType = Nullable.GetUnderlyingType(PropertyType);
            }

            // A stored int? feeding an enum member is treated as plain int so the Enum.ToObject
            // branch below applies.
            if (IsNullableType(Table))
            {
                Type ptype = Nullable.GetUnderlyingType(Table);

                if (PropertyType != typeof(string) && ptype == typeof(int) && IsEnumType(PropertyType))
                {
                    Table = ptype;
                }
            }

            // A char source is replaced by its UInt16 code unless the target is string, so 'A'
            // becomes 65 before ChangeType. Floating-point and decimal targets, which reject char
            // directly, then succeed.
            if (Table == typeof(char) && PropertyType != typeof(string))
            {
                Record = Convert.ToUInt16(Record);
            }

            // A primitive of another type is rejected when the target is char. For example, int 65
            // throws rather than becoming 'A'.
            if (Table.GetTypeInfo().IsPrimitive && PropertyType == typeof(char) && Table != PropertyType)
            {
                ThrowCastException(Table, PropertyType, Record);
            }

            object result = null;

            try
            {
                // Convert.ChangeType cannot produce enum values, so int sources use Enum.ToObject.
                // That call also accepts numbers with no named member.
                if (Table == typeof(int) && IsEnumType(PropertyType))
                {
                    result = Enum.ToObject(PropertyType, Record);
                }
                else
                {
                    // Strings are parsed with the current culture, so "1,5" reads as 1.5 where the
                    // comma is the decimal separator.
                    result = Convert.ChangeType(Record, PropertyType, CultureInfo.CurrentCulture);
                }

                // A double beyond float range converts to infinity instead of failing, for example
                // 1e40 becomes +Infinity. It is therefore rejected explicitly.
                if (PropertyType == typeof(float) && float.IsInfinity((float)result))
                {
                    ThrowCastException(Table, PropertyType, Record);
                }
            }
            catch
            {
                // Format, overflow, invalid-cast and null-into-value-type failures all surface as
                // the same InvalidCastException naming both types and the value.
                ThrowCastException(Table, PropertyType, Record);
            }

            return result;
        }

        /// <summary>
        /// Returns true for IList&lt;T&gt; itself or any type implementing it, including arrays
        /// such as int[]. A type implementing only the non-generic IList returns false.
        /// </summary>
        public static bool IsListType(Type Table)
        {
            var ti = Table.GetTypeInfo();

            if (ti.IsGenericType && Table.GetGenericTypeDefinition() == typeof(IList<>))
            {
                return true;
            }

            foreach (var type in ti.ImplementedInterfaces)
            {
                if (type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return true;
                }
            }

            return false;
        }

        public static List<FieldInfo> GetDataFields(Type Table)
        {
            List<FieldInfo> result;

            if (FieldCache.TryGetValue(Table, out result))
            {
                return result;
            }

            // GetRuntimeFields also returns non-public fields, including compiler-generated
            // backing fields. IsDataField drops these by requiring public instance fields.
            var fList = Table.GetRuntimeFields().Where(IsDataField);
            result = fList.ToList();
            FieldCache.TryAdd(Table, result);
            return result;
        }

        public static List<PropertyInfo> GetDataProperties(Type Table)
        {
            List<PropertyInfo> result;

            if (PropertyCache.TryGetValue(Table, out result))
            {
                return result;
            }

            // GetRuntimeProperties includes non-public and static properties. IsDataProperty
            // filters them out before the list is cached.
            var pList = Table.GetRuntimeProperties().Where(IsDataProperty);

            result = pList.ToList();
            PropertyCache.TryAdd(Table, result);

            return result;
        }

        /// <summary>
        /// Uses the base type when it is generic or its full name contains "Long"; otherwise the
        /// type itself is inspected.
        /// </summary>
        static Type GetListBaseType(Type Table)
        {
            // Interfaces and object have no base type, so they fall through and are returned
            // unchanged.
            var baseType = Table.GetTypeInfo().BaseType;

            if (baseType != null)
            {
                if (baseType.GetTypeInfo().IsGenericType || baseType.FullName.Contains("Long"))
                {
                    return baseType;
                }
            }

            return Table;
        }

        /// <summary>
        /// Only data properties are searched, so a PrimaryKeyAttribute on a field or on a read-only
        /// property is not found.
        /// </summary>
        static PropertyInfo FindPrimaryKeyProperty(Type Table)
        {
            var props = GetDataProperties(Table);
            var list = props.Where(IsPrimaryKey);
            return list.FirstOrDefault();
        }

        /// <summary>
        /// Candidates are named "Id", the type name plus "Id", or one of two names produced by
        /// AsyncStreamReader.DecodePooledString. Each must be int or long. For class Order, an int
        /// OrderId qualifies, but a Guid Id does not.
        /// </summary>
        private static PropertyInfo FindPrimaryKeyPropertyByConvention(Type Table)
        {
            var props = GetDataProperties(Table);
            var list = props.Where(p => (p.Name == "Id"
                                         || p.Name == AsyncStreamReader.DecodePooledString(12L, 6, 1365082842)
                                         || p.Name == Table.Name + "Id"
                                         || p.Name == Table.Name + AsyncStreamReader.DecodePooledString(10L, 4, 1365082840))
                                        && (p.PropertyType == typeof(int) || p.PropertyType == typeof(long)));
            return list.FirstOrDefault();
        }

        /// <summary>
        /// True only for closed Nullable&lt;T&gt; types: int? gives true, while string or
        /// List&lt;int&gt; gives false.
        /// </summary>
        static bool IsNullableType(Type Table)
        {
            if (Table.GetTypeInfo().IsGenericType)
            {
                return Table.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
            }

            return false;
        }

        static bool IsEnumType(Type Table)
        {
            var t = Table.GetTypeInfo();
            bool b = t.IsEnum;
            return b;
        }

        /// <summary>
        /// Always throws. A null value is shown as empty text. If the value's ToString throws, msg
        /// stays null, which string.Format also renders as empty.
        /// </summary>
        static void ThrowCastException(Type Table, Type PropertyType, object Record)
        {
            string msg = null;

            try
            {
                if (Record != null)
                {
                    msg = Record.ToString();
                }
                else
                {
                    msg = "";
                }
            }
            catch
            {
            }

            throw new InvalidCastException(string.Format("Database Type: {0} Local Type: {1} Invalid Value: {2} Provide custom formatter or fix type", Table, PropertyType, msg));
        }

        /// <summary>
        /// Keeps public instance fields that lack IgnoreColumnAttribute. Private backing fields of
        /// auto-properties are excluded.
        /// </summary>
        static bool IsDataField(FieldInfo fi)
        {
            if (fi.IsPublic)
            {
                if (fi.IsStatic == false)
                {
                    if (fi.IsDefined(typeof(IgnoreColumnAttribute)) == false)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Both accessors must exist and be public instance methods. Properties such as { get;
        /// private set; } or get-only properties are excluded, so they are neither read nor written
        /// as columns.
        /// </summary>
        static bool IsDataProperty(PropertyInfo pi)
        {
            if (pi.GetMethod != null)
            {
                if (pi.GetMethod.IsPublic)
                {
                    if (pi.GetMethod.IsStatic == false)
                    {
                        if (pi.SetMethod != null)
                        {
                            if (pi.SetMethod.IsPublic)
                            {
                                if (pi.SetMethod.IsStatic == false)
                                {
                                    if (pi.IsDefined(typeof(IgnoreColumnAttribute)) == false)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Inherit is passed as true so a PrimaryKeyAttribute applied on an ancestor declaration
        /// can still be reported.
        /// </summary>
        static bool IsPrimaryKey(PropertyInfo x)
        {
            return x.IsDefined(typeof(PrimaryKeyAttribute), true);
        }
    }
}
