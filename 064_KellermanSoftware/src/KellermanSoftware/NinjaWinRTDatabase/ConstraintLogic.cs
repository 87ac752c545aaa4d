/*
 * Validates an object against constraints declared as attributes on its properties and returns any
 * violations as text. On every call, Setup reads the Caption, DefaultValue, NotNull, MaxLength and
 * Required attributes of the type, but only the first time for each type; later calls reuse the
 * cached results. When the object looks like an insert, default values are written into it before
 * the NotNull, MaxLength and Required checks run, so a default can satisfy a check. Each violation
 * is one line ending in CRLF, and an empty string means the object passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.WindowsPhoneSerialization;


namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// This class is responsible for validating objects against the database constraints
    /// </summary>
    internal class ConstraintLogic
    {
        #region Private Fields
        
        /// <summary>
        /// Each map is keyed by entity type and filled once by its Build method. The Validate
        /// methods read them with the indexer, so without Setup they would throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<PropertyInfo, String>> _captions = new Dictionary<Type, Dictionary<PropertyInfo, string>>();
        private readonly Dictionary<Type, Dictionary<PropertyInfo, object>> _defaults = new Dictionary<Type, Dictionary<PropertyInfo, object>>();
        private readonly Dictionary<Type, List<PropertyInfo>> _notNulls = new Dictionary<Type, List<PropertyInfo>>(); 
        private readonly Dictionary<Type, Dictionary<PropertyInfo, int>> _maxLengths = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
        private readonly Dictionary<Type, List<PropertyInfo>> _requiredList = new Dictionary<Type, List<PropertyInfo>>(); 
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns the constraint violations for the value, or an empty string if there are none
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public String ValidateConstraints(Type type, Object value)
        {
            // Must come first: FillDefaultValues and the Validate methods read the per-type maps
            // by indexer.
            Setup(type);
            // Changes value itself. Defaults are written before validation, so a Required property
            // that has a DefaultValue can stop reporting a violation.
            FillDefaultValues(type, value);

            StringBuilder sb = new StringBuilder();

            // The order of the appends fixes the message order: null errors first, then length
            // errors, then required errors.
            sb.Append(ValidateNotNull(type, value));
            sb.Append(ValidateMaxLengths(type, value));
            sb.Append(ValidateRequired(type, value));

            return sb.ToString();
        }
        #endregion

        #region Private Methods

        private void FillDefaultValues(Type type, Object value)
        {
            // Defaults apply only to objects whose primary key is 0 or negative; other objects
            // keep their current values.
            if (IsInsert(type, value))
            {
                var defaults = _defaults[type];

                foreach (KeyValuePair<PropertyInfo, object> keyValuePair in defaults)
                {
                    // A value already set by the caller is kept.
                    object currentValue = keyValuePair.Key.GetValue(value, null);
                    // A property counts as unset when it is null or equals its type's default,
                    // such as 0 for an int. An explicit 0 is therefore replaced by the attribute's
                    // default.
                    if (currentValue != null && !currentValue.Equals(GetDefaultValue(keyValuePair.Key.PropertyType)))
                        continue;

                    // An exact type match is assigned as is. Otherwise TypeHelper.ChangeType
                    // converts the value, for example an int attribute value for a long property.
                    if (keyValuePair.Value.GetType() == keyValuePair.Key.PropertyType)
                    {
                        keyValuePair.Key.SetValue(value, keyValuePair.Value, null);
                    }
                    else
                    {
                        var dbValue = TypeHelper.ChangeType(keyValuePair.Value, keyValuePair.Value.GetType(), keyValuePair.Key.PropertyType);
                        keyValuePair.Key.SetValue(value, dbValue, null);
                    }
                }
            }
        }

        private bool IsInsert(Type type, Object value)
        {
            PropertyInfo primaryKeyInfo = TypeHelper.GetPrimaryKeyProperty(type);
            // Convert.ToInt64 accepts any numeric key type, and a null key converts to 0, so it
            // counts as an insert.
            Int64 primaryKeyValue = Convert.ToInt64(primaryKeyInfo.GetValue(value, null));
            return primaryKeyValue <= 0;
        }

        private void Setup(Type type)
        {
            // Each Build method returns early once its type is cached, so repeat calls cost only
            // dictionary lookups.
            BuildCaptions(type);
            BuildDefaultValues(type);
            BuildNotNulls(type);
            BuildMaxLengths(type);
            BuildRequiredList(type);
        }

        private void BuildRequiredList(Type type)
        {
            if (_requiredList.ContainsKey(type))
                return;

            // The list is added before scanning, so a type with no Required properties still gets
            // an empty list and is not scanned again.
            _requiredList.Add(type, new List<PropertyInfo>());

            foreach (PropertyInfo info in TypeHelper.GetTypeProperties(type))
            {
                if (info.IsDefined(typeof(RequiredAttribute), true))
                {
                    _requiredList[type].Add(info);
                }
            }
        }

        private void BuildNotNulls(Type type)
        {
            if (_notNulls.ContainsKey(type))
                return;

            _notNulls.Add(type, new List<PropertyInfo>());

            foreach (PropertyInfo info in TypeHelper.GetTypeProperties(type))
            {
                if (info.IsDefined(typeof(NotNullAttribute), true))
                {
                    _notNulls[type].Add(info);
                }
            }
        }

        private void BuildMaxLengths(Type type)
        {
            if (_maxLengths.ContainsKey(type))
                return;

            _maxLengths.Add(type, new Dictionary<PropertyInfo, int>());

            foreach (PropertyInfo info in TypeHelper.GetTypeProperties(type))
            {
                // Only string properties get a length limit; a MaxLength attribute on any other
                // property type is ignored.
                if (info.PropertyType == typeof(String) && info.IsDefined(typeof(MaxLengthAttribute), true))
                {
                    object[] attrs = info.GetCustomAttributes(typeof(MaxLengthAttribute), true);
                    // If several attributes are applied, the first one returned is used.
                    Int32 maxLength = ((MaxLengthAttribute)attrs.First()).MaxLength;
                    _maxLengths[type].Add(info, maxLength);

                }
            }
        }

        private void BuildDefaultValues(Type type)
        {
            if (_defaults.ContainsKey(type))
                return;

            _defaults.Add(type, new Dictionary<PropertyInfo, Object>());

            foreach (PropertyInfo info in TypeHelper.GetTypeProperties(type))
            {
                if (info.IsDefined(typeof(DefaultValueAttribute), true))
                {
                    object[] attrs = info.GetCustomAttributes(typeof(DefaultValueAttribute), true);
                    // The default may have a different type than the property; FillDefaultValues
                    // converts it when applying it.
                    Object defaultValue = ((DefaultValueAttribute)attrs.First()).DefaultValue;
                    _defaults[type].Add(info, defaultValue);
                }
            }
        }

        private String ValidateRequired(Type type, Object value)
        {
            StringBuilder sb = new StringBuilder();

            List<PropertyInfo> requireds = _requiredList[type];

            foreach (PropertyInfo requiredInfo in requireds)
            {
                Object requiredValue = requiredInfo.GetValue(value, null);
                object defaultValue = GetDefaultValue(requiredInfo.PropertyType);

                // A value counts as missing when it is null, equals the type's default (0, false
                // and so on) or, for strings, is empty. A Required int set to 0 therefore fails.
                if (requiredValue == null || requiredValue.Equals(defaultValue) ||
                    (requiredInfo.PropertyType == typeof(String) && String.IsNullOrEmpty(requiredValue.ToString()))
                    )
                {
                    sb.AppendFormat("Database constraint violation. {0} is required for the {1}.\r\n", GetCaption(type, requiredInfo), GetTypeCaption(type));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Value types get their zero value through Activator.CreateInstance, such as 0 for int or
        /// false for bool; reference types get null.
        /// </summary>
        private static object GetDefaultValue(Type type)
        {
            return type.GetTypeInfo().IsValueType ? Activator.CreateInstance(type) : null;
        }

        private String ValidateNotNull(Type type, Object value)
        {
            StringBuilder sb = new StringBuilder();

            List<PropertyInfo> notNulls = _notNulls[type];

            foreach (PropertyInfo info in notNulls)
            {
                // Only a literal null fails here; empty strings and zero values pass.
                if (info.GetValue(value, null) == null)
                {
                    sb.AppendFormat("Database constraint violation. {0} cannot be null for the {1}.\r\n", GetCaption(type, info), GetTypeCaption(type));
                }
            }

            return sb.ToString();
        }

        private String ValidateMaxLengths(Type type, Object value)
        {
            StringBuilder sb = new StringBuilder();

            Dictionary<PropertyInfo, int> maxLengths = _maxLengths[type];

            foreach (KeyValuePair<PropertyInfo, int> keyValuePair in maxLengths)
            {
                Object propertyValue = keyValuePair.Key.GetValue(value, null);

                // Length is measured on ToString(): a MaxLength of 5 rejects abcdef (6 characters)
                // and accepts abcde. A null value is skipped.
                if (propertyValue != null && propertyValue.ToString().Length > keyValuePair.Value)
                {
                    // The message repeats the offending value in quotes.
                    sb.AppendFormat("Database constraint violation. {0} cannot have a length greater than {1} for the {2}.  The value provided was: \"{3}\"\r\n"
                        , GetCaption(type, keyValuePair.Key), keyValuePair.Value, GetTypeCaption(type), propertyValue);
                }
            }

            return sb.ToString();
        }

        private void BuildCaptions(Type type)
        {
            if (_captions.ContainsKey(type))
                return;

            _captions.Add(type, new Dictionary<PropertyInfo, String>());

            foreach (PropertyInfo info in TypeHelper.GetTypeProperties(type))
            {
                if (info.IsDefined(typeof(CaptionAttribute), true))
                {
                    object[] attrs = info.GetCustomAttributes(typeof(CaptionAttribute), true);
                    String caption = ((CaptionAttribute)attrs.First()).Caption;
                    _captions[type].Add(info, caption);
                }
            }
        }

        /// <summary>
        /// Falls back to the property name when no Caption attribute was found for that property.
        /// </summary>
        private String GetCaption(Type type, PropertyInfo propertyInfo)
        {
            if (_captions.ContainsKey(type) && _captions[type].ContainsKey(propertyInfo))
            {
                return _captions[type][propertyInfo];
            }

            return propertyInfo.Name;
        }

        private String GetTypeCaption(Type type)
        {
            // Uses the CLR type name; no caption is read for the type itself.
            return type.Name;
        }
        #endregion
    }
}
