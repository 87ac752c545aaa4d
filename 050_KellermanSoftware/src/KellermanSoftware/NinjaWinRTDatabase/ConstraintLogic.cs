/*
 * Validates an object against attribute-declared rules before it is saved, returning every
 * violation as one message string. ValidateConstraints first calls Setup, which reads the type's
 * properties by reflection and fills five per-type caches once; the validators then read those
 * caches with the indexer, so they depend on Setup having run for the type. Default values are
 * written into the object before any check runs, so a defaulted property can satisfy a Required
 * rule. The three checks then run in order (not null, max length, required), and their messages
 * are concatenated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Validates constraints on objects before they are saved to the database
    /// </summary>
    internal class ConstraintLogic
    {
        /// <summary>
        /// Each cache is keyed by the entity type and filled once by its Build method. An entry
        /// exists even when no property carries the attribute, so later lookups with the indexer
        /// find an empty collection instead of throwing.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<PropertyInfo, string>> _captions = new Dictionary<Type, Dictionary<PropertyInfo, string>>();
        private readonly Dictionary<Type, Dictionary<PropertyInfo, object>> _defaults = new Dictionary<Type, Dictionary<PropertyInfo, object>>();
        private readonly Dictionary<Type, List<PropertyInfo>> _notNulls = new Dictionary<Type, List<PropertyInfo>>();
        private readonly Dictionary<Type, Dictionary<PropertyInfo, int>> _maxLengths = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
        private readonly Dictionary<Type, List<PropertyInfo>> _requiredList = new Dictionary<Type, List<PropertyInfo>>();

        /// <summary>
        /// An empty result means no violation was found. Otherwise each violation is one line
        /// ending in "\r\n". The passed object may be changed here, because defaults are assigned
        /// to it.
        /// </summary>
        public string ValidateConstraints(Type type, object value)
        {
            Setup(type);
            // This must run before the checks so that defaulted values are what gets validated.
            FillDefaultValues(type, value);
            var builder = new StringBuilder();
            builder.Append(ValidateNotNull(type, value));
            builder.Append(ValidateMaxLengths(type, value));
            builder.Append(ValidateRequired(type, value));
            return builder.ToString();
        }

        private void FillDefaultValues(Type type, object value)
        {
            if (IsInsert(type, value))
            {
                var items = _defaults[type];

                foreach (var item in items)
                {
                    // A value the caller already set is kept; only unset (null or zero) values get the default.
                    var current = item.Key.GetValue(value, null);
                    // Only unset values are replaced. For an int property with [DefaultValue(5)],
                    // a current value of 0 becomes 5, while 3 is kept. For a string the type
                    // default is null, so any non-null string, even "", is kept.
                    if (current != null && !current.Equals(GetDefaultValue(item.Key.PropertyType)))
                    {
                        continue;
                    }

                    // When the attribute's value already has the property's type it is assigned
                    // directly. Otherwise TypeHelper.ChangeType converts it first, for example an
                    // int literal given for a long property.
                    if (item.Value.GetType() == item.Key.PropertyType)
                    {
                        item.Key.SetValue(value, item.Value, null);
                    }
                    else
                    {
                        var val = TypeHelper.ChangeType(item.Value, item.Value.GetType(), item.Key.PropertyType);
                        item.Key.SetValue(value, val, null);
                    }
                }
            }
        }

        /// <summary>
        /// The primary key is converted to long, and zero or a negative value counts as a new
        /// object. So Id 0 is an insert and Id 7 is not, and defaults are applied only to new
        /// objects.
        /// </summary>
        private bool IsInsert(Type type, object value)
        {
            var primaryKey = TypeHelper.GetPrimaryKeyProperty(type);
            var id = Convert.ToInt64(primaryKey.GetValue(value, null));
            return id <= 0;
        }

        /// <summary>
        /// The Build methods fill independent caches, so their order here does not matter. Each one
        /// returns at once for a type it has already seen.
        /// </summary>
        private void Setup(Type type)
        {
            BuildCaptions(type);
            BuildDefaultValues(type);
            BuildNotNulls(type);
            BuildMaxLengths(type);
            BuildRequiredList(type);
        }

        private void BuildRequiredList(Type type)
        {
            if (_requiredList.ContainsKey(type))
            {
                return;
            }

            _requiredList.Add(type, new List<PropertyInfo>());
            PropertyInfo[] propertyInfos = TypeHelper.GetTypeProperties(type);

            foreach (PropertyInfo property in propertyInfos)
            {
                if (property.IsDefined(typeof(RequiredAttribute), true))
                {
                    _requiredList[type].Add(property);
                }
            }
        }

        private void BuildNotNulls(Type type)
        {
            if (_notNulls.ContainsKey(type))
            {
                return;
            }

            _notNulls.Add(type, new List<PropertyInfo>());
            PropertyInfo[] propertyInfos = TypeHelper.GetTypeProperties(type);

            foreach (PropertyInfo property in propertyInfos)
            {
                if (property.IsDefined(typeof(NotNullAttribute), true))
                {
                    _notNulls[type].Add(property);
                }
            }
        }

        private void BuildMaxLengths(Type type)
        {
            if (_maxLengths.ContainsKey(type))
            {
                return;
            }

            _maxLengths.Add(type, new Dictionary<PropertyInfo, int>());
            PropertyInfo[] propertyInfos = TypeHelper.GetTypeProperties(type);

            foreach (PropertyInfo property in propertyInfos)
            {
                // Only string properties are checked. A MaxLength attribute on any other property
                // type is ignored.
                if (property.PropertyType == typeof(String))
                {
                    if (property.IsDefined(typeof(MaxLengthAttribute), true))
                    {
                        IEnumerable<Attribute> attributes =
                            property.GetCustomAttributes(typeof(MaxLengthAttribute), true);

                        // If several MaxLength attributes apply, only the first one returned is
                        // used.
                        int maxLength = ((MaxLengthAttribute)attributes.First()).MaxLength;

                        _maxLengths[type].Add(property, maxLength);
                    }
                }
            }
        }


        private void BuildDefaultValues(Type type)
        {
            if (_defaults.ContainsKey(type))
            {
                return;
            }

            _defaults.Add(type, new Dictionary<PropertyInfo, object>());
            PropertyInfo[] propertyInfos = TypeHelper.GetTypeProperties(type);

            foreach (PropertyInfo property in propertyInfos)
            {
                if (property.IsDefined(typeof(DefaultValueAttribute), true))
                {
                    IEnumerable<Attribute> attributes = property.GetCustomAttributes(typeof(DefaultValueAttribute), true);

                    // The attribute's value is stored as an object and converted to the property
                    // type only later, in FillDefaultValues.
                    object defaultValue = ((DefaultValueAttribute)attributes.First()).DefaultValue;

                    _defaults[type].Add(property, defaultValue);
                }
            }
        }

        private string ValidateRequired(Type type, object value)
        {
            var builder = new StringBuilder();
            List<PropertyInfo> required = _requiredList[type];

            foreach (PropertyInfo property in required)
            {
                object currentValue = property.GetValue(value, null);
                // A value-type property that still holds its zero value counts as missing. For
                // example, a required int set to 0 or a required DateTime left at
                // DateTime.MinValue produces a violation.
                var dval = GetDefaultValue(property.PropertyType);

                if (currentValue == null || currentValue.Equals(dval))
                {
                    builder.AppendFormat("Database constraint violation. {0} is required for the {1}.\r\n", GetCaption(type, property), GetTypeCaption(type));
                }
                else if (property.PropertyType == typeof(string) && string.IsNullOrEmpty(currentValue.ToString()))
                {
                    builder.AppendFormat("Database constraint violation. {0} is required for the {1}.\r\n", GetCaption(type, property), GetTypeCaption(type));
                }
            }


            return builder.ToString();
        }

        /// <summary>
        /// Reference types yield null. Value types yield their zero-initialised instance, such as
        /// 0, false or DateTime.MinValue, which is what FillDefaultValues and ValidateRequired
        /// compare against.
        /// </summary>
        private static object GetDefaultValue(Type type)
        {
            if (!type.GetTypeInfo().IsValueType)
            {
                return null;
            }

            return Activator.CreateInstance(type);
        }

        private string ValidateNotNull(Type type, object value)
        {
            var builder = new StringBuilder();
            List<PropertyInfo> notNull = _notNulls[type];

            foreach (object item in notNull)
            {
                var property = item as PropertyInfo;

                // A non-nullable value-type property comes back boxed and is never null, so this
                // check can only fail for reference-type and Nullable properties.
                if (property.GetValue(value, null) == null)
                {
                    builder.AppendFormat("Database constraint violation. {0} cannot be null for the {1}.\r\n", GetCaption(type, property), GetTypeCaption(type));
                }
            }

            return builder.ToString();
        }

        private string ValidateMaxLengths(Type type, object value)
        {
            var builder = new StringBuilder();
            Dictionary<PropertyInfo, int> lengths = _maxLengths[type];

            foreach (var item in lengths)
            {
                var property = item.Key;
                var maxLength = item.Value;

                var content = property.GetValue(value, null);

                if (content != null)
                {
                    // The length is taken from ToString, and the full offending value is quoted in
                    // the message. For example, "abcdef" with MaxLength 5 fails with length 6.
                    if (content.ToString().Length > maxLength)
                    {
                        builder.AppendFormat(
                            "Database constraint violation. {0} cannot have a length greater than {1} for the {2}.  The value provided was: \"{3}\"\r\n",
                            GetCaption(type, property), maxLength, GetTypeCaption(type), content);
                    }
                }
            }

            return builder.ToString();
        }

        private void BuildCaptions(Type type)
        {
            if (_captions.ContainsKey(type))
            {
                return;  //no need to add again
            }

            _captions.Add(type, new Dictionary<PropertyInfo, string>());
            PropertyInfo[] propertyInfos = TypeHelper.GetTypeProperties(type);

            foreach (PropertyInfo property in propertyInfos)
            {
                if (property.IsDefined(typeof(CaptionAttribute), true))
                {
                    IEnumerable<Attribute> attributes = property.GetCustomAttributes(typeof(CaptionAttribute), true);
                    string caption = ((CaptionAttribute)attributes.First()).Caption;
                    _captions[type].Add(property, caption);
                }
            }
        }

        /// <summary>
        /// The Caption attribute's text is used when one was found; otherwise the property name
        /// appears in the message.
        /// </summary>
        private string GetCaption(Type type, PropertyInfo propertyInfo)
        {
            if (_captions.ContainsKey(type))
            {
                if (_captions[type].ContainsKey(propertyInfo))
                {
                    return _captions[type][propertyInfo];
                }
            }

            return propertyInfo.Name;
        }
        /// <summary>
        /// Types have no caption lookup; messages always use the plain type name.
        /// </summary>
        private string GetTypeCaption(Type type)
        {
            return type.Name;
        }
    }
}
