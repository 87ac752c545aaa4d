/*
 * Checks an object against attribute rules on its data properties and returns the combined
 * messages as one string. On the first call for a type, Format scans that type's data properties
 * once and stores captions, default values, not-null, max-length and required properties in
 * per-type caches. Later calls for the same type reuse these caches. If the object's identity
 * value is zero or negative, default values are copied onto it first. Then the not-null,
 * max-length and required messages are built in that order and joined. The message functions index
 * the caches directly, so the cache-building calls must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using KellermanSoftware.NinjaWinRTDatabase;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.Indexing
{
    internal sealed class MetadataTextFormatter
    {
        #region Members
        //Reflection member cache - these only need to be found once
        private readonly Dictionary<Type, Dictionary<PropertyInfo, string>> _tableCaptions;
        /// <summary>
        /// Holds only string properties that carry a MaxLength attribute, mapped to their limit.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<PropertyInfo, int>> _maxPropertyLength;
        /// <summary>
        /// Lists the properties marked Required for each type; an empty list means the type has
        /// none.
        /// </summary>
        private readonly Dictionary<Type, List<PropertyInfo>> _required;

        /// <summary>
        /// PropertyValues holds the default values for each type and PropertyLists holds its
        /// NotNull properties; both are created in the constructor.
        /// </summary>
        private DisableAutoAttribute.PropertyCache _propertyCache;
        #endregion

        #region Methods
        /// <summary>
        /// Assigns the default values and builds the validation messages for an object
        /// </summary>
        public string Format(Type objectType, object o)
        {
            // Each Get* call returns at once if the type is already cached, so repeated calls only
            // pay for the dictionary lookups.
            GetCaptions(objectType);
            GetDefaultsProperties(objectType);
            GetNotNullProperties(objectType);
            GetMaxProperties(objectType);
            GetRequiredProperties(objectType);
            // Defaults are assigned before any check runs, so a default value can satisfy a
            // NotNull or Required rule.
            AssignDynamicValues(objectType, o);

            StringBuilder ddl = new StringBuilder();

            // Message order is fixed: not-null, then max-length, then required; an object with no
            // problems yields an empty string.
            ddl.Append(GetNotNullColumnSchema(objectType, o));
            ddl.Append(GetMaxLengthColumnSchema(objectType, o));
            ddl.Append(GetRequiredColumnSchema(objectType, o));

            return ddl.ToString();
        }

        /// <summary>
        /// Assign the default values to the properties of a new object
        /// </summary>
        private void AssignDynamicValues(Type objectType, object o)
        {
            if (ShouldAssignDynamicValues(objectType, o))
            {
                // GetDefaultsProperties has already added this key, even if the list is empty, so
                // this indexer does not miss.
                var properties = _propertyCache.PropertyValues[objectType];

                foreach (var pair in properties)
                {
                    var defaultValue = pair.Value;

                    // Type objects are compared by identity; the attribute value is converted only
                    // when its runtime type differs from the property type, such as an int literal
                    // on a long property.
                    if (!ReferenceEquals(defaultValue.GetType(), pair.Key.PropertyType))
                    {
                        defaultValue = ReflectionCache.ConvertValue(defaultValue, defaultValue.GetType(), pair.Key.PropertyType);
                    }

                    // This overwrites whatever the caller had already set on these properties.
                    pair.Key.SetValue(o, defaultValue, null);
                }
            }
        }

        /// <summary>
        /// Determines if assigning default dynamic values should occur
        /// </summary>
        private bool ShouldAssignDynamicValues(Type objectType, object o)
        {
            PropertyInfo identityProperty = ReflectionCache.GetIdentityProperty(objectType);
            // Convert.ToInt64 turns a null identity into 0, so an unset identity also counts as a
            // new object.
            long value = Convert.ToInt64(identityProperty.GetValue(o, null));
            // For example, identity 0 or -1 gives true and defaults are assigned; identity 5 gives
            // false and the object is left as is.
            return (value <= 0);
        }

        /// <summary>
        /// Gets the default values from the default value attribute
        /// </summary>
        private void GetDefaultsProperties(Type objectType)
        {
            if (_propertyCache.PropertyValues.ContainsKey(objectType))
                return;

            // The empty entry is added before scanning, so types without defaults are also cached
            // and are not rescanned.
            _propertyCache.PropertyValues.Add(objectType, new Dictionary<PropertyInfo, object>());

            foreach (PropertyInfo propertyInfo in ReflectionCache.GetDataProperties(objectType))
            {
                if (propertyInfo.IsDefined(typeof(DefaultValueAttribute), true))
                {
                    IEnumerable<Attribute> attributes = propertyInfo.GetCustomAttributes(typeof(DefaultValueAttribute), true);
                    // If several DefaultValue attributes apply, only the first one returned is
                    // used.
                    object defaultValue = ((DefaultValueAttribute)attributes.First()).DefaultValue;
                    _propertyCache.PropertyValues[objectType].Add(propertyInfo, defaultValue);
                }
            }
        }


        /// <summary>
        /// Gets and caches a lookup used on the required attribute
        /// </summary>
        private void GetRequiredProperties(Type objectType)
        {
            if (_required.ContainsKey(objectType))
                return;

            // The entry is added even when no property is Required, so GetRequiredColumnSchema can
            // always index it.
            _required.Add(objectType, new List<PropertyInfo>());
            
            foreach (PropertyInfo property in ReflectionCache.GetDataProperties(objectType))
            {
                if (property.IsDefined(typeof(RequiredAttribute), true))
                {
                    _required[objectType].Add(property);
                }
            }
        }


        /// <summary>
        /// Gets and caches a lookup used on the not null attribute
        /// </summary>
        private void GetNotNullProperties(Type objectType)
        {
            if (_propertyCache.PropertyLists.ContainsKey(objectType))
                return;

            // An empty list here marks the type as scanned for NotNull.
            _propertyCache.PropertyLists.Add(objectType, new List<PropertyInfo>());

            foreach (PropertyInfo property in ReflectionCache.GetDataProperties(objectType))
            {
                if (property.IsDefined(typeof(NotNullAttribute), true))
                {
                    _propertyCache.PropertyLists[objectType].Add(property);
                }
            }
        }

        /// <summary>
        /// Gets captions from the table
        /// </summary>
        private void GetCaptions(Type objectType)
        {
            if (_tableCaptions.ContainsKey(objectType))
                return;

            // Only properties with a Caption attribute get an entry; GetCaption falls back to the
            // property name for the rest.
            _tableCaptions.Add(objectType, new Dictionary<PropertyInfo, string>());

            foreach (PropertyInfo propertyInfo in ReflectionCache.GetDataProperties(objectType))
            {
                if (propertyInfo.IsDefined(typeof(CaptionAttribute), true))
                {
                    IEnumerable<Attribute> attributes = propertyInfo.GetCustomAttributes(typeof(CaptionAttribute), true);
                    string caption = ((CaptionAttribute)attributes.First()).Caption;
                    _tableCaptions[objectType].Add(propertyInfo, caption);
                }
            }
        }

        /// <summary>
        /// Gets and caches a lookup used on the max length property attribute
        /// </summary>
        private void GetMaxProperties(Type objectType)
        {
            if (_maxPropertyLength.ContainsKey(objectType))
                return;

            _maxPropertyLength.Add(objectType, new Dictionary<PropertyInfo, int>());

            foreach (PropertyInfo propertyInfo in ReflectionCache.GetDataProperties(objectType))
            {
                // Non-string properties are skipped even if they carry MaxLength, so the limit is
                // only enforced on strings.
                if (propertyInfo.PropertyType != typeof(string))
                    continue;

                if (propertyInfo.IsDefined(typeof(MaxLengthAttribute), true))
                {
                    IEnumerable<Attribute> attributes = propertyInfo.GetCustomAttributes(typeof(MaxLengthAttribute), true);
                    int maxLength = ((MaxLengthAttribute)attributes.First()).MaxLength;
                    _maxPropertyLength[objectType].Add(propertyInfo, maxLength);
                }
            }
        }

        #endregion

        #region Message Functions

        /// <summary>
        /// Gets the default value of a property type
        /// </summary>
        private static object GetDefaultValue(Type type)
        {
            // Value types get their zero value, such as 0 for int, false for bool or
            // DateTime.MinValue; reference types get null.
            if (type.GetTypeInfo().IsValueType)
                return Activator.CreateInstance(type);

            return null;
        }

        /// <summary>
        /// Gets the require column schema
        /// </summary>
        private string GetRequiredColumnSchema(Type objectType, object o)
        {
            StringBuilder ddl = new StringBuilder();
            List<PropertyInfo> propertyInfos = _required[objectType];

            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                object key = propertyInfo.GetValue(o, null);
                object defaultValue = GetDefaultValue(propertyInfo.PropertyType);

                // A property fails Required when it is null, equals its type default (0 for an
                // int, for example), or is an empty string. The string check is needed because a
                // string's default is null, so "" would not match the second test.
                if (key == null
                    || key.Equals(defaultValue)
                    || (propertyInfo.PropertyType == typeof(string) && string.IsNullOrEmpty(key.ToString())))
                {
                    // The arguments passed are the caption and the type name.
                    ddl.AppendFormat(NinjaSchemaResources.cPrimaryKeyStatement, GetCaption(objectType, propertyInfo), GetPropertyValue(objectType));
                }
            }

            return ddl.ToString();
        }

        /// <summary>
        /// Gets the not null column schema
        /// </summary>
        private string GetNotNullColumnSchema(Type objectType, object o)
        {
            StringBuilder ddl = new StringBuilder();
            List<PropertyInfo> propertyInfos = _propertyCache.PropertyLists[objectType];

            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                object primaryKeyValue = propertyInfo.GetValue(o, null);

                // Only null fails here; an empty string passes NotNull and is left to the Required
                // check.
                if (primaryKeyValue == null)
                {
                    ddl.AppendFormat(NinjaSchemaResources.cNotNullStatement, GetCaption(objectType, propertyInfo), GetPropertyValue(objectType));
                }
            }

            return ddl.ToString();
        }

        /// <summary>
        /// Gets the max property length column schema
        /// </summary>
        private string GetMaxLengthColumnSchema(Type objectType, object o)
        {
            StringBuilder ddl = new StringBuilder();

            foreach (KeyValuePair<PropertyInfo, int> pair in _maxPropertyLength[objectType])
            {
                object key = pair.Key.GetValue(o, null);

                // Null values are skipped because null is handled by the NotNull check, not by
                // length.
                if (key == null)
                    continue;

                // Length is measured on ToString(). With MaxLength 10, an 11-character value adds
                // a message, while a 10-character value passes.
                if (key.ToString().Length > pair.Value)
                {
                    // The arguments passed are the caption, the limit, the type name and the
                    // offending value.
                    ddl.AppendFormat(NinjaSchemaResources.cMaxLengthStatement, GetCaption(objectType, pair.Key), pair.Value, GetPropertyValue(objectType), key);
                }
            }

            return ddl.ToString();
        }

        /// <summary>
        /// Gets the caption for a value
        /// </summary>
        private string GetCaption(Type objectType, PropertyInfo propertyInfo)
        {
            // The captions entry exists once GetCaptions has run; without it, the property name is
            // used as the caption.
            if (_tableCaptions.ContainsKey(objectType))
            {
                return _tableCaptions[objectType].ContainsKey(propertyInfo) ? _tableCaptions[objectType][propertyInfo] : propertyInfo.Name;
            }
            return propertyInfo.Name;
        }

        /// <summary>
        /// Gets the type name
        /// </summary>
        private string GetPropertyValue(Type type)
        {
            // Returns the short type name without its namespace; this is used in every message.
            return type.Name;
        }
        #endregion
        
        #region Constructor
        public MetadataTextFormatter()
        {
            // The PropertyCache must be created before its two dictionaries are assigned below.
            _propertyCache = new DisableAutoAttribute.PropertyCache();
            _tableCaptions = new Dictionary<Type, Dictionary<PropertyInfo, string>>();
            _propertyCache.PropertyValues = new Dictionary<Type, Dictionary<PropertyInfo, object>>();
            _propertyCache.PropertyLists = new Dictionary<Type, List<PropertyInfo>>();
            _maxPropertyLength = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
            _required = new Dictionary<Type, List<PropertyInfo>>();
        }
        #endregion
    }
}
