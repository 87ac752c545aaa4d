/*
 * Caches reflection results for the serializer: each type's public instance fields, its public
 * read/write properties, resolved type names and per-type ignore lists. GetField and GetProperty
 * go through GetFieldCache and GetPropertyCache, which build a name-keyed dictionary on first use
 * and filter each member through ShouldBeIgnored. RegisterIgnoredMembers must therefore run before
 * a type's members are first requested, because a built cache is never rebuilt. ResolveType tries
 * the name as given, then a version-stripped form. The other helpers convert values between types,
 * create instances, classify types and report element or key/value types.
 */
using KellermanSoftware.SerializationWinRT;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace ReflectionHelpers
{
    internal static class TypeMemberCache
    {
        /// <summary>
        /// Removes assembly version details from a type name
        /// </summary>
        static Regex _rxFixTypeName = new Regex(@"(.+?)\[|, Version=[^\]]+|, Culture=[^\]]+|, PublicKeyToken=[^\]]+");

        /// <summary>
        /// Attributes to ignore when checking to see if a class is serializable.
        /// </summary>
        private static readonly string[] IgnoreAttributes = new[] { "DataContractAttribute", "DataMemberAttribute" };

        /// <summary>
        /// Thread safe cached type lookups of successfully loaded types
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> _knownTypeLookups = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// Thread safe list of ignored members per type
        /// </summary>
        private static readonly ConcurrentDictionary<Type, List<string>> _serializableBypass = new ConcurrentDictionary<Type, List<string>>();

        /// <summary>
        /// Thread safe cache of fields
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, FieldInfo>> _fields = new ConcurrentDictionary<Type, ConcurrentDictionary<string, FieldInfo>>();

        /// <summary>
        /// Thread safe cache of properties
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyInfo>> _properties = new ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyInfo>>();

        /// <summary>
        /// Register the names of the members of a type that should be ignored
        /// </summary>
        /// <param name="type">The type that contains the members</param>
        /// <param name="memberNames">The names of the members to ignore</param>
        public static void RegisterIgnoredMembers(Type type, IEnumerable<string> memberNames)
        {
            // Replaces any earlier list for the type instead of merging with it, and copies the
            // names now, so later changes to the source sequence have no effect.
            _serializableBypass[type] = memberNames.ToList();
        }

        /// <summary>
        /// Get the public fields on a type lazy loaded and cached into a dictionary to avoid reflection calls later 
        /// </summary>
        /// <param name="type">The type to get the fields from</param>
        /// <returns>The fields from the type</returns>
        public static ConcurrentDictionary<string, FieldInfo> GetFieldCache(Type type)
        {
            //Try memory cache first
            ConcurrentDictionary<string, FieldInfo> fields;
            // A cache hit returns the shared instance built by an earlier call.
            if (_fields.TryGetValue(type, out fields))
            {
                return fields;
            }

            // GetRuntimeFields also yields non-public and static fields, which the filter drops
            // before the ignore check runs.
            var list = from field in type.GetRuntimeFields()
                       where field.IsPublic && !field.IsStatic && !ShouldBeIgnored(type, field)
                       select field;

            // A repeated field name makes ToDictionary throw ArgumentException, and nothing is
            // cached for the type.
            var dictionary = list.ToDictionary(e => e.Name);

            //Always return a new collection instance.  This has been an issue in the past
            fields = new ConcurrentDictionary<string, FieldInfo>(dictionary);
            // If another thread stored a dictionary first, TryAdd leaves that one in place, and
            // this caller gets its own separate copy.
            _fields.TryAdd(type, fields);

            return fields;
        }

        /// <summary>
        /// Get the public properties on a type lazy loaded and cached into a dictionary to avoid reflection calls later 
        /// </summary>
        /// <param name="type">The type to get the properties from</param>
        /// <returns>The properties from the type</returns>
        public static ConcurrentDictionary<string, PropertyInfo> GetPropertyCache(Type type)
        {
            //Try memory cache first
            ConcurrentDictionary<string, PropertyInfo> properties;
            if (_properties.TryGetValue(type, out properties))
            {
                return properties;
            }

            // A property qualifies only when it has both a getter and a setter, each public and
            // non-static, so read-only and write-only properties are left out.
            var list = from property in type.GetRuntimeProperties()
                       where property.GetMethod != null && property.GetMethod.IsPublic && !property.GetMethod.IsStatic 
                       && property.SetMethod != null && property.SetMethod.IsPublic && !property.SetMethod.IsStatic
                       && !ShouldBeIgnored(type, property)
                       select property;

            var dictionary = list.ToDictionary(e => e.Name);

            //Always return a new collection instance.  This has been an issue in the past
            properties = new ConcurrentDictionary<string, PropertyInfo>(dictionary);
            _properties.TryAdd(type, properties);

            return properties;
        }

        /// <summary>
        /// Get a single field from a type by name from a type.  Very performant because after GetFieldCache has been called the first time
        /// the results are cached in ConcurrentDictionary
        /// </summary>
        /// <param name="type">The type to get the field of</param>
        /// <param name="name">The name of the field</param>
        /// <returns>The FieldInfo if found otherwise null</returns>
        public static FieldInfo GetField(Type type, string name)
        {
            var fields = GetFieldCache(type);

            FieldInfo field;
            // The lookup is exact and case-sensitive; a null name makes the ConcurrentDictionary
            // lookup throw ArgumentNullException.
            if (!fields.TryGetValue(name, out field))
            {
                return null;
            }

            return field;
        }

        /// <summary>
        /// Get a single property from a type by name from a type.  Very performant because after GetPropertyCache has been called the first time
        /// the results are cached in ConcurrentDictionary
        /// </summary>
        /// <param name="type">The type to get the property of</param>
        /// <param name="name">The name of the property</param>
        /// <returns>The PropertyInfo if found otherwise null</returns>
        public static PropertyInfo GetProperty(Type type, string name)
        {
            var properties = GetPropertyCache(type);

            PropertyInfo property;
            if (!properties.TryGetValue(name,out property))
            {
                return null;
            }

            return property;
        }

        /// <summary>
        /// Load a type from a string.  Handles WinRT style names automatically.  Successful results are cached in ConcurrentDictionary`string,`Type
        /// </summary>
        /// <param name="fullName">The full name of the type to load, WinRT or standard CLR</param>
        /// <param name="failedToLoad">String to report on failure</param>
        /// <returns>The Type object of the type or an exception is thrown</returns>
        /// <exception cref="SerializerException">Throws SerializerException if the type cannot be loaded by CLR or WinRT</exception>
        public static Type ResolveType(string fullName, string failedToLoad)
        {
            //Always check cached version first as Type.GetType can be slow
            Type cachedType;
            // A cache hit skips both load attempts below.
            if (_knownTypeLookups.TryGetValue(fullName, out cachedType))
            {
                return cachedType;
            }

            Exception ex = null;

            // Type.GetType returns null when the type is not found, so only errors such as
            // malformed names or load failures are caught here, and the fallback still runs after
            // them.
            try
            {
                cachedType = Type.GetType(fullName);
            }
            catch (Exception exception)
            {
                ex = exception;
            }

            // A name that resolves on the first attempt is returned without being cached, so every
            // later call repeats this lookup.
            if (cachedType != null)
            {
                return cachedType;
            }

            try
            {
                // A name with neither ", " nor "[" comes back unchanged, so for such names this
                // attempt repeats the first one.
                string fixedTypeName = ToCLRTypeString(fullName);

                cachedType = Type.GetType(fixedTypeName, false);
            }
            catch (Exception exception)
            {
                ex = exception;
            }

            // ex holds the exception from whichever attempt threw last, and is null when both
            // attempts simply found nothing.
            if (cachedType == null)
            {
                // failedToLoad is used as a format string with fullName as {0}; for example
                // "Cannot load {0}" with "A.B" gives "Cannot load A.B".
                throw new SerializerException(string.Format(failedToLoad, fullName), ex);
            }

            _knownTypeLookups.TryAdd(fullName, cachedType);
            return cachedType;
        }

        /// <summary>
        /// Converts an object from one type to another, used when setting the value of a property using reflection
        /// </summary>
        /// <param name="objValue">The value to convert</param>
        /// <param name="objValueType">The type of value</param>
        /// <param name="targetType">The target type to convert to</param>
        /// <returns>A new object of type targetType</returns>
        public static object ConvertValue(object objValue, Type objValueType, Type targetType)
        {
            // A null value for a nullable target returns null at once; otherwise the conversion
            // below targets the underlying type, so int? is handled as int.
            if (IsNullableType(targetType))
            {
                if (objValue == null)
                {
                    return null;
                }

                targetType = Nullable.GetUnderlyingType(targetType);
            }

            Type baseType;
            // A nullable source may only go to string, or from int? to an enum; every other
            // nullable source throws here.
            if (IsNullableType(objValueType))
            {
                baseType = Nullable.GetUnderlyingType(objValueType);

                //Avoid the expense of constructing a invalid cast exception if we know that a cast would be invalid
                if (targetType == typeof(string) || (baseType == typeof(int) && targetType.GetTypeInfo().IsEnum == true))
                {
                    objValueType = baseType; //System.Enum.ToObject does not work with nullables
                }
                else
                {
                    //Throw an exception because we cannot cast the type
                    RaiseChangeTypeException(objValueType, targetType, objValue);
                }
            }

            //We cannot cast a char to any type except a string :-(
            if (objValueType == typeof(char) && targetType != typeof(string))
            {
                // Converts the char to its UInt16 code first, so 'A' heading for int becomes 65.
                // objValueType stays char for the checks that follow.
                objValue = Convert.ToUInt16(objValue);
            }

            //Throw an exception because we cannot cast the type
            if (objValueType.GetTypeInfo().IsPrimitive && targetType == typeof(char) && objValueType != targetType)
            {
                RaiseChangeTypeException(objValueType, targetType, objValue);
            }

            //Convert the object
            object returnValue = null;
            // Every failure inside this try, including the exception from the infinity check, ends
            // in the catch and is rethrown as a new InvalidCastException with the generic message.
            // The original exception is not attached.
            try
            {
                if (objValueType == typeof(int) && targetType.GetTypeInfo().IsEnum == true)
                {
                    // Enum.ToObject accepts values the enum does not define, so 99 becomes that
                    // enum holding 99.
                    returnValue = Enum.ToObject(targetType, objValue);
                }
                else
                {
                    // Parsing follows the current culture; "1,5" to double gives 1.5 under de-DE
                    // but 15 under en-US, where the comma is a group separator.
                    returnValue = Convert.ChangeType(objValue, targetType, CultureInfo.CurrentCulture);
                }

                // A value beyond float's range converts to infinity rather than failing, so 1e39
                // as a double would become +Infinity. It is rejected here as a failed cast.
                if (targetType == typeof(float) && float.IsInfinity((float)returnValue))
                {
                    //Throw an exception because we cannot cast the type
                    RaiseChangeTypeException(objValueType, targetType, objValue);
                }
            }
            catch
            {
                //Throw an exception because we cannot cast the type
                RaiseChangeTypeException(objValueType, targetType, objValue);
            }

            return returnValue;
        }

        /// <summary>
        /// Creates an instance of a type, preferring a constructor that takes a single int (capacity) and otherwise the parameterless constructor
        /// </summary>
        /// <param name="type">The type to create an instance of</param>
        /// <param name="capacity">The value passed to the int constructor</param>
        /// <returns>The new instance or null if no suitable constructor was found</returns>
        public static object CreateInstance(Type type, int capacity)
        {
            // DeclaredConstructors includes non-public and static constructors, and the int
            // constructor below is not filtered by visibility.
            var constructors = type.GetTypeInfo().DeclaredConstructors;

            // Matches a constructor whose single parameter is an int, such as a List<T> capacity
            // constructor; the capacity is passed straight through.
            var constructor = constructors.Where(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType == typeof(int)).SingleOrDefault();
            if (constructor != null)
            {
                return constructor.Invoke(new object[] { capacity });
            }

            // The static check keeps the type initializer, which also has no parameters, from
            // being chosen.
            constructor = constructors.Where(c => c.GetParameters().Length == 0 && !c.IsStatic).SingleOrDefault();
            if (constructor != null)
            {
                return constructor.Invoke(null);
            }

            // Null is returned for types with neither constructor, which includes arrays and
            // structs that declare no constructors.
            return null;
        }

        /// <summary>
        /// Check to see if a type is a Nullable generic type
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if the type is a Nullable type</returns>
        public static bool IsNullableType(Type type)
        {
            // int? gives true; List<int> gives false because its generic definition is not
            // Nullable<>.
            return type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Check to see if an object is null or default value for a type 
        /// </summary>
        /// <param name="objValue">The object to check</param>
        /// <param name="type">The type to check</param>
        /// <returns>True if the object is null or default(type)</returns>
        public static bool IsDefaultValue(object objValue, Type type)
        {
            // The static Equals compares boxed values by value and type; 0 with typeof(int) is
            // true, but a boxed long 0 with typeof(int) is false, and "" with typeof(string) is
            // false.
            return Equals(objValue, GetDefaultValue(type));
        }

        /// <summary>
        /// Gets the default value of a Type, returns null for a Reference Type or nullable ValueType and calls Activator.CreateInstance otherwise
        /// </summary>
        /// <param name="type">The type to create an instance for</param>
        /// <returns>The instance of the type</returns>
        public static object GetDefaultValue(Type type)
        {
            //All reference types should be null
            if (type.GetTypeInfo().IsValueType == false)
            {
                return null;
            }

            // Gives the zeroed instance of a value type; for a Nullable<T> this boxes to null.
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Check to see if a type (or the underlying type of a nullable) is a primitive, enum or other simple value type
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if the type is a simple type</returns>
        public static bool IsSimpleType(Type type)
        {
            // DateTime? is unwrapped to DateTime and counts as simple.
            Type targetType = IsNullableType(type) ? Nullable.GetUnderlyingType(type) : type;

            // string and Uri count as simple even though they are reference types.
            return targetType.GetTypeInfo().IsPrimitive || targetType == typeof(decimal) || targetType == typeof(DateTime) || targetType == typeof(TimeSpan) ||
                targetType == typeof(string) || targetType.GetTypeInfo().IsEnum || targetType == typeof(Guid) || targetType == typeof(Uri);
        }

        /// <summary>
        /// Check to see if a type is assignable from an Array
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if the type could be assigned from an Array class or sub class</returns>
        public static bool IsArrayType(Type type)
        {
            // True for any array type such as int[], and for Array itself.
            return typeof(Array).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo());
        }

        /// <summary>
        /// Check to see if a type is assignable from an IList
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if the type could be assigned from an IList class or sub class</returns>
        public static bool IsListType(Type type)
        {
            // Arrays implement IList too, so int[] is also true here; a type that implements only
            // the generic IList<T> is false.
            return typeof(IList).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo());            
        }

        /// <summary>
        /// Check to see if a type is assigned from an IDictionary
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if the type could be assigned from an Dictionary class or sub class</returns>
        public static bool IsDictionaryType(Type type)
        {
            // Only the non-generic IDictionary counts; a type that implements only
            // IDictionary<TKey,TValue> is false.
            return typeof(System.Collections.IDictionary).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo());
        }

        /// <summary>
        /// Returns the item type of an IList, will search the inheritance tree for it right now it won't go deeper than one generic type parameter
        /// </summary>
        /// <param name="list">The list to look into</param>
        /// <returns>The type of the memer in the collection</returns>
        public static Type GetElementTypeOf(IList list)
        {
            // Uses the runtime type of the instance, not its declared type.
            return GetElementType(list.GetType());
        }

        /// <summary>
        /// Returns the item type of an IList, will search the inheritance tree for it right now it won't go deeper than one generic type parameter
        /// </summary>
        /// <param name="type">The type to look into</param>
        /// <returns>The type of the memer in the collection</returns>
        public static Type GetElementType(Type type)
        {
            var typeToUse = GetCollectionBaseType(type);

            // Takes the first generic argument: List<int> gives int, Dictionary<string,int> gives
            // string, and ArrayList or int[] (not generic) give object.
            return typeToUse.GetTypeInfo().IsGenericType ? typeToUse.GetTypeInfo().GenericTypeArguments[0] : typeof(object);
        }

        /// <summary>
        /// Returns the key/value of an IDictionary
        /// </summary>
        /// <param name="dictionary">The dictionary to look into</param>
        /// <returns>The key/value type of the memer in the collection</returns>
        public static Tuple<Type, Type> GetKeyValueTypes(IDictionary dictionary)
        {
            return GetKeyValueTypes(dictionary.GetType());

        }

        /// <summary>
        /// Returns the key/value of an IDictionary
        /// </summary>
        /// <param name="type">The type to look into</param>
        /// <returns>The key/value type of the memer in the collection</returns>
        public static Tuple<Type, Type> GetKeyValueTypes(Type type)
        {
            var typeToUse = GetDictionaryBaseType(type);

            // Dictionary<string,int> gives string here and int on the next line, while a
            // non-generic Hashtable gives object for both.
            var keyType = typeToUse.GetTypeInfo().IsGenericType ? typeToUse.GetTypeInfo().GenericTypeArguments[0] : typeof(object);
            // When the type is generic it must have at least two generic arguments, or this index
            // throws.
            var valueType = typeToUse.GetTypeInfo().IsGenericType ? typeToUse.GetTypeInfo().GenericTypeArguments[1] : typeof(object);

            return Tuple.Create(keyType, valueType);
        }

        #region Private Extensions

        #region Get Type Extensions

        /// <summary>
        /// This is used to obtain the base type of a CollectionDataContract or DictionaryDataContract, my thinking here is if the object 
        /// inherits from List<> then we want the base type instead of object.  If it inherits from object then we want the original type
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>The base type or the original type is inheriting form object</returns>
        private static Type GetCollectionBaseType(Type type)
        {
            var parentType = type.GetTypeInfo().BaseType;
            // The base type is used only when its full name contains "System.Linq.Enumerable"; for
            // List<int>, whose base is System.Object, the type itself is returned.
            return parentType != null && parentType.FullName.Contains("System.Linq.Enumerable") ? parentType : type;
        }

        /// <summary>
        /// This is used to obtain the base type of a CollectionDataContract or DictionaryDataContract, my thinking here is if the object 
        /// inherits from List<> then we want the base type instead of object.  If it inherits from object then we want the original type
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>The base type or the original type is inheriting form object</returns>
        private static Type GetDictionaryBaseType(Type type)
        {
            var parentType = type.GetTypeInfo().BaseType;
            // Same rule as GetCollectionBaseType, but matched against
            // "System.Dynamic.ExpandoObject".
            return parentType != null && parentType.FullName.Contains("System.Dynamic.ExpandoObject") ? parentType : type;
        }


        #endregion

        #region Should Ignore Extensions

        /// <summary>
        /// Is used to ignore class properties/fields that have been registered as ignored or decorated with DataMember like attributes
        /// </summary>
        /// <param name="type">The type that contains the property to check</param>
        /// <param name="member">The property in question</param>
        /// <returns>True if the property/field should be ignored</returns>
        private static bool ShouldBeIgnored(Type type, MemberInfo member)
        {            
            //Lookup and reference data first (very fast, ConcurrentDictionary and in-place string comparison)
            List<string> bypassProperties;
            // Registration is keyed by the exact type whose cache is being built, so names
            // registered for a base type do not apply to derived types. The name match is
            // case-sensitive.
            if (_serializableBypass.TryGetValue(type, out bypassProperties) && bypassProperties.Contains(member.Name))
            {
                //It should be ignored because the caller registered it with RegisterIgnoredMembers
                return true;
            }

            // Inherited attributes are included because GetCustomAttributes is passed true.
            var query = (from c in member.GetCustomAttributes(true)
                         where IgnoreAttributes.Contains(c.GetType().Name)
                         select c);

            return query.Any();         
        }

        #endregion

        #region ToCLRTypeString Extensions

        /// <summary>
        /// WinRT only supports FullName and not ToString().  This method strips out all the assembly version
        /// information from a type lookup.
        /// Example - "ClassLibrary.Company.Type, Version=1.0.0.0, Culture=en-US, PublicKeyToken=null" to "ClassLibrary.Company.Type"
        /// </summary>
        /// <param name="original">The type name to get the simple CLR name for</param>
        /// <returns>A simple type name</returns>
        private static string ToCLRTypeString(string original)
        {
            // A plain name such as "A.B" skips the regex and comes back unchanged.
            if (!original.Contains(", ") && !original.Contains("["))
            {
                return original;
            }

            return _rxFixTypeName.Replace(original, string.Empty);
        }

        #endregion

        #region Regular Extensions

        /// <summary>
        /// Throws a standard error when casting fails
        /// </summary>
        /// <param name="objValueType">The current type being cast</param>
        /// <param name="targetType">The target type being the cast</param>
        /// <param name="objValue">The object being cast</param>
        private static void RaiseChangeTypeException(Type objValueType, Type targetType, object objValue)
        {
            // A null value is shown as the text "null" in the message.
            string strVal = objValue == null ? "null" : objValue.ToString();
            string message = string.Format("Invalid Type Cast.  The original type {0} cannot be cast to the target type {1} with value {2}", objValueType, targetType, strVal);

            // Always throws, and each call site in ConvertValue depends on this call never
            // returning.
            throw new InvalidCastException(message);
        }

        #endregion
        #endregion
    }
}
