/*
 * Turns one property value of an object into the HTML text shown in a report cell.
 * GetFormattedPropertyValue finds the column's property, reads it by reflection, returns the
 * configured null text for null and unwraps Nullable types. ConvertTypeValueToString then picks a
 * path by type: booleans map to configured words, dates and formatted or decimal values get
 * culture-aware formatting, and all other values are HTML-encoded with URLs and email addresses
 * wrapped in anchors. Culture, texts, formats and link styles all come from the GenParms given at
 * construction.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Runtime;
using System.Net;
using System.Text.RegularExpressions;
using KellermanSoftware.HTMLReports;

namespace KellermanSoftware.HtmlReports
{
    internal class TypeLogic
    {
        /// <summary>
        /// Matches "http" or "HTTP", an optional "s", a colon, then everything up to whitespace or
        /// a quote; mixed case such as "Http" is not matched.
        /// </summary>
        private static Regex _httpRegex = new Regex(@"((http)|(HTTP))[sS]?\:[^\s" + "\"\']+", RegexOptions.Compiled);
        private static Regex _emailRegex = new Regex(@"((([!#$%&'*+\-/=?^_`{|}~\w])|([!#$%&'*+\-/=?^_`{|}~\w][!#$%&'*+\-/=?^_`{|}~\.\w]{0,}[!#$%&'*+\-/=?^_`{|}~\w]))[@]\w+([-.]\w+)*\.\w+([-.]\w+)*)", RegexOptions.Compiled);

        /// <summary>
        /// Set once in the constructor; Settings supplies link styles and Config supplies culture,
        /// replacement texts and default formats.
        /// </summary>
        private GenParms _parms;

        public TypeLogic(GenParms parms)
        {
            _parms = parms;
        }

        private string TurnHttpIntoHref(string text, bool normalRow)
        {
            if (text.Contains("http"))
            {
                var hrefType = normalRow ? _parms.Settings.HrefStyle : _parms.Settings.HrefAltStyle;
                text = _httpRegex.Replace(text, item => @"<a " + hrefType + " href=" + "\"" + item.Value + "\">" + item.Value + "</a>");
            }

            return text;
        }

        /// <summary>
        /// Decide what is the type.  DateTime? should actually return DateTime
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Type ResolveType(Type type)
        {
            // Only Nullable<T> is unwrapped, e.g. int? becomes int; other generic types such as
            // List<int> are returned unchanged.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = Nullable.GetUnderlyingType(type);
            }

            return type;
        }

        /// <summary>
        /// Each branch unboxes to the exact type, so the boxed value must have that runtime type.
        /// Types outside these nine ignore numberFormat and are HTML-encoded instead.
        /// </summary>
        private string GetFormattedNumber(Type type, object propertyValue, string numberFormat)
        {
            if (type == typeof(short))
            {
                return ((short)propertyValue).ToString(numberFormat, _parms.Config.DefaultCultureInfo);
            }

            if (type == typeof(int))
            {
                return ((int)propertyValue).ToString(numberFormat, _parms.Config.DefaultCultureInfo);
            }

            if (type == typeof(long))
            {
                return ((long)propertyValue).ToString(numberFormat, _parms.Config.DefaultCultureInfo);
            }

            if (type == typeof(ushort))
            {
                return ((ushort)propertyValue).ToString(numberFormat, _parms.Config.DefaultCultureInfo);
            }

            if (type == typeof(uint))
            {
                return ((uint)propertyValue).ToString(numberFormat, _parms.Config.DefaultCultureInfo);
            }

            if (type == typeof(ulong))
            {
                return ((ulong)propertyValue).ToString(numberFormat, _parms.Config.DefaultCultureInfo);
            }

            if (type == typeof(float))
            {
                return ((float)propertyValue).ToString(numberFormat, _parms.Config.DefaultCultureInfo);
            }

            if (type == typeof(double))
            {
                return ((double)propertyValue).ToString(numberFormat, _parms.Config.DefaultCultureInfo);
            }

            if (type == typeof(decimal))
            {
                return ((decimal)propertyValue).ToString(numberFormat, _parms.Config.DefaultCultureInfo);
            }

            return WebUtility.HtmlEncode(Convert.ToString(propertyValue, _parms.Config.DefaultCultureInfo));
        }

        public string GetFormattedPropertyValue<T>(T item, PropertyInfo[] properties, HtmlColumn column, bool normalRow)
        {
            // Names are compared case-sensitively, and the first match wins.
            var pi = properties.FirstOrDefault(o => o.Name == column.PropertyName);
            if (pi == null)
            {
                throw new ArgumentException($"PropertyName not found {column.PropertyName} for object of type {typeof(T)}{column.PropertyName}");
            }

            object propertyValue = pi.GetValue(item, null);

            //Handle null values
            if (propertyValue == null)
            {
                // The null check runs before type resolution, so a null int? also yields NullText.
                return _parms.Config.NullText;
            }

            // The declared type decides formatting, so a property declared as object that holds an
            // int takes the string path.
            Type type = ResolveType(pi.PropertyType);

            return ConvertTypeValueToString(type, propertyValue, column, normalRow);
        }

        public string ConvertTypeValueToString(Type type, object value, HtmlColumn column, bool normalRow)
        {
            // Bool and DateTime are checked before FormatString, so a format on a bool column is
            // ignored. A format on a string column goes through GetFormattedNumber's fallback,
            // which encodes the text and adds no links.
            if (type == typeof(bool))
            {
                return GetFormattedBoolean(value);
            }

            if (type == typeof(DateTime))
            {
                return GetFormattedDateTime(column, value);
            }

            if (!string.IsNullOrEmpty(column.FormatString))
            {
                return GetFormattedNumber(type, value, column.FormatString);
            }

            // Decimals without a column format use the configured default; other numbers without
            // one fall through to plain string conversion.
            if (type == typeof(decimal))
            {
                return GetFormattedNumber(type, value, _parms.Config.DefaultDecimalFormat);
            }

            //Encode string values so HTML can be displayed without code injection issues
            string prop = WebUtility.HtmlEncode((string)ConvertLogic.ChangeType(value, typeof(string), _parms.Config.DefaultCultureInfo));
            // Links are added after encoding, so the anchor markup they insert is not escaped.
            prop = TurnHttpIntoHref(prop, normalRow);
            prop = TurnEmailIntoMailTo(prop, normalRow);
            return prop;
        }

        private string TurnEmailIntoMailTo(string text, bool normalRow)
        {
            if (text.Contains(@"@"))
            {
                var hrefType = normalRow ? _parms.Settings.HrefStyle : _parms.Settings.HrefAltStyle;
                text = _emailRegex.Replace(text, item => @"<a " + hrefType + " href=" + "\"mailto:" + item.Value + "\">" + item.Value + "</a>");
            }

            return text;
        }

        private string GetFormattedDateTime(HtmlColumn column, object propertyValue)
        {
            //Do not show 1/1/0001 12:00:00 AM
            if ((DateTime)propertyValue == DateTime.MinValue)
            {
                return _parms.Config.MinValueDateText;
            }

            //If a custom format string for this column as specified
            if (!string.IsNullOrEmpty(column.FormatString))
            {
                // A column format takes precedence over the configured DateTimeFormat.
                return ((DateTime)propertyValue).ToString(column.FormatString, _parms.Config.DefaultCultureInfo);
            }

            //Use the default format string in the config for dates
            return ((DateTime)propertyValue).ToString(_parms.Config.DateTimeFormat, _parms.Config.DefaultCultureInfo);
        }

        private string GetFormattedBoolean(object propertyValue)
        {
            // The value must be a non-null boxed bool; GetFormattedPropertyValue guarantees this,
            // but direct callers of ConvertTypeValueToString must ensure it themselves.
            if ((bool)propertyValue)
            {
                return _parms.Config.TrueText;
            }
            else
            {
                return _parms.Config.FalseText;
            }
        }
    }
}
