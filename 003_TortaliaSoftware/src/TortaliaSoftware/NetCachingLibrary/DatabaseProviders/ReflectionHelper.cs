/*
 * Caches reflection lookups that are costly to repeat: property and method lists, attribute
 * arrays, the classes found in a namespace, and types resolved by name. Every lookup takes the
 * single static lock, returns the stored entry when there is one, and otherwise computes, stores
 * and returns it. As a result, all callers share the same array instance for a given key. Types
 * that cannot be resolved and namespaces with no matching classes are not stored, so the search is
 * repeated on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace TortaliaSoftware.NetCachingLibrary.DatabaseProviders
{
    internal static partial class ReflectionHelper
    {
        private static Dictionary<Type, PropertyInfo[]> _propertyList;
        private static Dictionary<PropertyInfo, object[]> _attributeList;
        private static Dictionary<Type, MethodInfo[]> _methodList;
        private static Dictionary<KeyValuePair<Type, Type>, object[]> _typeAttributeList;
        private static Dictionary<KeyValuePair<PropertyInfo, Type>, object[]> _specificAttributeList;
        private static Dictionary<String, IEnumerable<Type>> _namespaceTypes;
        /// <summary>
        /// Keyed by type name alone, so once a name resolves, later calls get that type whatever
        /// assembly name they pass.
        /// </summary>
        private static Dictionary<string, Type> _typesDictionary;
        /// <summary>
        /// One lock guards every cache, so unrelated lookups also wait on each other, including the
        /// assembly scans below.
        /// </summary>
        private static readonly object _locker;

        static ReflectionHelper()
        {
            _locker = new object();

            lock (_locker)
            {
                _propertyList = new Dictionary<Type, PropertyInfo[]>();
                _attributeList = new Dictionary<PropertyInfo, object[]>();
                _methodList = new Dictionary<Type, MethodInfo[]>();
                _typeAttributeList = new Dictionary<KeyValuePair<Type, Type>, object[]>();
                _specificAttributeList = new Dictionary<KeyValuePair<PropertyInfo, Type>, object[]>();
                _namespaceTypes = new Dictionary<string, IEnumerable<Type>>();
                _typesDictionary = new Dictionary<string, Type>();
            }
        }

        /// <summary>
        /// Widens the search until some assembly yields classes: first the calling assembly, then
        /// each assembly already loaded in the AppDomain, then each assembly the caller references,
        /// loaded on demand. A class matches when its namespace equals namespaceName or that name
        /// prefixed by its assembly name, so "Models" in assembly "Shop" also matches
        /// "Shop.Models". Compiler-generated names containing "&lt;" are skipped.
        /// </summary>
        public static IEnumerable<Type> GetListOfClassesFromAssembly(Assembly callingAssembly, string namespaceName)
        {
            IEnumerable<Type> types;

            lock (_locker)
            {
                // The key is the namespace alone, so a later request for the same namespace from
                // another assembly gets the first result.
                if (_namespaceTypes.ContainsKey(namespaceName))
                {
                    return _namespaceTypes[namespaceName];
                }

                string callingAssemblyNamespace = String.Format("{0}.{1}", callingAssembly.GetName().Name, namespaceName);
                // The stored value is a deferred LINQ query, so each enumeration of the cached
                // result runs GetTypes again.
                types = callingAssembly.GetTypes().Where(type => type.IsClass && (type.Namespace == namespaceName || type.Namespace == callingAssemblyNamespace) && !type.Name.Contains("<"));

                if (types.Any())
                {
                    _namespaceTypes.Add(namespaceName, types);
                    return types;
                }

                //Lets try to pull the data from one of the other assemblies we already have loaded
                Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

                foreach (Assembly assembly in loadedAssemblies)
                {
                    types = assembly.GetTypes().Where(type => type.IsClass && (type.Namespace == namespaceName || type.Namespace == String.Format("{0}.{1}", assembly.GetName().Name, namespaceName)) && !type.Name.Contains("<"));

                    if (types.Any())
                    {
                        _namespaceTypes.Add(namespaceName, types);
                        return types;
                    }
                }

                //We didn't find it in a loaded assembly, lets "call" it and see what happens
                AssemblyName[] refAsmNames = callingAssembly.GetReferencedAssemblies();

                foreach (AssemblyName assemblyName in refAsmNames)
                {
                    // Neither a referenced assembly that cannot be loaded nor a GetTypes failure
                    // is caught here; either exception reaches the caller.
                    Assembly assembly = Assembly.Load(assemblyName.ToString());
                    types = assembly.GetTypes().Where(type => type.IsClass && (type.Namespace == namespaceName || type.Namespace == String.Format("{0}.{1}", assembly.GetName().Name, namespaceName)) && !type.Name.Contains("<"));

                    if (types.Any())
                    {
                        _namespaceTypes.Add(namespaceName, types);
                        return types;
                    }
                }

                // With no match, this returns the empty query from the last assembly tried, and
                // nothing is cached.
                return types;
            }
        }

        public static PropertyInfo[] GetProperties(Type type)
        {
            lock (_locker)
            {
                //Did we already load it?
                if (_propertyList.ContainsKey(type))
                {
                    return _propertyList[type];
                }

                // Without binding flags this returns public instance and static properties only.
                PropertyInfo[] propertyInfo = type.GetProperties();

                _propertyList.Add(type, propertyInfo);

                return propertyInfo;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; a null or empty name returns null without touching
        /// the cache.
        /// </summary>
        public static PropertyInfo GetProperty(Type type, String propertyName)
        {
            if (String.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            return GetProperties(type).FirstOrDefault(p => p.Name == propertyName);
        }

        public static object[] GetAttributes(PropertyInfo propertyInfo)
        {
            lock (_locker)
            {
                //Did we already load it?
                if (_attributeList.ContainsKey(propertyInfo))
                {
                    return _attributeList[propertyInfo];
                }

                object[] attributeInfo = propertyInfo.GetCustomAttributes(true);

                _attributeList.Add(propertyInfo, attributeInfo);

                return attributeInfo;
            }
        }

        public static MethodInfo[] GetMethods(Type type)
        {
            lock (_locker)
            {
                //Did we already load it?
                if (_methodList.ContainsKey(type))
                {
                    return _methodList[type];
                }

                MethodInfo[] methodInfo = type.GetMethods();

                _methodList.Add(type, methodInfo);

                return methodInfo;
            }
        }

        public static MethodInfo GetMethod(Type type, String methodName)
        {
            // Returns the first match only, so for an overloaded name the result is whichever
            // overload GetMethods lists first.
            return GetMethods(type).FirstOrDefault(m => m.Name == methodName);
        }

        public static object[] GetTypeAttributes(KeyValuePair<Type, Type> kvp)
        {
            lock (_locker)
            {
                //Did we already load it?
                if (_typeAttributeList.ContainsKey(kvp))
                {
                    return _typeAttributeList[kvp];
                }

                object[] attribute = kvp.Key.GetCustomAttributes(kvp.Value, true);

                _typeAttributeList.Add(kvp, attribute);

                return attribute;
            }
        }

        public static object[] GetSpecificAttributes(KeyValuePair<PropertyInfo, Type> kvp)
        {
            lock (_locker)
            {
                //Did we already load it?
                if (_specificAttributeList.ContainsKey(kvp))
                {
                    return _specificAttributeList[kvp];
                }

                object[] attribute = kvp.Key.GetCustomAttributes(kvp.Value, true);

                _specificAttributeList.Add(kvp, attribute);

                return attribute;
            }
        }

        public static IEnumerable<T> GetAttributes<T>(PropertyInfo property)
        {
            // The cast is deferred, and the array behind it is the cached one shared with other
            // callers.
            return GetSpecificAttributes(new KeyValuePair<PropertyInfo, Type>(property, typeof(T))).Cast<T>();
        }

        public static Type GetTypeFromAssembly(String typeName, String assemblyName, Boolean throwOnError)
        {
            lock (_locker)
            {
                if (_typesDictionary.ContainsKey(typeName))
                {
                    return _typesDictionary[typeName];
                }

                try
                {
                    // With "System.Data" as the assembly name,
                    // "System.Data.SqlClient.SqlConnection" becomes
                    // "System.Data.SqlClient.SqlConnection, System.Data". A null assembly name
                    // leaves a bare name, which Type.GetType resolves only from the calling
                    // assembly or mscorlib.
                    String fullNameFromAssembly = assemblyName == null ? typeName : typeName + ", " + assemblyName;

                    Type type = null;

                    try
                    {
                        // Exceptions here are swallowed whatever throwOnError says, so the loading
                        // fallbacks below still run.
                        type = Type.GetType(fullNameFromAssembly);
                    }catch (Exception){}

                    if (type != null)
                    {
                        _typesDictionary.Add(typeName, type);
                        return type;
                    }


                    if (assemblyName == null)
                    {
                        if (throwOnError)
                        {
                            throw new TypeLoadException(string.Format("Could not load type {0}. Possible cause: no assembly name specified.", typeName));
                        }
                        return null;
                    }



                    Assembly assembly = null;

                    try
                    {
                        assembly = Assembly.Load(assemblyName);
                    }
                    catch (Exception) { }

                    if (assembly == null)
                    {
                        // If loading by name fails, a file named after the assembly in the
                        // application base directory is tried; for example, "System.Data.SQLite"
                        // maps to System.Data.SQLite.dll there.
                        String path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName + ".dll");

                        if (File.Exists(path))
                        {
                            assembly = Assembly.LoadFrom(path);
                        }
                    }

                    if (assembly == null)
                    {
                        // An assembly that cannot be found gives null even when throwOnError is
                        // true.
                        return null;
                    }

                    type = assembly.GetType(typeName, throwOnError);

                    if (type == null)
                    {
                        return null;
                    }

                    _typesDictionary.Add(typeName, type);
                    return type;
                }
                catch
                {
                    // Exceptions from LoadFrom, or from GetType when throwOnError is set, are
                    // rethrown only if throwOnError is true, and the name is not cached.
                    if (throwOnError)
                    {
                        throw;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Takes only the first generic argument, so List&lt;int&gt; gives int and
        /// Dictionary&lt;string, int&gt; gives string. Arrays such as int[] give int through
        /// HasElementType, and any other type gives null.
        /// </summary>
        public static Type GetElementType(Type collectionType)
        {
            if (collectionType.IsGenericType)
            {
                return collectionType.GetGenericArguments()[0];
            }

            if (collectionType.HasElementType)
            {
                return collectionType.GetElementType();
            }

            return null;
        }

        /// <summary>
        /// Nullable&lt;T&gt; is unwrapped first, so int? counts as simple through int. Beyond
        /// primitives, only DateTime, decimal, string, Guid and byte arrays qualify, so an enum or
        /// DateTimeOffset gives false.
        /// </summary>
        private static bool IsSimpleType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                // nullable type, check if the nested type is simple.
                type = Nullable.GetUnderlyingType(type);
            }
            return type.IsPrimitive
              || type == typeof(DateTime)
              || type == typeof(decimal)
              || type == typeof(string)
              || type == typeof(Guid)
              || type == typeof(Byte[]);
        }
    }
}
