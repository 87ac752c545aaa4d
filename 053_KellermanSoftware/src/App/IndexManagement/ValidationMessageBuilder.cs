using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using KellermanSoftware.NinjaDatabasePro;
using Constraint = KellermanSoftware.NinjaDatabasePro.Constraint;

namespace App.IndexManagement
{
    /// <summary>
    /// This class examines the constraint attributes on objects to determine caption, maximum length, default value, 
    /// required and not null.
    /// Cache the attributes of a class in the dictionary.
    /// </summary>
    internal sealed class ValidationMessageBuilder
    {
        private readonly Dictionary<Type, Dictionary<PropertyInfo, string>> cacheCaption;
        private readonly Dictionary<Type, Dictionary<PropertyInfo, int>> cacheMaxLength;
        private KellermanSoftware.NinjaDatabasePro.ForeignKeyAttribute.PropertyCache propertyCache;

        /// <summary>
        /// Populates default values on a new object and returns the constraint violations of the object
        /// </summary>
        /// <param name="sourceClass">The source class</param>
        /// <param name="currentValue">The object being validated</param>
        /// <returns>A description of every constraint violation, or an empty string if there are none</returns>
        public string GetValidationMessage(Type sourceClass, object currentValue)
        {
            // Every cache must be built before the checks below, which index the dictionaries
            // directly and would throw for an unseen class.
            LookupCache(sourceClass);
            // Defaults are set before checking, so a property with a default can satisfy its
            // Required or NotNull rule on a new record.
            PopulateDefaults(sourceClass, currentValue);

            StringBuilder sb = new StringBuilder();
            // Messages are grouped by rule in this order: not-null, then length, then required; a
            // null required property is reported twice if it also carries NotNull.
            sb.Append(GetInvalidNotNullProperties(sourceClass, currentValue));
            sb.Append(GetInvalidLengthProperties(sourceClass, currentValue));
            sb.Append(GetInvalidRequiredProperties(sourceClass, currentValue));

            return sb.ToString();
        }

        /// <summary>
        /// When used with NinjaDbPro, populates the properties of a new object (primary key not yet assigned) with their default values
        /// </summary>
        private void PopulateDefaults(Type sourceClass, object currentValue)
        {
            // Defaults are applied only to records whose primary key is zero or negative, so saved
            // records keep their stored values and are never reset.
            if (IsPrimaryKeyUnassigned(sourceClass, currentValue))
            {
                foreach (KeyValuePair<PropertyInfo, object> pair in propertyCache.ValueCache[sourceClass])
                {
                    // A value the caller has set (one that is not the type's default) is kept.
                    object current = pair.Key.GetValue(currentValue, null);
                    if (current != null && !current.Equals(GetDefault(pair.Key.PropertyType))) continue;
                    // Exact type match (or a null default) only; a value of a derived or boxed numeric
                    // type such as int for a long property goes through the conversion branch instead.
                    if (pair.Value == null || pair.Value.GetType() == pair.Key.PropertyType)
                    {
                        pair.Key.SetValue(currentValue, pair.Value, null);
                    }
                    else
                    {
                        pair.Key.SetValue(currentValue,
                            Common.ChangeType(pair.Value, pair.Value.GetType(), pair.Key.PropertyType), null);                            
                    }
                }
            }

        }

        private bool IsPrimaryKeyUnassigned(Type sourceClass, object currentValue)
        {
            MemberInfo memberInfo = NinjaDbPro.GetPrimaryKeyProperty(sourceClass);
            // The key must convert to a 64-bit integer; a null key gives zero and counts as
            // unassigned.
            long value = Convert.ToInt64(((PropertyInfo)memberInfo).GetValue(currentValue, null));
            return value <= 0;
        }

        /// <summary>
        /// Lookup the cache for a class if it doesn't exist, build it
        /// </summary>
        /// <param name="sourceClass">Class to examine</param>
        private void LookupCache(Type sourceClass)
        {
            BuildCacheCaption(sourceClass);
            BuildCacheDefaultValue(sourceClass);
            BuildCacheNotNull(sourceClass);
            BuildCacheMaxLength(sourceClass);
            BuildCacheRequired(sourceClass);
        }

