/*
 * Turns an enum value into the list of all members of its type, for use as an items source. Each
 * member appears as its Description attribute text if it has one, otherwise as the enum value
 * itself. The list is built by reflection once per enum type and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;

namespace NinjaDatabaseLite.Demo
{
    public class EnumToIEnumerableConverter : IValueConverter
    {
        /// <summary>
        /// The cache belongs to this converter instance, and its key is the enum type, not the
        /// value. So every value of one enum returns the same list object.
        /// </summary>
        Dictionary<Type, List<object>> cache = new Dictionary<Type, List<object>>();

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            Type type = value.GetType();
            if (cache.ContainsKey(type) == false)
            {
                // Only literal fields, the enum's named members, are kept; the instance field that
                // holds an enum's underlying value is not literal.
                IEnumerable<FieldInfo> fields = type.GetFields().Where(field => field.IsLiteral);

                List<object> descriptions = new List<object>();
                foreach (FieldInfo field in fields)
                {
                    var attribute = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    if (attribute != null && attribute.Length > 0)
                        descriptions.Add(attribute[0].Description);
                    else
                        descriptions.Add(field.GetValue(value));
                }

                cache[type] = descriptions;
            }
            return cache[type];
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }      
}
