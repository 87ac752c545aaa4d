using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.Internal
{
    /// <summary>
    /// Reflection helpers whose caches are static and never cleared, so results stay fixed for the
    /// life of the process.
    /// </summary>
    internal static class TypeHelper
    {
        private static Regex classNameCleanup = new Regex(StringResolver.ResolveString(473129427, 'Ç', 1, 3));
        private static readonly string[] ignoredAttributeNames = new string[] { StringResolver.ResolveString(473129249, '^', 2, 8), StringResolver.ResolveString(473129272, '¾', 5, 7) };
        /// <summary>
        /// Holds only class names that resolved successfully, so a failed name is looked up again
        /// on every call.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> typeCache = new ConcurrentDictionary<string, global::System.Type>();
        /// <summary>
        /// Keyed by type. Each list is read when that type's field and property caches are first
        /// built.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, List<string>> ignoredMembers = new ConcurrentDictionary<global::System.Type, List<string>>();
        private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, FieldInfo>> fieldCache = new ConcurrentDictionary<global::System.Type, global::System.Collections.Concurrent.ConcurrentDictionary<string, global::System.Reflection.FieldInfo>>();
        private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyInfo>> propertyCache = new ConcurrentDictionary<global::System.Type, global::System.Collections.Concurrent.ConcurrentDictionary<string, global::System.Reflection.PropertyInfo>>();

        /// <summary>
        /// Registers the names of the members of a type that are ignored.
        /// </summary>
        /// <param name="theType">The type the members belong to</param>
        /// <param name="values">The names of the members to ignore</param>
        public static void RegisterIgnoredMembers(this Type theType, IEnumerable<string> values)
        {
            // Replaces any earlier list for this type. It must run before the type's field or
            // property cache is first built, because those caches are never rebuilt and later
            // registrations would not affect them.
            ignoredMembers[theType] = values.ToList();
        }

        /// <summary>
        /// Is this type a nullable type
        /// </summary>
        /// <param name="type">the type to check</param>
        /// <returns>true if the type is nullable</returns>
        public static bool IsNullableType(this Type type)
        {
            // Only the closed Nullable<T> form matches. A class type is never nullable here.
            return type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Is this object the default value for its type
        /// </summary>
        /// <param name="owner">the object to check</param>
        /// <param name="type">the type to use for comparison if the object is null</param>
        /// <returns>true if the value is its default</returns>
        public static bool IsDefaultValue(this object owner, Type type)
        {
            // Value types are compared boxed, so 0 matches default(int). A null owner counts as
            // default only for reference and nullable types.
            return object.Equals(owner, type.GetDefaultValue());
        }

        /// <summary>
        /// Returns the default value for a given type.
        /// </summary>
        /// <param name="type">Type to get the default value for.</param>
        /// <returns>The default value for the specified type.</returns>
        public static object GetDefaultValue(this Type type)
        {
            // For a Nullable<T> type, CreateInstance gives null, so a null owner counts as that
            // type's default.
            return type.GetTypeInfo().IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Is this type a simple type (string, int,Guid, Uri,etc)
        /// </summary>
        /// <param name="type">the type to check</param>
        /// <returns>true if the type is one of the simple types</returns>
        public static bool IsSimpleType(this Type type)
        {
            // The nullable is unwrapped first, so int? counts as simple whenever int does.
            var underLyingType = type.IsNullableType() ? Nullable.GetUnderlyingType(type) : type;

            // Primitive covers bool, char, the integer types, float and double. Decimal, DateTime,
            // TimeSpan, string, enums, Guid and Uri are added by hand.
            return underLyingType.GetTypeInfo().IsPrimitive ||
                underLyingType == typeof(decimal) ||
                underLyingType == typeof(DateTime) ||
                underLyingType == typeof(TimeSpan) ||
                underLyingType == typeof(string) ||
                underLyingType.GetTypeInfo().IsEnum ||
                underLyingType == typeof(Guid) ||
                underLyingType == typeof(Uri);
        }

        /// <summary>
        /// Is this type an array
        /// </summary>
        /// <param name="type">the type to check</param>
        /// <returns>true if the type is an array</returns>
        public static bool IsArrayType(this Type type)
        {
            // Any array type matches. Arrays also implement IList, so they pass IsListType as
            // well.
            return typeof(Array).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo());
        }

        /// <summary>
        /// Is this type an IList type
        /// </summary>
        /// <param name="type">the type to check</param>
        /// <returns>true if the type is an IList type</returns>
        public static bool IsListType(this Type type)
        {
            return typeof (IList).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo());
        }

        /// <summary>
        /// Is this type an IDictionary
        /// </summary>
        /// <param name="type">the type to check</param>
        /// <returns>true if the type is an IDictionary</returns>
        public static bool IsDictionaryType(this Type type)
        {
            return typeof (IDictionary).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo());
        }

        /// <summary>
        /// Returns the object type of a list
        /// </summary>
        /// <param name="list">The list to get the object type for</param>
        /// <returns>The type if it can be determined. Object otherwise</returns>
        public static Type GetListItemType(this IList list)
        {
            // The runtime type of the instance is used, not the declared type of the variable.
            return GetElementType(list.GetType());
        }

        /// <summary>
        /// Returns the object type of a list
        /// </summary>
        /// <param name="type">The type to get the object type for</param>
        /// <returns>The type if it can be determined. Object otherwise</returns>
        public static Type GetElementType(this Type type)
        {
            Type actualType = type.GetActualType();
            // Only the first generic argument is taken. For example, List<int> gives int, and a
            // non-generic ArrayList gives object.
            return actualType.GetTypeInfo().IsGenericType ?
                actualType.GetTypeInfo().GenericTypeArguments[0] : typeof(object);
        }

        /// <summary>
        /// Get the object types of a dictionary
        /// </summary>
        /// <param name="dictionary">the dictionary to inspect</param>
        /// <returns>A Tuple of keyType and valueType</returns>
        public static Tuple<Type, Type> GetDictionaryTypes(this IDictionary dictionary)
        {
            return dictionary.GetType().GetDictionaryTypes();
        }

        /// <summary>
        /// Get the object types of a dictionary
        /// </summary>
        /// <param name="type">the type to inspect</param>
        /// <returns>A Tuple of keyType and valueType</returns>
        public static Tuple<Type, Type> GetDictionaryTypes(this Type type)
        {
            Type actualType = type.GetActualDictionaryType();
            // Key and value come from generic arguments 0 and 1. For example, Dictionary<string,
            // int> gives (string, int), and Hashtable gives (object, object).
            Type keyType = actualType.GetTypeInfo().IsGenericType ?
                actualType.GetTypeInfo().GenericTypeArguments[0] : typeof(object);

            Type valueType =  
                actualType.GetTypeInfo().IsGenericType ?
                actualType.GetTypeInfo().GenericTypeArguments[1] : typeof(object);

            return Tuple.Create(keyType, valueType);
        }

        /// <summary>
        /// Returns the fields for a given type and name
        /// </summary>
        /// <param name="type">the type to get the field for</param>
        /// <returns>A dictionary but cached for performance</returns>
        public static ConcurrentDictionary<string, FieldInfo> GetFieldCache(this Type type)
        {
            ConcurrentDictionary<string, FieldInfo> concurrentDictionary;

            // Two threads that miss at the same time each build a dictionary. TryAdd keeps the
            // first one stored, but each caller still gets back the dictionary it built.
            if (fieldCache.TryGetValue(type, out concurrentDictionary))
                return concurrentDictionary;

            //Get all the public instance fields that are not ignored
            var lisFields = type.GetRuntimeFields().Where(f => f.IsPublic && !f.IsStatic && !IsIgnoredMember(type, f)).ToDictionary(f => f.Name);

            // ToDictionary throws ArgumentException if two fields share a name, as can happen with
            // fields hidden across the class hierarchy.
            concurrentDictionary = new ConcurrentDictionary<string, FieldInfo>(lisFields);
            fieldCache.TryAdd(type, concurrentDictionary);
            return concurrentDictionary;
        }

        /// <summary>
        /// Returns the properties for a given type and name
        /// </summary>
        /// <param name="type">the type to get the field for</param>
        /// <returns>A dictionary but cached for performance</returns>
        public static ConcurrentDictionary<string, PropertyInfo> GetPropertyCache(this Type type)
        {
            ConcurrentDictionary<string,PropertyInfo> concurrentDictionary;

            if (propertyCache.TryGetValue(type, out concurrentDictionary))
                return concurrentDictionary;

            // Get all the public instance properties that are not ignored
            var lisProperties = type.GetRuntimeProperties().Where(p => p.GetMethod != null &&
                                                                       p.GetMethod.IsPublic &&
                                                                       !p.GetMethod.IsStatic &&
                                                                       p.SetMethod != null
                                                                       && p.SetMethod.IsPublic &&
                                                                       !p.SetMethod.IsStatic &&
                                                                       !IsIgnoredMember(type, p))
                                                                       .ToDictionary(p => p.Name);

            concurrentDictionary = new ConcurrentDictionary<string, PropertyInfo>(lisProperties);
            propertyCache.TryAdd(type, concurrentDictionary);

            return concurrentDictionary;
        }

        /// <summary>
        /// Get the field information about a field
        /// </summary>
        /// <param name="type">the type to get the field from</param>
        /// <param name="fieldName">the name of the field</param>
        /// <returns>FieldInfo if found otherwise null</returns>
        public static FieldInfo GetField(this Type type, string fieldName)
        {
            // Building the cache here means the first lookup for a type pays for the full
            // reflection scan.
            ConcurrentDictionary<string, FieldInfo> dictionary = GetFieldCache(type);

            FieldInfo field;
            if (!dictionary.TryGetValue(fieldName, out field))
                return null;

            return field;
        }

        /// <summary>
        /// Get the property information about a property
        /// </summary>
        /// <param name="type">the type to get the field from</param>
        /// <param name="propertyName">the name of the property</param>
        /// <returns>PropertyInfo if found otherwise null</returns>
        public static PropertyInfo GetProperty(this Type type, string propertyName)
        {
            ConcurrentDictionary<string, PropertyInfo> dictionary = GetPropertyCache(type);

            PropertyInfo prop;
            if (!dictionary.TryGetValue(propertyName, out prop))
                return null;

            return prop;
        }

        /// <summary>
        /// Load a type from the loaded assemblies, if not found then load the type.
        /// </summary>
        /// <param name="className">the class name of the type to load</param>
        /// <param name="messageFormat">format for errors to return</param>
        public static Type ResolveType(string className, string messageFormat)
        {
            Type type;
            // The cache is keyed by the exact className string. A different spelling of the same
            // type is resolved and cached separately.
            if (typeCache.TryGetValue(className, out type))
                return type;

            Exception exception = null;

            // A throwing lookup is not fatal. The exception is kept and the cleaned-up name is
            // tried next.
            try
            {
                type = global::System.Type.GetType(className);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (type != null)
                return type;

            try
            {
                //Fix className to look for instead version, culture neutral, etc
                string newClassName = FixClassName(className);
                // This second lookup passes false, so a missing type returns null rather than
                // throwing. An exception can still come from a malformed name.
                type = global::System.Type.GetType(newClassName, false);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // The exception passed on is the last one recorded. It may be null when both lookups
            // just returned null.
            if (type == null)
                throw new SerializerException(string.Format(messageFormat, className), exception);

            typeCache.TryAdd(className, type);
            return type;
        }

        /// <summary>
        /// Changes a type - needed to deal with nullable types, enums stored as ints or strings, etc
        /// </summary>
        /// <param name="value">the value to change</param>
        /// <param name="actualType">the type of the value</param>
        /// <param name="wantedType">the wanted type</param>
        /// <returns>new object of the changed type</returns>
        public static object ConvertValue(this object value, Type actualType, Type wantedType)
        {
            //Simple types when nulls are found
            // public int? Minimum;
            if (wantedType.IsNullableType())
            {
                //Don't try to convert null to an int
                if (value == null)
                    return null;

                // Null was handled just above, so from here on the wanted type is the underlying
                // one. For example, int? becomes int.
                wantedType = Nullable.GetUnderlyingType(wantedType);
            }

            if (actualType.IsNullableType())
            {
                Type nulledType = Nullable.GetUnderlyingType(actualType);

                // A nullable source may only go to string or, from int?, to an enum. Any other
                // target throws InvalidCastException.
                if ((wantedType == typeof (string)) ||
                    (nulledType == typeof (int) && wantedType.GetTypeInfo().IsEnum))
                {
                    actualType = nulledType;
                }
                else
                    ThrowCastException(actualType, wantedType, value);
            }

            //Char is passed as an int and chars need to be quoted
            if (actualType == typeof(char) && wantedType != typeof(string))
            {
                // A char is turned into its numeric code before conversion. For example, 'A'
                // becomes 65, which then converts to a numeric target.
                value = Convert.ToUInt16(value);
            }

            // Numbers are never converted into char. This also covers a char that was just turned
            // into a UInt16 above.
            if (actualType.GetTypeInfo().IsPrimitive && wantedType == typeof(char) && actualType != wantedType)
            {
                ThrowCastException(actualType, wantedType, value);
            }

            object changedValue = null;
            try
            {
                
                //ToObject only works for int to enum casts
                if (actualType == typeof(int) && wantedType.GetTypeInfo().IsEnum)
                {
                    // Enum.ToObject keeps int values that have no named member. Convert.ChangeType
                    // cannot produce enums from int.
                    changedValue = Enum.ToObject(wantedType, value);
                }
                else
                    changedValue = Convert.ChangeType(value, wantedType, CultureInfo.CurrentCulture);

                //Infinity was causing System.OverflowException errors
                if (wantedType == typeof(float) && float.IsInfinity((float)changedValue))
                    ThrowCastException(actualType, wantedType, value);
            }
            catch
            {
                // Every conversion failure, including the infinity check above, comes out as
                // InvalidCastException.
                ThrowCastException(actualType, wantedType, value);
            }

            return changedValue;
        }


        /// <summary>
        /// Construct an instance of the type, initializing with int if possible
        /// </summary>
        /// <param name="type">the type to construct</param>
        /// <param name="count">the count</param>
        /// <returns>new instance, initialized with the count</returns>
        public static object CreateInstance(this Type type, int count)
        {
            // Declared constructors include non-public ones, so a private constructor can be
            // invoked.
            IEnumerable<ConstructorInfo> constructors = type.GetTypeInfo().DeclaredConstructors.Where(c => !c.IsStatic);

            // A constructor taking a single int is preferred, so collections can be pre-sized with
            // count. For example, List<T>(int) receives capacity 5.
            ConstructorInfo ctor = constructors.Where(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType == typeof (int)).SingleOrDefault();

            if (ctor != null)
                return ctor.Invoke(new object[] { count });

            // If no int constructor exists, count is ignored and the parameterless constructor is
            // used.
            ctor = constructors.Where(c => c.GetParameters().Length == 0).SingleOrDefault();

            if (ctor != null)
                return ctor.Invoke(null);

            // Null, not an exception, is returned when neither constructor exists. Callers must
            // check for it.
            return null;
        }

        /// <summary>
        /// This method will get the actual type from a proxy
        /// </summary>
        /// <param name="type">The type according to .net</param>
        /// <returns>The base type for a proxy, otherwise the type itself</returns>
        private static Type GetActualType(this Type type)
        {
            //Is this a proxy type?
            Type baseType = type.GetTypeInfo().BaseType;
            // Only the direct base type is checked, so a single level is unwrapped.
            if (baseType == null || !baseType.FullName.Contains(StringResolver.ResolveString(473129910, 'õ', 1, 1)))
                return type;

            return baseType;
        }

        /// <summary>
        /// This method will get the actual type from a proxy
        /// </summary>
        /// <param name="type">The type according to .net</param>
        /// <returns>The base type for a proxy, otherwise the type itself</returns>
        private static Type GetActualDictionaryType(this Type type)
        {
            //Is this a proxy type?
            Type baseType = type.GetTypeInfo().BaseType;
            if (baseType == null || !baseType.FullName.Contains(StringResolver.ResolveString(473129748, '\u0002', 8, 8)))
                return type;

            return baseType;
        }

        /// <summary>
        /// Ignore any members marked with these attributes
        /// </summary>
        /// <param name="theType">the type the member is part of</param>
        /// <param name="memberInfo">the member to check (property or field)</param>
        /// <returns>true if the member should be ignored</returns>
        private static bool IsIgnoredMember(Type theType, MemberInfo memberInfo)
        {
            List<String> list;
            // Names registered by hand take precedence. The attribute check is skipped when one
            // matches.
            if (ignoredMembers.TryGetValue(theType, out list) && list.Contains(memberInfo.Name))
                return true;

            // Attributes are matched by simple type name only, including inherited attributes, so
            // an attribute with a matching name from any namespace works.
            return (memberInfo.GetCustomAttributes(true).Where(a => ignoredAttributeNames.Contains(a.GetType().Name))).Any();
        }

        /// <summary>
        /// Cleans up a class name so that the type can be loaded
        /// </summary>
        /// <param name="className">The className according to .net</param>
        /// <returns>The class name to use for loading the type</returns>
        private static string FixClassName(string className)
        {
            //Does the type need to be fixed?
            if (className.Contains(StringResolver.ResolveString(473129644, 'Ö', 12, 2)) || className.Contains(StringResolver.ResolveString(473129718, '\u0099', 14, 1)))
                return className;

            // The regex matches are removed and the rest of the name is kept.
            return classNameCleanup.Replace(className, string.Empty);
        }

        /// <summary>
        /// Type is not convertable exception
        /// </summary>
        /// <param name="actualType">The type instance really is</param>
        /// <param name="wantedType">The type that was wanted</param>
        /// <param name="value">the value being converted</param>
        /// <exception cref="InvalidCastException">InvalidCastException</exception>
        private static void ThrowCastException(Type actualType, Type wantedType, object value)
        {
            // The value's text is added to the message so the failing input shows in the
            // exception.
            string strValue = value == null ? StringResolver.ResolveString(473129385, 'o', 9, 4) : value.ToString();

            string message = StringResolver.ResolveString(473129381, 'ø', 12, 3);
            // The format receives the actual type, the wanted type and the value text, in that
            // order.
            message = string.Format(message, actualType, wantedType, strValue);

            throw new InvalidCastException(message);
        }
    }
}