        /// <summary>
        /// Cache required columns for a class
        /// </summary>
        /// <param name="sourceClass">Class with RequiredAttribute set</param>
        private void BuildCacheRequired(Type sourceClass)
        {
            // Each class is examined once per builder instance; later attribute changes on the
            // type are not picked up.
            if (propertyCache.AttributeProperties.ContainsKey(sourceClass))
                return;

            propertyCache.AttributeProperties.Add(sourceClass, new List<PropertyInfo>());


            foreach (MemberInfo memberInfo in NinjaDbPro.GetCachedProperties(sourceClass))
            {
                if (memberInfo.IsDefined(typeof(Constraint.RequiredAttribute), true))
                {
                    propertyCache.AttributeProperties[sourceClass].Add(memberInfo as PropertyInfo);
                }
            }
        }

        /// <summary>
        /// Cache not null columns for a class
        /// </summary>
        /// <param name="sourceClass">Class with NotNullAttribute set</param>
        private void BuildCacheNotNull(Type sourceClass)
        {
            if (propertyCache.PropertyList.ContainsKey(sourceClass))
                return;

            propertyCache.PropertyList.Add(sourceClass, new List<PropertyInfo>());


            foreach (MemberInfo memberInfo in NinjaDbPro.GetCachedProperties(sourceClass))
            {
                if (memberInfo.IsDefined(typeof(Constraint.NotNullAttribute), true))
                {
                    propertyCache.PropertyList[sourceClass].Add(memberInfo as PropertyInfo);
                }
            }
        }

        /// <summary>
        /// Cache maximum length of a string field 
        /// </summary>
        /// <param name="sourceClass">Class with MaxLength set</param>
        private void BuildCacheMaxLength(Type sourceClass)
        {
            if (cacheMaxLength.ContainsKey(sourceClass))
                return;

            cacheMaxLength.Add(sourceClass, new Dictionary<PropertyInfo, int>());

            foreach (MemberInfo memberInfo in NinjaDbPro.GetCachedProperties(sourceClass))
            {
                // A MaxLength attribute on a non-string property is silently skipped.
                if (((memberInfo as PropertyInfo).PropertyType == typeof(string)) &&
                    (memberInfo.IsDefined(typeof(Constraint.MaxLengthAttribute), true)))
                {
                    // AllowMultiple is false, so index zero is the only attribute.
                    int maximumLength = ((Constraint.MaxLengthAttribute[])(memberInfo as
                        PropertyInfo).GetCustomAttributes(typeof(Constraint.MaxLengthAttribute), true))[0].MaxLength;

                    cacheMaxLength[sourceClass].Add(memberInfo as PropertyInfo, maximumLength);
                }
            }

        }

        /// <summary>
        /// Cache caption
        /// </summary>
        /// <param name="sourceClass">Class with CaptionAttribute</param>
        private void BuildCacheCaption(Type sourceClass)
        {
            if (cacheCaption.ContainsKey(sourceClass))
                return;

            cacheCaption.Add(sourceClass, new Dictionary<PropertyInfo, string>());

            foreach (MemberInfo memberInfo in NinjaDbPro.GetCachedProperties(sourceClass))
            {
                if (memberInfo.IsDefined(typeof(Constraint.CaptionAttribute), true))
                {
                    string caption = ((Constraint.CaptionAttribute[])memberInfo.GetCustomAttributes
                        (typeof(Constraint.CaptionAttribute), true))[0].Caption;

                    cacheCaption[sourceClass].Add(memberInfo as PropertyInfo, caption);
                }
            }
        }

        /// <summary>
        /// Cache default values for a column
        /// </summary>
        /// <param name="sourceClass">Class with DefaultValueAttribute</param>
        private void BuildCacheDefaultValue(Type sourceClass)
        {
            if (propertyCache.ValueCache.ContainsKey(sourceClass))
                return;

            propertyCache.ValueCache.Add(sourceClass, new Dictionary<PropertyInfo, object>());

            foreach (MemberInfo memberInfo in NinjaDbPro.GetCachedProperties(sourceClass))
            {
                if (memberInfo.IsDefined(typeof(Constraint.DefaultValueAttribute), true))
                {
                    object defaultValue = ((Constraint.DefaultValueAttribute[])memberInfo.GetCustomAttributes
                        (typeof(Constraint.DefaultValueAttribute), true))[0].DefaultValue;

                    propertyCache.ValueCache[sourceClass].Add(memberInfo as PropertyInfo, defaultValue);
                }
            }
        }

