/*
 * Checks an entity object against constraints declared by attributes on its properties before it
 * is saved, and returns all failures as one concatenated message string that is empty when the
 * object passes. Validate drives the flow. It builds the per-type reflection caches on first use
 * of each type, fills defaults into new records, then runs the not-null, max-length and required
 * checks in that order. The caches live in instance dictionaries keyed by entity type, and
 * captions and maximum lengths are held in a ColumnCache. Because of this, one validator instance
 * reuses its reflection work across calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaDatabasePro.Constraint;

namespace Caching
{
    /// <summary>
    /// Validates table data for constraints
    /// </summary>
    sealed class ConstraintValidator
    {
        /// <summary>
        /// Per entity type, maps each property carrying DefaultValueAttribute to that attribute's
        /// value; InitializeDefaultCache fills it once per type.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<PropertyInfo, object>> defaultValues;
        /// <summary>
        /// Per entity type, lists the properties marked NotNull; an empty list means the type was
        /// scanned and has none.
        /// </summary>
        private readonly Dictionary<Type, List<PropertyInfo>> notNullProperties;
        /// <summary>
        /// Per entity type, lists the properties marked Required, built the same way as the
        /// not-null list.
        /// </summary>
        private readonly Dictionary<Type, List<PropertyInfo>> requiredProperties;
        /// <summary>
        /// Holds two per-type maps: ColumnNames maps properties to captions, and ColumnIndexes here
        /// stores each string property's maximum length.
        /// </summary>
        private TortaliaSoftware.NinjaDatabasePro.MemoryDatabase.ColumnCache columnCache;

        /// <summary>
        /// Validates records before inserting or updating
        /// </summary>
        public string Validate(Type c, object x)
        {
            // The caches must exist before the checks below, which index the dictionaries by type
            // directly and would throw KeyNotFoundException for an unscanned type.
            InitializeCaches(c);

            // Defaults go in before any check so that a default can satisfy a NotNull or Required
            // rule; this writes into x itself.
            ApplyDefaults(c, x);
            
            StringBuilder y = new StringBuilder();
            
            y.Append(ValidateNotNull(c, x));

            y.Append(ValidateMaxLength(c, x));

            y.Append(ValidateRequired(c, x));

            // Each check returns an empty string when it passes, so an empty result means the
            // record is valid.
            return y.ToString();
        }

        /// <summary>
        /// Will apply default defaults
        /// Inserting a new record
        /// </summary>
        private void ApplyDefaults(Type c, object x)
        {
            // Defaults are applied only to new records, and they overwrite whatever the property
            // holds, including values the caller set.
            if (this.IsNewRecord(c, x) == true)
            {
                var defaults = defaultValues[c];

                foreach (KeyValuePair<PropertyInfo, object> pair in defaults)
                {
                    // A value that already has the property's exact type is set directly;
                    // otherwise it is converted, e.g. a DefaultValue(0) int for a long property
                    // goes through Common.ChangeType.
                    if (pair.Value.GetType() == pair.Key.PropertyType)
                    {
                        pair.Key.SetValue(x, pair.Value, null);
                    }
                    else
                    {
                        pair.Key.SetValue(x, Common.ChangeType(pair.Value, 
                         pair.Value.GetType(), pair.Key.PropertyType), null);
                    }
                }
            }           
        }

        /// <summary>
        /// Is the row new or is it being updated
        /// </summary>
        private bool IsNewRecord(Type c, object x)
        {
            PropertyInfo primaryKey = NinjaDbPro.GetPrimaryKey(c);
            // Convert.ToInt64 turns a null key into 0, so a null key also counts as new.
            long keyValue = Convert.ToInt64(primaryKey.GetValue(x, null));
            // A key of zero or below marks a row not yet inserted, e.g. 0 or -1 gives true and 42
            // gives false.
            return (keyValue <= 0);
        }

        /// <summary>
        /// After its first run for a type, each initializer below returns at once, so calling all
        /// five on every Validate repeats no reflection.
        /// </summary>
        private void InitializeCaches(Type c)
        {
            InitializeCaptionCache(c);
            InitializeDefaultCache(c);
            InitializeNotNullCache(c);
            InitializeMaxLengthCache(c);
            InitializeRequiredCache(c);
        }

        /// <summary>
        /// Initializes the RequiredAttribute cache
        /// </summary>
        private void InitializeRequiredCache(Type c)
        {
            if (requiredProperties.ContainsKey(c) == true)
            {
                return;
            }

            // The entry is added before scanning, so a type with no Required properties is still
            // recorded and is not rescanned.
            requiredProperties.Add(c, new List<PropertyInfo>());

            var properties = NinjaDbPro.GetCachedProperties(c);            

            foreach (PropertyInfo property in properties)
            {
                if (property.IsDefined(typeof(RequiredAttribute), true) == true)
                {
                    requiredProperties[c].Add(property);
                }
            }
        }

        /// <summary>
        /// Initializes the NotNullAttribute cache
        /// </summary>
        private void InitializeNotNullCache(Type c)
        {
            if (notNullProperties.ContainsKey(c) == true)
            {
                return;
            }

            notNullProperties.Add(c, new List<PropertyInfo>());

            var properties = NinjaDbPro.GetCachedProperties(c);

            foreach (PropertyInfo property in properties)
            {
                if (property.IsDefined(typeof(NotNullAttribute), true) == true)
                {
                    notNullProperties[c].Add(property);
                }
            }
        }

        /// <summary>
        /// Initializes the MaxLengthAttribute cache
        /// </summary>
        private void InitializeMaxLengthCache(Type c)
        {
            if (columnCache.ColumnIndexes.ContainsKey(c) == true)
            {
                return;
            }

            columnCache.ColumnIndexes.Add(c, new Dictionary<PropertyInfo, int>());

            var properties = NinjaDbPro.GetCachedProperties(c);

            foreach (PropertyInfo property in properties)
            {
                // Only string properties get a length limit; a MaxLength on a property of any
                // other type is ignored.
                if (property.PropertyType == typeof(string) &&
                    property.IsDefined(typeof(MaxLengthAttribute), true) == true)
                {
                    // The cached value is the limit itself, e.g. MaxLength(50) stores 50 for that
                    // property.
                    int i = ((MaxLengthAttribute[])(property.GetCustomAttributes
                     (typeof(MaxLengthAttribute), true)))[0].MaxLength;

                    columnCache.ColumnIndexes[c].Add(property, i);
                }
            }
        }

        /// <summary>
        /// Initializes the DefaultAttribute cache
        /// </summary>
        private void InitializeDefaultCache(Type c)
        {
            if (defaultValues.ContainsKey(c) == true)
            {
                return;
            }

            defaultValues.Add(c, new Dictionary<PropertyInfo, object>());

            var properties = NinjaDbPro.GetCachedProperties(c);

            foreach (PropertyInfo property in properties)
            {
                if (property.IsDefined(typeof(DefaultValueAttribute),
                 true) == true)
                {
                    // The default is stored as declared and may differ in type from the property;
                    // ApplyDefaults converts it when it is applied.
                    object o = ((DefaultValueAttribute[])
                     (property.GetCustomAttributes
                     (typeof(DefaultValueAttribute), true)))[0].DefaultValue;

                    defaultValues[c].Add(property, o);
                }
            }
        }

        /// <summary>
        /// Makes sure the object has a value for every required property
        /// </summary>
        private string ValidateRequired(Type c, object x)
        {
            StringBuilder y = new StringBuilder();

            var properties = requiredProperties[c];

            foreach (PropertyInfo property in properties)
            {
                object t = property.GetValue(x, null);
                // For a value type this is its zero value, so an int of 0, a bool of false or a
                // DateTime of MinValue counts as missing.
                object t2 = GetDefaultValue(property.PropertyType);

                // A value fails if it is null, equals its type's zero value, or is an empty
                // string; a whitespace-only string passes.
                if (t == null || 
                    t.Equals(t2) == true || 
                    (property.PropertyType == typeof(string) && 
                    string.IsNullOrEmpty(t.ToString()) == true))
                {
                    // The message format comes from a lookup call and is filled with the caption
                    // and the table name.
                    y.AppendFormat(IsolatedStorageDatabase.Ⴗ
                        ('H', 0, 0x6E312CAE, null),
                     GetCaption(c, property), 
                     GetTableName(c));
                }
            }

            return y.ToString();
        }

        /// <summary>
        /// Returns null for reference types; for a nullable value type Activator.CreateInstance
        /// also yields null, so only a null value fails for those.
        /// </summary>
        private static object GetDefaultValue(Type c)
        {
            if (c.IsValueType == false)
            {
                return null;
            }

            return Activator.CreateInstance(c);
        }

        /// <summary>
        /// Makes sure the object does not have a NULL value where them
        /// column does not allow NULL
        /// </summary>
        private string ValidateNotNull(Type c, object x)
        {
            StringBuilder y = new StringBuilder();

            List<PropertyInfo> z = notNullProperties[c];

            foreach (PropertyInfo property in z)
            {
                // Only null fails here; an empty string passes this check and is left to
                // ValidateRequired.
                if (property.GetValue(x, null) == null)
                {
                    y.AppendFormat(IgnoreColumnAttribute.DecodeTypeName(c, 0x2B09C20D, 
                     0x00000001), GetCaption(c, property), GetTableName(c));
                }
            }

            return y.ToString();
        }

        /// <summary>
        /// See if the field exeeds the MaximLength attribute
        /// </summary>
        private string ValidateMaxLength(Type c, object x)
        {
            StringBuilder y = new StringBuilder();

            var z = columnCache.ColumnIndexes[c];

            foreach (KeyValuePair<PropertyInfo, int> pair in z)
            {
                object o = pair.Key.GetValue(x, null);

                // Length is measured on ToString, e.g. with a limit of 10 an 11-character value
                // adds one message carrying the caption, the limit, the table name and the value.
                if (o != null && o.ToString().Length > pair.Value)
                {
                    y.AppendFormat(IgnoreColumnAttribute.DecodeTypeName(c, 0x2B09C2C2, 
                     0x00000003), GetCaption(c, pair.Key), 
                     pair.Value, GetTableName(c), o);
                }
            }

            return y.ToString();
        }

        /// <summary>
        /// Initializes the CaptionAttribute cache
        /// </summary>
        private void InitializeCaptionCache(Type c)
        {
            // Captions are optional; a property without one is left out of the map, and GetCaption
            // then falls back to the property name.
            if (columnCache.ColumnNames.ContainsKey(c) == true)
            {
                return;
            }

            columnCache.ColumnNames.Add(c, new Dictionary<PropertyInfo, string>());

            var properties = NinjaDbPro.GetCachedProperties(c);

            foreach (PropertyInfo property in properties)
            {
                if (property.IsDefined(typeof(CaptionAttribute), true) == true)
                {
                    string o = ((CaptionAttribute[])
                     (property.GetCustomAttributes
                     (typeof(CaptionAttribute), true)))[0].Caption;

                    columnCache.ColumnNames[c].Add(property, o);
                }
            }
        }

        /// <summary>
        /// Gets the caption for the property if it exists
        /// If not, returns the property name
        /// </summary>
        private string GetCaption(Type c, PropertyInfo x)
        {
            if (columnCache.ColumnNames.ContainsKey(c) == true)
            {
                if (columnCache.ColumnNames[c].ContainsKey(x) == true)
                {
                    return columnCache.ColumnNames[c][x];
                }
            }

            return x.Name;
        }

        private string GetTableName(Type c)
        {
            // Uses the short class name without its namespace, so messages name the table after
            // the entity class.
            return c.Name;
        }


        /// <summary>
        /// Creates empty dictionaries for every cache; the Initialize methods assume these are
        /// non-null.
        /// </summary>
        public ConstraintValidator()
        {
            columnCache = new TortaliaSoftware.NinjaDatabasePro.MemoryDatabase.ColumnCache();
            object c = new 
             Dictionary<Type, 
             Dictionary<PropertyInfo, string>>();

            columnCache.ColumnNames = c as 
             Dictionary<Type, Dictionary<PropertyInfo, string>>;
            
            this.defaultValues = new Dictionary<Type, Dictionary<PropertyInfo, object>>();
            this.notNullProperties = new Dictionary<Type, List<PropertyInfo>>();
            
            object x = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
            columnCache.ColumnIndexes = x as Dictionary<Type, Dictionary<PropertyInfo, int>>;

            requiredProperties = new Dictionary<Type, List<PropertyInfo>>();
        }

        internal sealed class ValueBox
        {
            internal long Value;

            internal ValueBox()
            {
            }
        }
    }
}
