using System;
using System.Globalization;
using System.Text;
namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Code to support the rest of the utility
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Compares the specified x.
        /// </summary>
        /// <typeparam name="TCustom">The type of the custom.</typeparam>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        public static bool Compare<TCustom>(TCustom x, TCustom y)
        {
           // Uses the default comparer for the type, so strings compare by value and null equals
           // null without calling a method on null.
           return System.Collections.Generic.EqualityComparer<TCustom>.Default.Equals(x, y);
        }

        /// <summary>
        /// Builds the unique index violation message.
        /// </summary>
        /// <param name="indexValue">The index value.</param>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="className">Name of the class.</param>
        /// <param name="indexName">Name of the index.</param>
        /// <returns></returns>
        public static string BuildUniqueIndexViolationMessage(object indexValue, Int64 primaryKey, string className, string indexName)
        {
            // Composite indexes pass their list of values here, while single-column indexes pass
            // one value. The check is on the exact type, so a subclass of List<object> gets the
            // single-value message.
            if(indexValue!=null && 
                (indexValue.GetType() == typeof(System.Collections.Generic.List<object>))){
                var sb = new StringBuilder();
                var value = (System.Collections.Generic.List<object>) indexValue;

                foreach (var item in value){
                    if (item == null)
                    {
                        // A null column adds nothing, but its separator still follows. For values
                        // 1, null, 2 the text is "1= = 2= ".
                        sb.Append(String.Empty);
                    }
                    else
                    {
                        sb.Append(item.ToString());
                    }
                    sb.Append("= ");
                }
                
                return String.Format("Error: Unique Index with Serialized Value = {0} and Primary Key = {1} in class {2} "
                     + "(defined as ninjaCollection.CreateUniqueObjectArrayIndex<MyClass>(\"{3}\")"
                     + " already has a value. Please check your input or your unique index definition/insert code",
                     sb, primaryKey, className, indexName);
            }

            // Also used for the serialized string that composite updates pass in, so that text
            // shows as a single value.
            return String.Format("Error: Unique Index with Value = {0} and Primary Key = {1} in class {2} "
                     + "(defined as ninjaCollection.CreateUniqueSingleColumnIndex<MyClass,int>(i => i.Value2))"
                     + " already has a value. Please check your input or your unique index definition/insert code",
                    indexValue, primaryKey, className, indexName);
           
        }

        /// <summary>
        /// Determines whether the specified type is nullable.
        /// </summary>
        /// <param name="t">The type.</param>
        /// <returns>
        /// 	<c>true</c> if the specified type is nullable; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsNullableType(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        /// <summary>
        /// Converts the specified object to convert.
        /// </summary>
        /// <param name="value">The object to convert.</param>
        /// <param name="valueType">Type of the value.</param>
        /// <param name="conversionType">Type the value should be converted to</param>
        /// <returns></returns>
        public static object ChangeType(object value, Type valueType, Type conversionType)
        {
            // A null value converts to null only when the target type is nullable. Otherwise the
            // null goes on to Convert.ChangeType.
            if (IsNullableType(conversionType))
            {
                if (value == null)
                {
                    return null;
                }
                conversionType = Nullable.GetUnderlyingType(conversionType);
            }

            // Handle cases where we would get an error
            if (IsNullableType(valueType))
            {
                var type = (Type)Nullable.GetUnderlyingType(valueType);
                // A nullable source is treated as its underlying type only for string targets or
                // int-to-enum. The later char and enum checks depend on this.
                if (conversionType == typeof(string) || (type.Equals(typeof(Int32)) && conversionType.IsEnum))
                {
                    valueType = type;
                }
            }
            if (valueType == typeof(char) && conversionType != typeof(string))
            {
                // A char is first widened to its numeric code, so converting 'A' to int gives 65.
                value = Convert.ToUInt16(value);
            }

            // A different primitive cannot become a char; this is rejected before trying. For
            // example an int converted to char throws InvalidCastException.
            if (valueType.IsPrimitive && conversionType == typeof(char) && valueType != conversionType)
            {
                ThrowInvalidOperation(valueType, conversionType, value);
            }

            object convertedValue = null;
            try
            {
                if (valueType == typeof(Int32) && conversionType.IsEnum)
                {
                    // An int becomes an enum through Enum.ToObject, which accepts numbers with no
                    // named member.
                    convertedValue = Enum.ToObject(conversionType, value);
                }
                else
                {
                    // Uses the current culture, so parsing a string such as "1,5" depends on the
                    // machine's culture settings.
                    convertedValue = Convert.ChangeType(value, conversionType, CultureInfo.CurrentCulture);
                }
                if (conversionType == typeof(float))
                {
                    // A double too large for float becomes infinity instead of failing, so it is
                    // rejected here. For example 1e300 converted to float throws.
                    if (Single.IsInfinity((Single)convertedValue))
                    {
                        ThrowInvalidOperation(valueType, conversionType, value);
                    }
                }
            }
            catch
            {
                // Any conversion failure, including the throw above, is reported as an
                // InvalidCastException naming both types and the value.
                ThrowInvalidOperation(valueType, conversionType, value);
            }

            return convertedValue;
        }

        /// <summary>
        /// Throws the invalid operation.
        /// </summary>
        /// <param name="valueType">Type of the value.</param>
        /// <param name="conversionType">Type of the conversion.</param>
        /// <param name="value">The value.</param>
        private static void ThrowInvalidOperation(Type valueType, Type conversionType, object value)
        {
            // If ToString throws, s stays as the empty string and the message still gets built.
            IConvertible s = String.Empty;
            try
            {
                if (value == null)
                {
                    s = "Null pointer exception";
                }
                else
                {
                    s = value.ToString();
                }

            }
            catch (Exception)
            {
                //Ignore any errors attempting to print out the value to the screen
            }

            throw new InvalidCastException(String.Format("Cannot convert type {0} to type {1} for value {2}", valueType, conversionType, (s as string)));
        }

    }
}
