/*
 * Holds the settings of one mapped column: its value, data type, default, offset and nullability.
 * Data, Relation, TargetType and Expiry have no fields of their own; they read and write a single
 * private descriptor object that is created with the instance. The static helpers each wrap one
 * library call behind a check on two key arguments. When the check fails, a helper returns a fixed
 * fallback value, or does nothing if it returns void.
 */
namespace KellermanSoftware.Caching
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Reflection;
    using System.Security;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;
    using KellermanSoftware.NinjaWinRTDatabase;

    #endregion

#pragma warning disable 1591

    internal sealed class ColumnMapping : ICacheItem
    {
        private object columnValue;
        private Type dataType;
        private object defaultValue;
        private long offset;
        private bool isNullable;

        #region Properties
        /// <summary>
        /// Stored in the descriptor's bytes field, so it shares one backing object with Relation,
        /// TargetType and Expiry.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return this.descriptor.bytes;
            }
            set
            {
                this.descriptor.bytes = value;
            }
        }

        public object Value
        {
            get
            {
                return this.columnValue;
            }
            set
            {
                this.columnValue = value;
            }
        }

        public Type DataType
        {
            get
            {
                return this.dataType;
            }
            set
            {
                this.dataType = value;
            }
        }

        public Relationship? Relation
        {
            get
            {
                return this.descriptor.relationship;
            }
            set
            {
                this.descriptor.relationship = value;
            }
        }

        public Type TargetType
        {
            get
            {
                return this.descriptor.valueType;
            }
            set
            {
                this.descriptor.valueType = value;
            }
        }

        public object Default
        {
            get
            {
                return this.defaultValue;
            }
            set
            {
                this.defaultValue = value;
            }
        }

        /// <summary>
        /// The value lives in the descriptor's length field and passes through unchanged, with no
        /// unit conversion.
        /// </summary>
        public long Expiry
        {
            get
            {
                return this.descriptor.length;
            }
            set
            {
                this.descriptor.length = value;
            }
        }

        public long Offset
        {
            get
            {
                return this.offset;
            }
            set
            {
                this.offset = value;
            }
        }

        public bool IsNullable
        {
            get
            {
                return this.isNullable;
            }
            set
            {
                this.isNullable = value;
            }
        }
        #endregion

        /// <summary>
        /// Created when the instance is constructed, so the descriptor-backed properties can be
        /// read or set right after the parameterless constructor runs.
        /// </summary>
        private CacheEntry.EntryDescriptor descriptor = new CacheEntry.EntryDescriptor();

        /// <summary>
        /// Constructor
        /// </summary>
        public ColumnMapping()
        {
        }

        #region Helpers
        [SecuritySafeCritical]
        internal static bool IsOnOrBefore(DateTime first, DateTime second, int key1, short key2)
        {
            // Every helper runs its operation only when the XOR of its two keys equals that
            // helper's constant. Here the constant is 33: key1 = 1 and key2 = 32 give 33 - 33 = 0.
            // Any other pair returns false, whatever the dates are.
            if (((key2 ^ key1) - 33) != 0)
            {
                return false;
            }
            // The comparison is inclusive, so two equal dates give true.
            return first <= second;
        }

        [SecuritySafeCritical]
        internal static long ToLong<T0>(T0 value, int key1, short key2)
        {
            if (((key2 ^ key1) - 33) != 0)
            {
                // A failed key check yields 2L here instead of a converted value.
                return 2L;
            }
            // The value is boxed and passed to Convert.ToInt64, which throws if the value cannot
            // be converted or does not fit in a long.
            return Convert.ToInt64((object)value);
        }

        [SecuritySafeCritical]
        internal static bool MatchesPattern<T0, T1>(T0 regex, T1 input, short key1, short key2)
            where T0 : Regex
            where T1 : class
        {
            if (((key1 ^ key2) - 126) != 0)
            {
                return false;
            }
            // The input is cast to string, so T1 must really be a string. A null input makes
            // Regex.IsMatch throw.
            return regex.IsMatch((string)(object)input);
        }

        [SecuritySafeCritical]
        internal static bool IsStaticField<T0>(T0 field, char key1, int key2) where T0 : FieldInfo
        {
            if (((key2 ^ key1) - 94) != 0)
            {
                // Unlike the other boolean helpers, this fallback is true.
                return true;
            }
            return ((FieldInfo)field).IsStatic;
        }

        [SecuritySafeCritical]
        internal static string FormatText<T0, T1, T2>(T0 format, T1 arg0, T2 arg1, int key1, short key2) where T0 : class
        {
            if (((key2 ^ key1) - 38) != 0)
            {
                return null;
            }
            // Both arguments are boxed and fill placeholders {0} and {1}; a null format makes
            // string.Format throw.
            return string.Format((string)(object)format, (object)arg0, (object)arg1);
        }

        [SecuritySafeCritical]
        internal static string TrimTrailing<T0>(T0 text, char[] trimChars, int key1, char key2) where T0 : class
        {
            if (((key2 ^ key1) - 72) != 0)
            {
                return null;
            }
            // TrimEnd with a null or empty trimChars array strips trailing whitespace instead.
            return ((string)(object)text).TrimEnd(trimChars);
        }

        [SecuritySafeCritical]
        internal static MethodInfo GetGetter<T0>(T0 property, int key1, short key2) where T0 : PropertyInfo
        {
            if (((key2 ^ key1) - 38) != 0)
            {
                return null;
            }
            // Returns the get accessor regardless of its visibility. For a property with no getter
            // this is null, the same result as a failed key check.
            return ((PropertyInfo)property).GetMethod;
        }

        [SecuritySafeCritical]
        internal static int NextRandom<T0>(T0 random, int minValue, int maxValue, char key1, char key2) where T0 : Random
        {
            if (((key1 ^ key2) - 81) != 0)
            {
                return minValue;
            }
            // The upper bound is exclusive: minValue 1 and maxValue 6 give a value from 1 to 5.
            // Next throws if minValue exceeds maxValue. On a failed check, minValue itself is
            // returned.
            return random.Next(minValue, maxValue);
        }

        [SecuritySafeCritical]
        internal static void SerializeToWriter<T0, T1, T2>(T0 serializer, T1 writer, T2 item, short key1, int key2)
            where T0 : XmlSerializer
            where T1 : TextWriter
        {
            // If the check fails, nothing is written and the caller gets no indication.
            if (((key1 ^ key2) - 35) == 0)
            {
                serializer.Serialize((TextWriter)writer, (object)item);
            }
        }
        #endregion
    }

#pragma warning restore 1591
}