        /// <summary>
        /// Get a string of property names that were required and have not been populated
        /// </summary>
        /// <param name="sourceClass">The source class being viewed</param>
        /// <param name="currentValue">Current instance of source class being viewed</param>
        /// <returns>A string representation of invalid properties</returns>
        private string GetInvalidRequiredProperties(Type sourceClass, object currentValue)
        {
            StringBuilder sb = new StringBuilder();
            List<PropertyInfo> props = propertyCache.AttributeProperties[sourceClass];

            foreach (MemberInfo member in props)
            {
                object value = (member as PropertyInfo).GetValue(currentValue, null);
                object defaultValue = GetDefault((member as PropertyInfo).PropertyType);

                // A value-type property equal to its type default fails, e.g. an int of 0 or a
                // bool of false, so Required on such properties rejects those legitimate values.
                if (value == null || value.Equals(defaultValue) ||
                    (((member as PropertyInfo).PropertyType == typeof(string)) && (string.IsNullOrEmpty(value.ToString()))))
                {
                    sb.AppendFormat("{0} ({1}) is a Required property, it is null or a default value{2}",
                        GetCaption(sourceClass, member as PropertyInfo),
                        GetClassName(sourceClass), Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get the default value of a class
        /// </summary>
        /// <param name="type">Object class type</param>
        /// <returns>The default value for the type or null</returns>
        private static object GetDefault(Type type)
        {
            // Reference types, strings included, default to null; value types get their zero
            // instance, e.g. 0 for int.
            if (!type.IsValueType)
            {
                return null;
            }
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Get a string of property names that were MaxLength and too big
        /// </summary>
        /// <param name="sourceClass">The source class being viewed</param>
        /// <param name="currentValue">Current instance of source class being viewed</param>
        /// <returns>A string representation of invalid lengths</returns>
        private string GetInvalidLengthProperties(Type sourceClass, object currentValue)
        {
            StringBuilder sb = new StringBuilder();
            Dictionary<PropertyInfo, int> props = cacheMaxLength[sourceClass];

            foreach (KeyValuePair<PropertyInfo, int> pair in props)
            {
                object value = pair.Key.GetValue(currentValue, null);

                if (value != null)
                {
                    // The limit is exclusive of nothing: a length of 10 passes a limit of 10 and
                    // 11 fails.
                    if (value.ToString().Length > pair.Value)
                    {
                        // The class name fills slot 1 and the limit slot 2, e.g.
                        // "Name (Person) is longer than allowed 20, the value was ...".
                        sb.AppendFormat("{0} ({1}) is longer than allowed {2}, the value was {3}{4}",
                            GetCaption(sourceClass, pair.Key),
                            GetClassName(sourceClass), pair.Value, value, Environment.NewLine);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get a string of property names that were NotNull and are null
        /// </summary>
        /// <param name="sourceClass">The source class being viewed</param>
        /// <param name="currentValue">Current instance of source class being viewed</param>
        /// <returns>A string representation of invalid null values</returns>
        private string GetInvalidNotNullProperties(Type sourceClass, object currentValue)
        {
            StringBuilder sb = new StringBuilder();
            List<PropertyInfo> props = propertyCache.PropertyList[sourceClass];

            foreach (object member in props)
            {
                if ((member as PropertyInfo).GetValue(currentValue, null) == null)
                {
                    sb.AppendFormat("{0} ({1}) does not allow NULL values{2}",
                        GetCaption(sourceClass, member as PropertyInfo),
                        GetClassName(sourceClass), Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get caption for a property
        /// </summary>
        /// <param name="sourceClass">The source class being viewed</param>
        /// <param name="currentPropertyName">Property name</param>
        /// <returns>Friendly caption for property to display in an error message</returns>
        private string GetCaption(Type sourceClass, PropertyInfo currentPropertyName)
        {
            // Falls back to the property name when no caption was declared.
            if (cacheCaption.ContainsKey(sourceClass) && cacheCaption[sourceClass].ContainsKey(currentPropertyName))
                return cacheCaption[sourceClass][currentPropertyName];
            else
                return currentPropertyName.Name;
        }

        /// <summary>
        /// Get the class name as a string
        /// </summary>
        /// <param name="sourceClass">The source class being viewed</param>
        private string GetClassName(Type sourceClass)
        {
            return sourceClass.Name;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ValidationMessageBuilder()
        {
            // The three shared lookups on the cache object start empty; each Build method adds a
            // class the first time it is seen.
            propertyCache = new KellermanSoftware.NinjaDatabasePro.ForeignKeyAttribute.PropertyCache();
            cacheCaption = new Dictionary<Type, Dictionary<PropertyInfo, string>>();
            propertyCache.ValueCache = new Dictionary<Type, Dictionary<PropertyInfo, object>>();
            propertyCache.PropertyList = new Dictionary<Type, List<PropertyInfo>>();
            cacheMaxLength = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
            propertyCache.AttributeProperties = new Dictionary<Type, List<PropertyInfo>>();
        }
    }
}
