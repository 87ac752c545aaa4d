/*
 * Reflection helpers with no shared state: one turns a property into display text from its
 * Description attribute or its name, the other creates an instance of each concrete subclass of T
 * declared in T's assembly.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

using System.Security.Cryptography;


namespace KellermanSoftware.ManagedConnectionDialog
{
    public static class ObjectUtil
    {
        /// <summary>
        /// Return the value of the Description attribute
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static String GetPropertyInfoDescription(PropertyInfo info)
        {
            String result = null;

            // Passing false skips Description attributes declared on overridden base-class
            // properties.
            var attributeArray = info.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            // With no Description attribute, the property's own name is returned instead.
            if (attributeArray.Length == 0)
                result = info.Name;
            else
                result = attributeArray[0].Description;

            return result;
        }

        /// <summary>
        /// Load objects from an assembly and instantiate them
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static List<T> LoadFromAssemblyWhereSubclass<T>()
        {
            var result = new List<T>();

            // IsSubclassOf excludes T itself and ignores interface implementation, and
            // CreateInstance throws for a matching type without a public parameterless
            // constructor.
            result.AddRange(from t in typeof(T).Assembly.GetTypes()
                            where t.IsSubclassOf(typeof(T)) && !(t.IsInterface || t.IsAbstract)
                            select (T)Activator.CreateInstance(t)
                );

            return result;
        }
    }
}
