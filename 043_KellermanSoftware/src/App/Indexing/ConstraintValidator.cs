/*
 * Checks a record against attribute constraints declared on its type's properties and returns all
 * error messages joined into one string. GetValidationReport drives the flow. It first scans the
 * type for default-value, required, not-null, max-length and caption attributes and caches the
 * results per Type. It then fills default values into a record whose primary key is not yet set,
 * and finally runs the not-null, max-length and required checks in that order. The caches live on
 * the instance, so later calls for the same type reuse the first scan, and the validators need
 * that scan to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaDatabasePro.Constraint;

namespace App.Indexing
{
    /// <summary>
    /// Implements logic from user defined attributes
    /// </summary>
    internal sealed class ConstraintValidator
    {
        /// <summary>
        /// Per type, the maximum length of each string property that carries MaxLengthAttribute;
        /// filled once per type by MaxLengthToDictionary.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<PropertyInfo, int>> _maxLength;
        /// <summary>
        /// Per type, the properties that carry RequiredAttribute, in the order GetCachedProperties
        /// returns them.
        /// </summary>
        private readonly Dictionary<Type, List<PropertyInfo>> _required;
        /// <summary>
        /// Holds the caption, default-value and not-null caches; all three dictionaries are created
        /// in the constructor.
        /// </summary>
        private MemoryDatabase.PropertyCaches _caches;

        public ConstraintValidator()
        {
            // Every cache is created here because the fillers call ContainsKey on them without a
            // null check.
            _caches = new MemoryDatabase.PropertyCaches();
            _caches.captions = new Dictionary<Type, Dictionary<PropertyInfo, string>>();
            _caches.defaultValues = new Dictionary<Type, Dictionary<PropertyInfo, object>>();
            _caches.notNullProperties = new Dictionary<Type, List<PropertyInfo>>();
            _maxLength = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
            _required = new Dictionary<Type, List<PropertyInfo>>();
        }

        /// <summary>
        /// Implements the full set of logic for attributes.  Handles all types of exceptions
        /// </summary>
        public string GetValidationReport(Type objectType, object recordValue)
        {
            // Must run before the validators, which index the caches by objectType directly and
            // would throw KeyNotFoundException for a type that was never scanned.
            FillAttributes(objectType);
            // Defaults are applied before validation, so a required property that has a default is
            // not reported as missing on a new record.
            AssignAttributesToRecord(objectType, recordValue);
            StringBuilder sb = new StringBuilder();
            // The three reports are appended with no separator added here; an empty result means
            // the record passed every check.
            sb.Append(ValidateNotNullAttribute(objectType, recordValue));
            sb.Append(ValidateMaxLengthAttribute(objectType, recordValue));
            sb.Append(ValidateRequiredAttribute(objectType, recordValue));

            return sb.ToString();
        }

        /// <summary>
        /// Assigns the default values to record.
        /// </summary>
        /// <param name="recordValue">The record value.</param>
        private void AssignAttributesToRecord(Type objectType, object recordValue)
        {
            // Defaults are applied only when the key is zero or negative, which counts as not yet
            // assigned; a record with key 5 keeps all its values untouched.
            if (PrimaryKeyNeedsAssigned(objectType, recordValue))
            {
                if (_caches.defaultValues.ContainsKey(objectType))
                {
                    var d = _caches.defaultValues[objectType];

                    foreach (var pair in d)
                    {
                        object current = pair.Key.GetValue(recordValue, null);
                        // A property keeps its current value unless it is null or equal to its
                        // type's default. So an int holding 0 receives the default, while an empty
                        // string, which is neither null nor equal to null, is kept.
                        if (current != null && !current.Equals(TypeDefaultFactory(pair.Key.PropertyType))) continue;
                        // When the attribute's value already has the property's exact type it is
                        // set directly; otherwise Common.ChangeType converts it from the value's
                        // type to the property type first.
                        if (pair.Value.GetType() == pair.Key.PropertyType)
                        {
                            pair.Key.SetValue(recordValue, pair.Value, null);
                        }
                        else
                        {
                            pair.Key.SetValue(recordValue, Common.ChangeType(pair.Value,
                                pair.Value.GetType(), pair.Key.PropertyType), null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Has the primary key been filled out?
        /// </summary>
        private bool PrimaryKeyNeedsAssigned(Type objectType, object recordValue)
        {
            MemberInfo primaryKey = NinjaDbPro.GetPrimaryKeyProperty(objectType);

            // The key is converted to long so that any integral key type is compared against 0 in
            // the same way.
            long keyValue = Convert.ToInt64(((PropertyInfo)primaryKey).GetValue(recordValue, null));

            return keyValue <= 0;
        }

        /// <summary>
        /// Fills the dictionaries with defined attribute information.
        /// </summary>
        private void FillAttributes(Type objectType)
        {
            DefaultValuesFilter(objectType);
            RequiredAttributeToDictionary(objectType);
            NotNullToDictionary(objectType);
            MaxLengthToDictionary(objectType);
            CaptionToDictionary(objectType);
        }

        #region Dictionary Fillers

        /// <summary>
        /// Fills the Required dictionary
        /// </summary>
        private void RequiredAttributeToDictionary(Type objectType)
        {
            // The type is registered before its properties are scanned, so a type with no required
            // properties still gets an empty list and is not scanned again; the other fillers
            // follow the same pattern.
            if (_required.ContainsKey(objectType)) return;

            _required.Add(objectType, new List<PropertyInfo>());

            var props = NinjaDbPro.GetCachedProperties(objectType);
            foreach (PropertyInfo prop in props)
            {
                // Passing true also finds the attribute when it is inherited.
                if (prop.IsDefined(typeof(RequiredAttribute), true))
                {
                    _required[objectType].Add(prop as PropertyInfo);
                }
            }
        }

        /// <summary>
        /// Fills the Not Null Dictionary
        /// </summary>
        private void NotNullToDictionary(Type objectType)
        {
            // Returning early keeps each type's not-null list to a single scan across every
            // validation call.
            if (_caches.notNullProperties.ContainsKey(objectType)) return;

            _caches.notNullProperties.Add(objectType, new List<PropertyInfo>());

            var props = NinjaDbPro.GetCachedProperties(objectType);
            foreach (var prop in props)
            {
                if (prop.IsDefined(typeof(NotNullAttribute), true))
                {
                    _caches.notNullProperties[objectType].Add(prop as PropertyInfo);
                }
            }
        }


        /// <summary>
        /// Fills the Max Length Dictionary
        /// </summary>
        private void MaxLengthToDictionary(Type objectType)
        {
            if (_maxLength.ContainsKey(objectType)) return;

            _maxLength.Add(objectType, new Dictionary<PropertyInfo, int>());

            var props = NinjaDbPro.GetCachedProperties(objectType);
            foreach (PropertyInfo prop in props)
            {
                // Only string properties are considered, so a MaxLengthAttribute on a property of
                // any other type is never checked.
                if ((prop.PropertyType == typeof(string)) && prop.IsDefined(typeof(MaxLengthAttribute), true))
                {
                    // When several MaxLengthAttribute instances apply, the first one returned is
                    // used.
                    var value = (prop.GetCustomAttributes(typeof(MaxLengthAttribute), true))[0] as MaxLengthAttribute;
                    var size = value.MaxLength;
                    _maxLength[objectType].Add(prop, size);
                }
            }
        }


        /// <summary>
        /// Fills the Caption Dictionary
        /// </summary>
        private void CaptionToDictionary(Type objectType)
        {
            if (_caches.captions.ContainsKey(objectType)) return;

            _caches.captions.Add(objectType, new Dictionary<PropertyInfo, string>());

            var props = NinjaDbPro.GetCachedProperties(objectType);
            foreach (MemberInfo prop in props)
            {
                if (prop.IsDefined(typeof(CaptionAttribute), true))
                {
                    var caption = (prop.GetCustomAttributes(typeof(CaptionAttribute), true))[0] as CaptionAttribute;
                    // Captions are stored per property and looked up later by FetchCaption to name
                    // the property in error messages.
                    _caches.captions[objectType].Add(prop as PropertyInfo, caption.Caption);
                }
            }
        }

        /// <summary>
        /// Fills the default values dictionary
        /// </summary>
        private void DefaultValuesFilter(Type objectType)
        {
            if (_caches.defaultValues.ContainsKey(objectType)) return;

            _caches.defaultValues.Add(objectType, new Dictionary<PropertyInfo, object>());

            var props = NinjaDbPro.GetCachedProperties(objectType);
            foreach (MemberInfo prop in props)
            {
                if (prop.IsDefined(typeof(DefaultValueAttribute), true))
                {
                    var defaultValue = (prop.GetCustomAttributes(typeof(DefaultValueAttribute), true))[0] as DefaultValueAttribute;
                    // The attribute's value is stored as given; its type may differ from the
                    // property's and is converted only when AssignAttributesToRecord applies it.
                    _caches.defaultValues[objectType].Add(prop as PropertyInfo, defaultValue.DefaultValue);
                }
            }
        }

        #endregion

        #region Attribute Validation

        /// <summary>
        /// Validates the required attribute.
        /// </summary>
        /// <param name="recordValue">The record value.</param>
        private string ValidateRequiredAttribute(Type objectType, object recordValue)
        {
            StringBuilder sb = new StringBuilder();

            var requiredList = _required[objectType];
            foreach (PropertyInfo prop in requiredList)
            {
                object value = prop.GetValue(recordValue, null);

                // For value types this is the zeroed value, so a required int holding 0 or a bool
                // holding false counts as missing, just like a null reference or an empty string.
                object defValue = TypeDefaultFactory(prop.PropertyType);

                //If the value of this column is the default value, or if the value is null
                if (value == null || value.Equals(defValue) || ((prop.PropertyType == typeof(string)) && string.IsNullOrEmpty(value.ToString())))
                {
                    // The format receives the property's caption first and the class name second.
                    sb.AppendFormat(Resources.REQUIREDVALIDATIONERROR,
                        FetchCaption(objectType, (prop as PropertyInfo)), FetchCaption(objectType));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the default value for a value type, or null if its a reference type
        /// </summary>
        private static object TypeDefaultFactory(Type type)
        {
            // Reference types have null as their default, which the callers compare against.
            if (!type.IsValueType)
            {
                return null;
            }

            // Activator.CreateInstance returns the zeroed value, such as 0 for int; for a Nullable
            // type it returns null.
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Validates the not null attribute.
        /// </summary>
        /// <param name="recordValue">The record value.</param>
        private string ValidateNotNullAttribute(Type objectType, object recordValue)
        {
            StringBuilder sb = new StringBuilder();

            var notNullList = _caches.notNullProperties[objectType];

            foreach (PropertyInfo prop in notNullList)
            {
                // Only null is reported here; empty strings and zero values are left to the
                // required check.
                if (prop.GetValue(recordValue, null) == null)
                {
                    sb.AppendFormat(Resources.NOTNULLVALIDATIONERROR,
                        FetchCaption(objectType, (prop as PropertyInfo)), FetchCaption(objectType));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Validates the max length attribute.
        /// </summary>
        /// <param name="recordValue">The record value.</param>
        private string ValidateMaxLengthAttribute(Type objectType, object recordValue)
        {
            StringBuilder sb = new StringBuilder();
            var maxLengthList = _maxLength[objectType];
            foreach (KeyValuePair<PropertyInfo, int> pair in maxLengthList)
            {
                object value = pair.Key.GetValue(recordValue, null);
                // Length is measured on ToString(), so with a limit of 10 the value "Hello World!"
                // (12 characters) is reported. A null value is never reported here.
                if (value != null && (value.ToString().Length > pair.Value))
                {
                    // The format receives the caption, the length limit, the class name and the
                    // offending value, in that order.
                    sb.AppendFormat(Resources.MAXLENTHVALIDATIONERROR, FetchCaption(objectType, pair.Key),
                    pair.Value, FetchCaption(objectType), value);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Retrieves the caption.  If not found the name is used.
        /// </summary>
        /// <param name="prop">The prop.</param>
        private string FetchCaption(Type objectType, PropertyInfo prop)
        {
            // Both lookups are needed because a type or a property may have no CaptionAttribute,
            // in which case the property name is used instead.
            if (_caches.captions.ContainsKey(objectType) && _caches.captions[objectType].ContainsKey(prop))
            {
                return _caches.captions[objectType][prop];
            }
            else
            {
                return prop.Name;
            }
        }

        /// <summary>
        /// Gets the display name of a class
        /// </summary>
        private string FetchCaption(Type objectType)
        {
            // A class's display name is always its bare type name; no caption attribute is read
            // for classes.
            return objectType.Name;
        }

        #endregion

        /// <summary>
        /// Limits for a column
        /// </summary>
        internal sealed class ColumnLimit
        {
            internal int maxLength;
            internal long lowerBound;
        }
    }
}
