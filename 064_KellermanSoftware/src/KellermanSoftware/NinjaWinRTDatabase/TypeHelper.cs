/*
 * Uses reflection on entity types to find the members the database stores and the ones it treats
 * by convention: the primary key, foreign keys and the IsDirty, CreateDate, UpdateDate and
 * IsDeleted properties. Each lookup caches its answer per type in its own static dictionary,
 * guarded by a lock on that dictionary. Every lookup builds on GetTypeProperties or GetTypeFields,
 * which cache the filtered member lists themselves. Locks are always taken from the specific cache
 * toward _fields or _properties, never the reverse. ChangeType separately converts values to a
 * target member type and turns any failure into an InvalidCastException that shows the value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    internal static class TypeHelper
    {
        /// <summary>
        /// Per-type caches. The lists handed out are the cached instances themselves, so a caller
        /// that changes one changes what later callers see.
        /// </summary>
        private static readonly Dictionary<Type, List<FieldInfo>> _fields = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<Type, List<PropertyInfo>> _properties = new Dictionary<Type, List<PropertyInfo>>();
        private static readonly Dictionary<Type, List<Tuple<FieldInfo, Relationship>>> _foreignKeyFields = new Dictionary<Type, List<Tuple<FieldInfo, Relationship>>>();
        private static readonly Dictionary<Type, List<Tuple<PropertyInfo, Relationship>>> _foreignKeyProperties = new Dictionary<Type, List<Tuple<PropertyInfo, Relationship>>>();
        /// <summary>
        /// Filled only when a key is found. A type without one is not cached, so it is searched
        /// again and throws again on every call.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> _primaryKeyProperties = new Dictionary<Type, PropertyInfo>();

        /// <summary>
        /// These four caches also store null for types that lack the member, so the search runs
        /// once per type either way.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> _isDirtyProperties = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> _createDateProperties = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> _updateDateProperties = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> _isDeletedProperties = new Dictionary<Type, PropertyInfo>();

        /// <summary>
        /// Prefix matched against a base type's full name, which for a closed generic begins with
        /// this text followed by `1, so any List&lt;T&gt; matches.
        /// </summary>
        private const string _genericList = "System.Collections.Generic.List";

        /// <summary>
        /// Does a case-sensitive linear search over the cached public read-write properties. It
        /// returns null for an ignored, static, read-only or unknown name.
        /// </summary>
        public static PropertyInfo GetPropertyInfoByName(Type type, string propertyName)
        {
            var properties = GetTypeProperties(type);
            PropertyInfo item = properties.FirstOrDefault(o => o.Name == propertyName);
            return item;
        }

        /// <summary>
        /// Returns null both when the property is missing and when its value is null, so callers
        /// cannot tell the two apart.
        /// </summary>
        public static object GetPropertyValue(Type type, object value, string propertyName)
        {
            PropertyInfo propertyInfo = GetPropertyInfoByName(type, propertyName);
            return propertyInfo != null ? propertyInfo.GetValue(value, null) : null;
        }

        /// <summary>
        /// For class Orders : List&lt;Order&gt;, the base List&lt;Order&gt; is used and Order is
        /// returned. For List&lt;int&gt; itself the base is Object, so List&lt;int&gt; is kept and
        /// int is returned. A non-generic type yields object.
        /// </summary>
        public static Type GetListElementType(Type listType)
        {
            var underlyingListType = GetUnderlyingListType(listType);
            return underlyingListType.GetTypeInfo().IsGenericType ? underlyingListType.GetTypeInfo().GenericTypeArguments[0] : typeof(object);
        }

        public static List<Tuple<FieldInfo, Relationship>> GetForeignKeyFields(Type type)
        {
            lock (_foreignKeyFields)
            {
                List<Tuple<FieldInfo, Relationship>> foreignKeyFields;
                // A hit returns at once. Otherwise the scan runs under the lock, so a concurrent
                // caller for the same type waits and then finds the entry instead of adding a
                // duplicate key.
                if (_foreignKeyFields.TryGetValue(type, out foreignKeyFields))
                    return foreignKeyFields;

                foreignKeyFields = new List<Tuple<FieldInfo, Relationship>>();
                var fields = GetTypeFields(type);

                // Only public, non-static, non-ignored fields from GetTypeFields are checked. Each
                // field carrying ForeignKeyAttribute is paired with that attribute's Relationship.
                foreach (var field in fields)
                {
                    var foreignKeyAttribute = field.GetCustomAttribute<ForeignKeyAttribute>();
                    if (foreignKeyAttribute != null) foreignKeyFields.Add(Tuple.Create(field, foreignKeyAttribute.Relationship));
                }

                _foreignKeyFields.Add(type, foreignKeyFields);
                return foreignKeyFields;
            }
        }

        /// <summary>
        /// Same scheme as GetForeignKeyFields, applied to the read-write properties from
        /// GetTypeProperties.
        /// </summary>
        public static List<Tuple<PropertyInfo, Relationship>> GetForeignKeyProperties(Type type)
        {
            lock (_foreignKeyProperties)
            {
                List<Tuple<PropertyInfo, Relationship>> foreignKeyProperties;
                if (_foreignKeyProperties.TryGetValue(type, out foreignKeyProperties))
                    return foreignKeyProperties;

                foreignKeyProperties = new List<Tuple<PropertyInfo, Relationship>>();
                var properties = GetTypeProperties(type);

                foreach (var property in properties)
                {
                    var foreignKeyAttribute = property.GetCustomAttribute<ForeignKeyAttribute>();
                    if (foreignKeyAttribute != null) foreignKeyProperties.Add(Tuple.Create(property, foreignKeyAttribute.Relationship));
                }

                _foreignKeyProperties.Add(type, foreignKeyProperties);
                return foreignKeyProperties;
            }
        }

        /// <summary>
        /// An explicit PrimaryKeyAttribute wins over the naming convention. If both fail, a
        /// NinjaDbProException names the type.
        /// </summary>
        public static PropertyInfo GetPrimaryKeyProperty(Type type)
        {
            lock (_primaryKeyProperties)
            {
                PropertyInfo primaryKeyProperty;
                if (_primaryKeyProperties.TryGetValue(type, out primaryKeyProperty))
                    return primaryKeyProperty;

                primaryKeyProperty = GetPrimaryKeyPropertyByAttribute(type);
                if (primaryKeyProperty != null)
                {
                    _primaryKeyProperties.Add(type, primaryKeyProperty);
                    return primaryKeyProperty;
                }

                // For a type named Customer, this accepts an int or long property named ID, Id,
                // CustomerID or CustomerId.
                primaryKeyProperty = GetPrimaryKeyPropertyByName(type);
                if (primaryKeyProperty != null)
                {
                    _primaryKeyProperties.Add(type, primaryKeyProperty);
                    return primaryKeyProperty;
                }

                throw new NinjaDbProException("Cannot find primary key for type {0}.", type.Name);
            }
        }

        /// <summary>
        /// Helper function to get the isDirty property or null
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PropertyInfo GetIsDirtyProperty(Type type)
        {
            lock (_isDirtyProperties)
            {
                PropertyInfo isDirtyProperty;
                if (_isDirtyProperties.TryGetValue(type, out isDirtyProperty))
                    return isDirtyProperty;

                var properties = GetTypeProperties(type);
                foreach (var property in properties)
                {
                    // Matching is by exact name. A property marked with DisableAutoAttribute is
                    // skipped, and a property of any type other than bool or bool? is ignored,
                    // leaving the type with none.
                    if (property.Name == "IsDirty" && property.IsDefined(typeof(DisableAutoAttribute), true) == false)
                    {
                        if (property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?))
                        {
                            _isDirtyProperties.Add(type, property);
                            return property;
                        }
                    }
                }

                _isDirtyProperties.Add(type, null);
                return null;
            }
        }

        /// <summary>
        /// Returns the value of the IsDirty property or we assume true if it does not exist
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool GetIsDirtyValue(object value)
        {
            // Throws on a null value. With no IsDirty property, or with IsDirty true, the object
            // counts as dirty. A null bool? converts to false here.
            var type = value.GetType();
            var isDirtyProperty = TypeHelper.GetIsDirtyProperty(type);
            if (isDirtyProperty == null || Convert.ToBoolean(isDirtyProperty.GetValue(value, null)))
                return true;

            // An object marked clean still counts as dirty when its key is 0. For example, IsDirty
            // false with Id 0 gives true, and IsDirty false with Id 7 gives false. This step needs
            // a primary key, so a type without one throws here.
            var primaryKeyProperty = GetPrimaryKeyProperty(type);
            long id = Convert.ToInt64(primaryKeyProperty.GetValue(value, null));
            return id == 0; //new record - always save it
        }

        /// <summary>
        /// Helper method to find the CreateDate property
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PropertyInfo GetCreateDateProperty(Type type)
        {
            lock (_createDateProperties)
            {
                PropertyInfo createDateProperty;
                if (_createDateProperties.TryGetValue(type, out createDateProperty))
                    return createDateProperty;

                var properties = GetTypeProperties(type);
                foreach (var property in properties)
                {
                    // Same rules as GetIsDirtyProperty, but the property must be named CreateDate
                    // and be a DateTime or DateTime?.
                    if (property.Name == "CreateDate" && property.IsDefined(typeof(DisableAutoAttribute), true) == false)
                    {
                        if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                        {
                            _createDateProperties.Add(type, property);
                            return property;
                        }
                    }
                }

                _createDateProperties.Add(type, null);
                return null;
            }
        }

        /// <summary>
        /// Helper method to find the UpdateDate property
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PropertyInfo GetUpdateDateProperty(Type type)
        {
            lock (_updateDateProperties)
            {
                PropertyInfo updateDateProperty;
                if (_updateDateProperties.TryGetValue(type, out updateDateProperty))
                    return updateDateProperty;

                var properties = GetTypeProperties(type);
                foreach (var property in properties)
                {
                    // Same pattern for UpdateDate, which must also be a DateTime or DateTime?.
                    if (property.Name == "UpdateDate" && property.IsDefined(typeof(DisableAutoAttribute), true) == false)
                    {
                        if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                        {
                            _updateDateProperties.Add(type, property);
                            return property;
                        }
                    }
                }

                _updateDateProperties.Add(type, null);
                return null;
            }
        }

        /// <summary>
        /// Helper method to find the IsDeleted property
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PropertyInfo GetIsDeletedProperty(Type type)
        {
            lock (_isDeletedProperties)
            {
                PropertyInfo isDeletedProperty;
                if (_isDeletedProperties.TryGetValue(type, out isDeletedProperty))
                    return isDeletedProperty;

                var properties = GetTypeProperties(type);
                foreach (var property in properties)
                {
                    // Same pattern for IsDeleted, which must be a bool or bool?.
                    if (property.Name == "IsDeleted" && property.IsDefined(typeof(DisableAutoAttribute), true) == false)
                    {
                        if (property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?))
                        {
                            _isDeletedProperties.Add(type, property);
                            return property;
                        }
                    }
                }

                _isDeletedProperties.Add(type, null);
                return null;
            }
        }

        /// <summary>
        /// valueType is the declared type of value and drives the special cases below.
        /// conversionType is the member type being filled. Every failure comes out as
        /// InvalidCastException.
        /// </summary>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            // A null value for a nullable target returns null at once. Otherwise the target is
            // unwrapped, for example int? becomes int.
            if (IsNullableType(conversionType))
            {
                if (value == null)
                {
                    return null;
                }

                conversionType = Nullable.GetUnderlyingType(conversionType);
            }
            // A nullable source is unwrapped only for a string target, or for an int? source going
            // to an enum, so the int-to-enum branch below also covers int?.
            if (IsNullableType(valueType))
            {
                var typeToConvert = Nullable.GetUnderlyingType(valueType);

                if (conversionType == typeof(String) ||
                    (typeToConvert == typeof(int) && IsEnum(conversionType)))
                {
                    valueType = typeToConvert;
                }
            }
            // A char source becomes its UInt16 code first, because Convert does not turn char into
            // float, double or decimal. For example, 'A' becomes 65 and then converts to 65.0 as
            // double.
            if (valueType == typeof(char) && conversionType != typeof(string))
                value = Convert.ToUInt16(value);

            // Any other primitive going into char is rejected here. For example, int 65 to char
            // throws instead of yielding 'A'.
            if (valueType.GetTypeInfo().IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
                ThrowCastException(valueType, conversionType, value);

            object convertedValue = null;
            try
            {
                // An int source going to an enum uses Enum.ToObject, which also accepts values
                // outside the defined members, so 99 becomes enum value 99.
                if (valueType == typeof(int) && IsEnum(conversionType))
                {
                    convertedValue = Enum.ToObject(conversionType, value);
                }
                else
                {
                    // Uses the current culture, so string-to-number and number-to-string results
                    // depend on the thread's culture, such as its decimal separator.
                    convertedValue = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
                }

                // Narrowing a too-large double to float gives infinity instead of failing, for
                // example 1e300 becomes +Infinity. That case is therefore turned into a cast error
                // too.
                if (conversionType == typeof(float) && float.IsInfinity((float)convertedValue))
                    ThrowCastException(valueType, conversionType, value);
            }
            catch
            {
                // Any exception from the conversion, including the float check above, is replaced
                // by one InvalidCastException. ThrowCastException always throws, so convertedValue
                // is returned only on success.
                ThrowCastException(valueType, conversionType, value);
            }
            return convertedValue;
        }

        /// <summary>
        /// True when the type is IList&lt;T&gt; itself or implements it for some T. List&lt;int&gt;
        /// passes, but a non-generic IList or an IEnumerable&lt;T&gt; alone does not.
        /// </summary>
        public static bool IsIList(Type type)
        {
            TypeInfo typeInfo = type.GetTypeInfo();
            if (typeInfo.IsGenericType &&
                type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                return true;
            }

            foreach (var item in typeInfo.ImplementedInterfaces)
            {
                if (item.GetTypeInfo().IsGenericType &&
                    item.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return true;
                }
            }

            return false;
        }

        #region private

        /// <summary>
        /// Only the direct base type is checked, so a class two levels below List&lt;T&gt; is
        /// returned unchanged.
        /// </summary>
        private static Type GetUnderlyingListType(Type listType)
        {
            Type type = listType.GetTypeInfo().BaseType;
            if (type != null && type.FullName.Contains(_genericList)) return type;
            return listType;
        }

        /// <summary>
        /// GetRuntimeFields also returns non-public fields, hence the filter to public instance
        /// fields without IgnoreColumnAttribute.
        /// </summary>
        public static List<FieldInfo> GetTypeFields(Type type)
        {
            lock (_fields)
            {
                List<FieldInfo> fields;
                if (_fields.TryGetValue(type, out fields))
                    return fields;

                var fieldsQuery = type.GetRuntimeFields().Where(fieldInfo => fieldInfo.IsPublic &&
                    !fieldInfo.IsStatic && !fieldInfo.IsDefined(typeof(IgnoreColumnAttribute)));

                fields = fieldsQuery.ToList();
                _fields.Add(type, fields);
                return fields;
            }
        }

        /// <summary>
        /// Keeps only properties that have both a public instance getter and a public instance
        /// setter and no IgnoreColumnAttribute, so read-only properties are never stored.
        /// </summary>
        public static List<PropertyInfo> GetTypeProperties(Type type)
        {
            lock (_properties)
            {
                List<PropertyInfo> properties;
                if (_properties.TryGetValue(type, out properties))
                    return properties;

                var propertiesQuery = from propertyInfo in type.GetRuntimeProperties()
                                      where propertyInfo.GetMethod != null && propertyInfo.GetMethod.IsPublic && !propertyInfo.GetMethod.IsStatic && propertyInfo.SetMethod != null && propertyInfo.SetMethod.IsPublic && !propertyInfo.SetMethod.IsStatic
                                      && !propertyInfo.IsDefined(typeof(IgnoreColumnAttribute))
                                      select propertyInfo;

                properties = propertiesQuery.ToList();
                _properties.Add(type, properties);
                return properties;
            }
        }

        /// <summary>
        /// If several properties carry PrimaryKeyAttribute, the first one in reflection order is
        /// used.
        /// </summary>
        private static PropertyInfo GetPrimaryKeyPropertyByAttribute(Type type)
        {
            var properties = GetTypeProperties(type)
                .Where(property => property.IsDefined(typeof(PrimaryKeyAttribute)));

            return properties.FirstOrDefault();
        }

        private static PropertyInfo GetPrimaryKeyPropertyByName(Type type)
        {
            var properties = GetTypeProperties(type)
                .Where(property => (property.Name == "ID" || property.Name == "Id" ||
                    property.Name == type.Name + "ID" || property.Name == type.Name + "Id")
                    && (property.PropertyType == typeof(int) || property.PropertyType == typeof(long)));

            return properties.FirstOrDefault();
        }

        /// <summary>
        /// True only for Nullable&lt;T&gt;. Reference types and other structs give false.
        /// </summary>
        private static bool IsNullableType(Type type)
        {
            return type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        private static bool IsEnum(Type type)
        {
            return type.GetTypeInfo().IsEnum;
        }

        /// <summary>
        /// Always throws. If value.ToString itself throws, the message shows an empty value, so the
        /// cast error is still the one raised.
        /// </summary>
        private static void ThrowCastException(Type sourceType, Type targetType, object value)
        {
            string strValue = null;
            try
            {
                strValue = value == null ? "(null)" : value.ToString();
            }
            catch
            { }

            string strException = string.Format("Cannot cast from {0} to {1}, value: {2}", sourceType, targetType, strValue);
            throw new InvalidCastException(strException);
        }

        #endregion private
    }
}
