/*
 * Answers reflection questions about entity types for the database, such as which public
 * properties and fields take part, which one is the primary key, which carry foreign key
 * attributes, and which follow the IsDirty, CreateDate, UpdateDate and IsDeleted conventions.
 * GetTypeProperties and GetTypeFields build the base member lists, and every other lookup filters
 * those lists. Each lookup caches its answer per Type in a static ConcurrentDictionary, so the
 * reflection cost is paid once per type and the cached lists are shared by all callers. ChangeType
 * converts stored values to a target type and turns any failure into an InvalidCastException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Helps converts reference properties using reflection without the caller 
    /// knowing the type info
    /// </summary>
    internal static class TypeHelper
    {
        #region Private Fields

        /// <summary>
        /// GetUnderlyingListType matches this as a substring of a base type's FullName, which for a
        /// closed generic looks like "System.Collections.Generic.List`1[[...]]".
        /// </summary>
        private const string _genericList = "System.Collections.Generic.List";

        #endregion

        /// <summary>
        /// TryAdd is used without locking, so two threads seeing the same new type may both build a
        /// list; the first one stored is kept, and the other thread returns its own equal copy.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, List<FieldInfo>> _fields = new ConcurrentDictionary<Type, List<FieldInfo>>();

        private static readonly ConcurrentDictionary<Type, List<PropertyInfo>> _properties = new ConcurrentDictionary<Type, List<PropertyInfo>>();

        private static readonly ConcurrentDictionary<Type, List<Tuple<FieldInfo, Relationship>>> _foreignKeyFields =
            new ConcurrentDictionary<Type, List<Tuple<FieldInfo, Relationship>>>();

        private static readonly ConcurrentDictionary<Type, List<Tuple<PropertyInfo, Relationship>>> _foreignKeyProperties =
            new ConcurrentDictionary<Type, List<Tuple<PropertyInfo, Relationship>>>();

        private static readonly ConcurrentDictionary<Type, PropertyInfo> _primaryKeyProperties = new ConcurrentDictionary<Type, PropertyInfo>();

        /// <summary>
        /// Null values are stored for types without the property, so a later TryGetValue succeeds
        /// with null and the scan is not repeated.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyInfo> _isDirtyProperties = new ConcurrentDictionary<Type, PropertyInfo>();

        private static readonly ConcurrentDictionary<Type, PropertyInfo> _createDateProperties = new ConcurrentDictionary<Type, PropertyInfo>();

        private static readonly ConcurrentDictionary<Type, PropertyInfo> _updateDateProperties = new ConcurrentDictionary<Type, PropertyInfo>();

        private static readonly ConcurrentDictionary<Type, PropertyInfo> _isDeletedProperties = new ConcurrentDictionary<Type, PropertyInfo>();

        #region Members

        /// <summary>
        /// The name comparison is case-sensitive and only sees properties that pass the
        /// GetTypeProperties filter, so a read-only or ignored property returns null.
        /// </summary>
        public static PropertyInfo GetPropertyInfoByName(Type type, string propertyName)
        {
            IEnumerable<PropertyInfo> properties = GetTypeProperties(type);
            return properties.FirstOrDefault(o => o.Name == propertyName);
        }

        public static object GetPropertyValue(Type type, object value, string propertyName)
        {
            PropertyInfo prop = GetPropertyInfoByName(type, propertyName);

            // A missing property and a property whose value is null both give null, so callers
            // cannot tell the two apart.
            if (prop != null)
            {
                return prop.GetValue(value, null);
            }

            return null;
        }

        /// <summary>
        /// For class Orders : List&lt;Customer&gt;, the base type List&lt;Customer&gt; is used and
        /// Customer is returned; for List&lt;int&gt; the base is Object, so List&lt;int&gt; itself
        /// is tested and int is returned; for a non-generic list, Object is returned.
        /// </summary>
        public static Type GetListElementType(Type listType)
        {
            Type typeToTest = GetUnderlyingListType(listType);

            if (!typeToTest.GetTypeInfo().IsGenericType)
            {
                return typeof(Object);
            }

            return typeToTest.GetTypeInfo().GenericTypeArguments[0];
        }

        public static List<Tuple<FieldInfo, Relationship>> GetForeignKeyFields(Type type)
        {
            List<Tuple<FieldInfo, Relationship>> result;
            if (_foreignKeyFields.TryGetValue(type, out result))
            {
                return result;
            }

            result = new List<Tuple<FieldInfo, Relationship>>();

            // Only public instance fields without IgnoreColumnAttribute are examined, because
            // GetTypeFields has already filtered the rest.
            foreach (FieldInfo fieldInfo in GetTypeFields(type))
            {
                var attribute = fieldInfo.GetCustomAttribute<ForeignKeyAttribute>();
                if (attribute != null)
                {
                    result.Add(Tuple.Create(fieldInfo, attribute.Relationship));
                }
            }

            _foreignKeyFields.TryAdd(type, result);
            return result;
        }

        public static List<Tuple<PropertyInfo, Relationship>> GetForeignKeyProperties(Type type)
        {
            List<Tuple<PropertyInfo, Relationship>> result;
            if (_foreignKeyProperties.TryGetValue(type, out result))
            {
                return result;
            }

            result = new List<Tuple<PropertyInfo, Relationship>>();

            foreach (PropertyInfo propertyInfo in GetTypeProperties(type))
            {
                var attribute = propertyInfo.GetCustomAttribute<ForeignKeyAttribute>();
                if (attribute != null)
                {
                    result.Add(Tuple.Create(propertyInfo, attribute.Relationship));
                }
            }

            _foreignKeyProperties.TryAdd(type, result);
            return result;
        }

        /// <summary>
        /// An explicit PrimaryKeyAttribute wins over the naming convention; only a found key is
        /// cached, so a type without one is rescanned and throws again on every call.
        /// </summary>
        public static PropertyInfo GetPrimaryKeyProperty(Type type)
        {
            PropertyInfo result;
            if (_primaryKeyProperties.TryGetValue(type, out result))
            {
                return result;
            }

            result = GetPrimaryKeyPropertyByAttribute(type);
            if (result != null)
            {
                _primaryKeyProperties.TryAdd(type, result);
                return result;
            }

            result = GetPrimaryKeyPropertyByName(type);
            if (result != null)
            {
                _primaryKeyProperties.TryAdd(type, result);
                return result;
            }

            throw new NinjaDbProException("Cannot find primary key for type {0}.", type.Name);
        }

        public static PropertyInfo GetIsDirtyProperty(Type type)
        {
            PropertyInfo result;
            if (_isDirtyProperties.TryGetValue(type, out result))
            {
                return result;
            }

            foreach (PropertyInfo info in GetTypeProperties(type))
            {
                // IsDefined with inherit true lets a DisableAutoAttribute declared on an
                // overridden base property also switch the convention off.
                if (info.Name == "IsDirty" && !info.IsDefined(typeof(DisableAutoAttribute), true))
                {
                    // A property named IsDirty of any other type is ignored, and the scan keeps
                    // looking rather than failing.
                    if (info.PropertyType == typeof(bool) || info.PropertyType == typeof(bool?))
                    {
                        _isDirtyProperties.TryAdd(type, info);
                        return info;
                    }                    
                }
            }

            _isDirtyProperties.TryAdd(type, null);
            return null;
        }

        public static bool GetIsDirtyValue(object value)
        {
            Type type = value.GetType();
            PropertyInfo info = GetIsDirtyProperty(type);

            // Convert.ToBoolean returns false for a null bool?, so an IsDirty that is null counts
            // as clean and falls through to the key check.
            if (info == null || Convert.ToBoolean(info.GetValue(value, null)))
            {
                return true;
            }

            // An entity with an IsDirty property but no primary key makes GetPrimaryKeyProperty
            // throw here.
            PropertyInfo idInfo = GetPrimaryKeyProperty(type);
            var id = Convert.ToInt64(idInfo.GetValue(value, null));

            // A key of 0 marks an entity that was never saved, so it is dirty even when IsDirty is
            // false; e.g. IsDirty false and Id 0 gives true, IsDirty false and Id 7 gives false.
            if (id == 0)
                return true;

            return false;           
        }

        public static PropertyInfo GetCreateDateProperty(Type type)
        {
            PropertyInfo result;
            if (_createDateProperties.TryGetValue(type, out result))
            {
                return result;
            }

            foreach (PropertyInfo info in GetTypeProperties(type))
            {
                if (info.Name == "CreateDate" && !info.IsDefined(typeof(DisableAutoAttribute), true))
                {
                    if (info.PropertyType == typeof(DateTime) || info.PropertyType == typeof (DateTime?))
                    {
                        _createDateProperties.TryAdd(type, info);
                        return info;
                    }
                }
            }

            _createDateProperties.TryAdd(type, null);
            return null;
        }

        public static PropertyInfo GetUpdateDateProperty(Type type)
        {
            PropertyInfo result;
            if (_updateDateProperties.TryGetValue(type, out result))
            {
                return result;
            }

            foreach (PropertyInfo info in GetTypeProperties(type))
            {
                if (info.Name == "UpdateDate" && !info.IsDefined(typeof(DisableAutoAttribute), true))
                {
                    if (info.PropertyType == typeof(DateTime) || info.PropertyType == typeof(DateTime?))
                    {
                        _updateDateProperties.TryAdd(type, info);
                        return info;
                    }
                }
            }

            _updateDateProperties.TryAdd(type, null);
            return null;
        }

        public static PropertyInfo GetIsDeletedProperty(Type type)
        {
            PropertyInfo result;
            if (_isDeletedProperties.TryGetValue(type, out result))
            {
                return result;
            }

            foreach (PropertyInfo info in GetTypeProperties(type))
            {
                if (info.Name == "IsDeleted" && !info.IsDefined(typeof(DisableAutoAttribute), true))
                {
                    if (info.PropertyType == typeof(bool) || info.PropertyType == typeof(bool?))
                    {
                        _isDeletedProperties.TryAdd(type, info);
                        return info;
                    }
                }
            }

            _isDeletedProperties.TryAdd(type, null);
            return null;
        }

        /// <summary>
        /// A nullable target with a null value short-circuits to null; for a non-nullable target, a
        /// null value fails inside Convert.ChangeType and is reported as an InvalidCastException.
        /// </summary>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            if (IsNullableType(conversionType))
            {
                if (value == null)
                {
                    return null;
                }

                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            if (IsNullableType(valueType))
            {
                var underlyingType = Nullable.GetUnderlyingType(valueType);

                // The source type is unwrapped from Nullable only when the target is string or
                // when an int? goes to an enum; e.g. int? 5 to a target enum sets valueType to
                // int, so Enum.ToObject is used below.
                if (conversionType == typeof(string) || ((underlyingType == typeof(int)) && IsEnum(conversionType)))
                {
                    valueType = underlyingType;
                }
            }

            // Convert does not turn char into numbers directly, so 'A' becomes ushort 65 first and
            // then converts to 65 in the target type; valueType stays char for the checks below.
            if (valueType == typeof(char) && conversionType != typeof(string))
            {
                value = Convert.ToUInt16(value);
            }

            // For example, int to char throws here, while string to char is allowed because string
            // is not primitive and Convert handles it.
            if (valueType.GetTypeInfo().IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                
                // Conversion to char is only allowed from char
                ThrowCastException(valueType, conversionType, value);
            }

            object result = null;

            try
            {
                if (valueType == typeof(int) && IsEnum(conversionType))
                {
                    result = Enum.ToObject(conversionType, value);
                }
                else
                {
                    result = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
                }

                // Converting double/float/decimal to float can cause overflow, throw exception
                if (conversionType == typeof(float) && float.IsInfinity((float)result))
                {
                    ThrowCastException(valueType, conversionType, value);
                }
            }
            catch
            {
                // Any exception from the conversion, including FormatException, OverflowException
                // and the one thrown just above, becomes a single InvalidCastException naming the
                // source type, the target type and the value.
                ThrowCastException(valueType, conversionType, value);
            }

            return result;
        }

        /// <summary>
        /// The type itself being IList&lt;T&gt; is checked first because an interface type does not
        /// list itself among its ImplementedInterfaces; List&lt;int&gt; passes through the
        /// interface loop.
        /// </summary>
        public static bool IsIList(Type type)
        {
            TypeInfo ti = type.GetTypeInfo();


            if (ti.IsGenericType && type.GetGenericTypeDefinition() == typeof (IList<>))
            {
                return true;
            }

            foreach (Type currency in ti.ImplementedInterfaces)
            {
                if (currency.GetTypeInfo().IsGenericType)
                {
                    if (currency.GetGenericTypeDefinition() == typeof (IList<>))
                    {
                        return true;
                    }                    
                }
            }

            return false;
        }

        public static List<FieldInfo> GetTypeFields(Type type)
        {
            List<FieldInfo> output;
            if (_fields.TryGetValue(type, out output))
            {
                return output;
            }

            // GetRuntimeFields includes non-public, static and inherited fields, so only public
            // instance fields are kept, and IgnoreColumnAttribute excludes a field from storage.
            IEnumerable<FieldInfo> fieldQuery = type.GetRuntimeFields().Where(fieldInfo => fieldInfo.IsPublic && (!fieldInfo.IsStatic && !fieldInfo.IsDefined(typeof(IgnoreColumnAttribute))));
            output = fieldQuery.ToList();

            _fields.TryAdd(type, output);

            return output;
        }

        public static List<PropertyInfo> GetTypeProperties(Type type)
        {
            List<PropertyInfo> output;
            if (_properties.TryGetValue(type, out output))
            {
                return output;
            }

            // A property needs both a public instance getter and a public instance setter, so
            // read-only and write-only properties are left out along with those marked
            // IgnoreColumnAttribute.
            IEnumerable<PropertyInfo> propertyQuery = type.GetRuntimeProperties().Where(propertyInfo =>
                ((propertyInfo.GetMethod != null && propertyInfo.GetMethod.IsPublic) && (!propertyInfo.GetMethod.IsStatic) &&
                (propertyInfo.SetMethod != null && propertyInfo.SetMethod.IsPublic) && (!propertyInfo.SetMethod.IsStatic)) && !propertyInfo.IsDefined(typeof(IgnoreColumnAttribute)));
            output = propertyQuery.ToList();

            _properties.TryAdd(type, output);

            return output;
        }

        #endregion

        #region Private

        private static Type GetUnderlyingListType(Type listType)
        {
            Type typeToTest = listType.GetTypeInfo().BaseType;

            // Interfaces and Object have no base type, so the given type is tested as it is.
            if (typeToTest == null)
                return listType;

            if (!typeToTest.FullName.Contains(_genericList))
            {
                return listType;
            }

            return typeToTest;
        }

        private static PropertyInfo GetPrimaryKeyPropertyByAttribute(Type type)
        {
            var properties =
                from property in GetTypeProperties(type)
                where property.IsDefined(typeof (PrimaryKeyAttribute))
                select property;

            return properties.FirstOrDefault();
        }

        /// <summary>
        /// For a type named Customer the candidates are ID, Id, CustomerID and CustomerId, and only
        /// int or long ones count; when several match, the first in GetTypeProperties order is
        /// used.
        /// </summary>
        private static PropertyInfo GetPrimaryKeyPropertyByName(Type type)
        {
            var properties =
                from property in GetTypeProperties(type)
                where (property.Name == "ID" || property.Name == "Id" || property.Name == (type.Name + "ID") || property.Name == (type.Name + "Id")) &&
                (property.PropertyType == typeof(int) || property.PropertyType == typeof(long))
                select property;

            return properties.FirstOrDefault();
        }

        private static bool IsNullableType(Type type)
        {
            return type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        private static bool IsEnum(Type type)
        {
            return type.GetTypeInfo().IsEnum;
        }

        private static void ThrowCastException(Type sourceType, Type targetType, object value)
        {
            string valueString = null;

            // A throwing ToString is swallowed so that the InvalidCastException is still raised;
            // the value then shows as empty in the message.
            try
            {
                valueString = (value == null) ? "(null)" : value.ToString();
            }
            catch
            { }

            string message = String.Format("Cannot cast from {0} to {1}, value: {2}", sourceType, targetType, valueString);

            throw new InvalidCastException(message);
        }

        #endregion
    }
}
