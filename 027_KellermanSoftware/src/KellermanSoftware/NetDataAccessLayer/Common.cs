/*
 * Builds SQL fragments from parameter dictionaries and caller text, and converts database values
 * and DbTypes to CLR types. CleanParameters adds the provider's prefix to each key, and
 * ParametersToWhereClause strips it off again to get column names, so both must be given the same
 * prefix. The clause helpers add a missing keyword and pass empty input through as an empty
 * string. ChangeType and GetClrTypeForDbType have no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Helpers shared by the CRUD classes and the providers.
    /// </summary>
    internal static class Common
    {
        /// <summary>A copy of the parameters whose every name starts with the prefix.</summary>
        public static Dictionary<string, object> CleanParameters(Dictionary<string, object> parameters, string parameterPrefix)
        {
            var result = new Dictionary<string, object>();
            // A null dictionary gives an empty one, never null.
            if (parameters == null)
                return result;
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                string name = pair.Key;
                // The prefix is added only when missing: with "@", "Id" becomes "@Id" and "@Name"
                // stays. Keys "Id" and "@Id" both land on "@Id", and whichever is enumerated last
                // wins.
                if (!string.IsNullOrEmpty(parameterPrefix) && !name.StartsWith(parameterPrefix))
                    name = parameterPrefix + name;
                result[name] = pair.Value;
            }
            return result;
        }

        /// <summary>WHERE a = @a AND b = @b for each parameter; a null value gives IS NULL.</summary>
        public static string ParametersToWhereClause(IDatabaseProvider provider, Dictionary<string, object> parameters)
        {
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                string name = pair.Key;
                // The prefix is removed so the key can be used as the column name.
                if (!string.IsNullOrEmpty(provider.ParameterPrefix) && name.StartsWith(provider.ParameterPrefix))
                    name = name.Substring(provider.ParameterPrefix.Length);
                // The first pair opens with WHERE and the rest join with AND on new lines, so an
                // empty dictionary gives an empty string.
                sb.Append(sb.Length == 0 ? "WHERE " : "\r\nAND ");
                // A null or DBNull value becomes IS NULL and references no parameter.
                if (pair.Value == null || pair.Value == DBNull.Value)
                    sb.AppendFormat("{0} IS NULL", provider.Wrap(name));
                else
                    sb.AppendFormat("{0} = {1}{2}", provider.Wrap(name), provider.ParameterPrefix, name.Replace(" ", string.Empty));
            }
            return sb.ToString();
        }

        /// <summary>The where clause with WHERE in front unless it has it; empty for none.</summary>
        public static string WhereClause(string whereClause)
        {
            if (string.IsNullOrEmpty(whereClause))
                return string.Empty;
            // The check ignores case and leading spaces, but the original text is returned, so "
            // where x = 1" comes back unchanged.
            return whereClause.TrimStart().StartsWith("WHERE", StringComparison.OrdinalIgnoreCase) ? whereClause : "WHERE " + whereClause;
        }

        /// <summary>The order with ORDER BY in front unless it has it; empty for none.</summary>
        public static string OrderByClause(string orderBy)
        {
            if (string.IsNullOrEmpty(orderBy))
                return string.Empty;
            return orderBy.TrimStart().StartsWith("ORDER BY", StringComparison.OrdinalIgnoreCase) ? orderBy : "ORDER BY " + orderBy;
        }

        /// <summary>Converts a database value to a property type (nullables, enums, Guid, bool, TimeSpan).</summary>
        public static object ChangeType(object value, Type fromType, Type toType)
        {
            // Null and DBNull both give null, even when the target type is not nullable.
            if (value == null || value == DBNull.Value)
                return null;
            // Nullable targets are unwrapped, so a boxed int read for an int? property is returned
            // as it is.
            Type target = Nullable.GetUnderlyingType(toType) ?? toType;
            if (target.IsAssignableFrom(fromType))
                return value;
            if (target.IsEnum)
            {
                if (value is string)
                    return Enum.Parse(target, (string)value, true);
                // Numbers are first converted to the enum's underlying type: a long 2 for an
                // int-based enum becomes int 2, then the enum member with value 2.
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target)));
            }
            if (target == typeof(Guid))
                return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            if (target == typeof(TimeSpan))
                return value is DateTime ? ((DateTime)value).TimeOfDay : TimeSpan.Parse(value.ToString());
            if (target == typeof(bool) && value is string)
            {
                string text = ((string)value).Trim();
                // Only "1", "true" or "Y" (ignoring case) give true; any other text gives false
                // and does not throw.
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("Y", StringComparison.OrdinalIgnoreCase);
            }
            if (target == typeof(DateTime) && value is string)
                return DateTime.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
            if (target == typeof(char) && value is string)
                return ((string)value).Length > 0 ? ((string)value)[0] : '\0';
            if (target == typeof(string))
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            // The invariant culture makes the text "1.5" convert the same way whatever the
            // thread's culture is.
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The CLR type a column of a DbType is read into.</summary>
        public static Type GetClrTypeForDbType(DbType dbType, bool allowDbNull = false)
        {
            Type type;
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                case DbType.String:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    // String and binary types return here, before the Nullable wrapping, because
                    // Nullable<> takes only value types.
                    return typeof(string);
                case DbType.Binary:
                    return typeof(byte[]);
                case DbType.Boolean: type = typeof(bool); break;
                case DbType.Byte: type = typeof(byte); break;
                case DbType.SByte: type = typeof(sbyte); break;
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.VarNumeric: type = typeof(decimal); break;
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2: type = typeof(DateTime); break;
                case DbType.DateTimeOffset: type = typeof(DateTimeOffset); break;
                case DbType.Time: type = typeof(TimeSpan); break;
                case DbType.Double: type = typeof(double); break;
                case DbType.Single: type = typeof(float); break;
                case DbType.Guid: type = typeof(Guid); break;
                case DbType.Int16: type = typeof(short); break;
                case DbType.Int32: type = typeof(int); break;
                case DbType.Int64: type = typeof(long); break;
                case DbType.UInt16: type = typeof(ushort); break;
                case DbType.UInt32: type = typeof(uint); break;
                case DbType.UInt64: type = typeof(ulong); break;
                // Unknown DbTypes give object and are never wrapped.
                default: return typeof(object);
            }
            // For example, Int32 with allowDbNull gives int?, and without it gives int.
            return allowDbNull ? typeof(Nullable<>).MakeGenericType(type) : type;
        }
    }
}
