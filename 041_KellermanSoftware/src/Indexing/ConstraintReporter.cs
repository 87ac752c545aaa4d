using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.NinjaDatabasePro.Constraint;

namespace Indexing
{
    /// <summary>
    /// Checks a record against its constraint attributes before it is saved. A new record (key 0
    /// or below) first gets its [DefaultValue]s; the report then lists every [NotNull], [MaxLength]
    /// and [Required] property that fails, one line each, named by its [Caption] if it has one.
    /// An empty report means the record is valid.
    /// </summary>
    internal sealed class ConstraintReporter
    {
        private readonly Dictionary<Type, Dictionary<PropertyInfo, string>> captions = new Dictionary<Type, Dictionary<PropertyInfo, string>>();
        private readonly Dictionary<Type, Dictionary<PropertyInfo, object>> defaultValues = new Dictionary<Type, Dictionary<PropertyInfo, object>>();
        private readonly Dictionary<Type, List<PropertyInfo>> notNull = new Dictionary<Type, List<PropertyInfo>>();
        private readonly Dictionary<Type, Dictionary<PropertyInfo, int>> maxLength = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
        private readonly Dictionary<Type, List<PropertyInfo>> required = new Dictionary<Type, List<PropertyInfo>>();

        public object BuildReport(Type objectType, object recordValue)
        {
            FillAttributes(objectType);
            AssignDefaultValues(objectType, recordValue);

            var sb = new StringBuilder();
            sb.Append(ValidateNotNull(objectType, recordValue));
            sb.Append(ValidateMaxLength(objectType, recordValue));
            sb.Append(ValidateRequired(objectType, recordValue));
            return sb.ToString();
        }

        private void AssignDefaultValues(Type objectType, object recordValue)
        {
            PropertyInfo primaryKey = NinjaDbPro.GetPrimaryKeyProperty(objectType);

            if (Convert.ToInt64(primaryKey.GetValue(recordValue, null)) > 0)
                return;

            foreach (var pair in defaultValues[objectType])
            {
                object value = pair.Value;

                if (value != null && value.GetType() != pair.Key.PropertyType)
                    value = Common.ChangeType(value, value.GetType(), pair.Key.PropertyType);

                pair.Key.SetValue(recordValue, value, null);
            }
        }

        private void FillAttributes(Type objectType)
        {
            if (required.ContainsKey(objectType))
                return;

            captions.Add(objectType, new Dictionary<PropertyInfo, string>());
            defaultValues.Add(objectType, new Dictionary<PropertyInfo, object>());
            notNull.Add(objectType, new List<PropertyInfo>());
            maxLength.Add(objectType, new Dictionary<PropertyInfo, int>());
            required.Add(objectType, new List<PropertyInfo>());

            foreach (PropertyInfo prop in NinjaDbPro.GetCachedProperties(objectType))
            {
                if (prop.IsDefined(typeof(CaptionAttribute), true))
                    captions[objectType].Add(prop, ((CaptionAttribute)prop.GetCustomAttributes(typeof(CaptionAttribute), true)[0]).Caption);

                if (prop.IsDefined(typeof(DefaultValueAttribute), true))
                    defaultValues[objectType].Add(prop, ((DefaultValueAttribute)prop.GetCustomAttributes(typeof(DefaultValueAttribute), true)[0]).DefaultValue);

                if (prop.IsDefined(typeof(NotNullAttribute), true))
                    notNull[objectType].Add(prop);

                if (prop.PropertyType == typeof(string) && prop.IsDefined(typeof(MaxLengthAttribute), true))
                    maxLength[objectType].Add(prop, ((MaxLengthAttribute)prop.GetCustomAttributes(typeof(MaxLengthAttribute), true)[0]).MaxLength);

                if (prop.IsDefined(typeof(RequiredAttribute), true))
                    required[objectType].Add(prop);
            }
        }

        private string ValidateRequired(Type objectType, object recordValue)
        {
            var sb = new StringBuilder();

            foreach (PropertyInfo prop in required[objectType])
            {
                object value = prop.GetValue(recordValue, null);
                object defaultValue = prop.PropertyType.IsValueType ? Activator.CreateInstance(prop.PropertyType) : null;

                if (value == null || value.Equals(defaultValue) || (prop.PropertyType == typeof(string) && string.IsNullOrEmpty(value.ToString())))
                {
                    sb.AppendFormat("{0} ({1}) is a Required property, it is null or a default value{2}",
                        GetCaption(objectType, prop), objectType.Name, Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        private string ValidateNotNull(Type objectType, object recordValue)
        {
            var sb = new StringBuilder();

            foreach (PropertyInfo prop in notNull[objectType])
            {
                if (prop.GetValue(recordValue, null) == null)
                {
                    sb.AppendFormat("{0} ({1}) does not allow NULL values{2}",
                        GetCaption(objectType, prop), objectType.Name, Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        private string ValidateMaxLength(Type objectType, object recordValue)
        {
            var sb = new StringBuilder();

            foreach (KeyValuePair<PropertyInfo, int> pair in maxLength[objectType])
            {
                object value = pair.Key.GetValue(recordValue, null);

                if (value != null && value.ToString().Length > pair.Value)
                {
                    sb.AppendFormat("{0} ({1}) is longer than allowed {2}, the value was {3}{4}",
                        GetCaption(objectType, pair.Key), objectType.Name, pair.Value, value, Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        private string GetCaption(Type objectType, PropertyInfo prop)
        {
            string caption;
            return captions[objectType].TryGetValue(prop, out caption) ? caption : prop.Name;
        }
    }
}
