/*
 * Describes a schema entry by full name, name, definition and create and update dates. FullName,
 * Name, Definition and UpdateDate are forwarded to a private entry object's Key, Text, Tag and
 * Stamp, while CreateDate has its own field. The static helpers cover enum conversion, reflective
 * field writes, array checks and setting an encryptor's key size, each behind a two-key check that
 * falls back to null, false or no action.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{
    #region Using Directives

    using System;
    using System.Reflection;
    using System.Security;
    #endregion

#pragma warning disable 1591
    #region SchemaClass
    public sealed class SchemaClass
    {
        private DateTime createDate;
        #region Properties
        public string FullName
        {
            get
            {
                return entry.Key;
            }
            set
            {
                entry.Key = value;
            }
        }
        public string Name
        {
            get
            {
                return entry.Text;
            }
            set
            {
                entry.Text = value;
            }
        }
        public string Definition
        {
            get
            {
                return entry.Tag;
            }
            set
            {
                entry.Tag = value;
            }
        }
        public DateTime CreateDate
        {
            get
            {
                return createDate;
            }
            set
            {
                createDate = value;
            }
        }
        public DateTime UpdateDate
        {
            get
            {
                return entry.Stamp;
            }
            set
            {
                entry.Stamp = value;
            }
        }
        #endregion
        /// <summary>
        /// Created with each instance, so the forwarding properties work right after construction.
        /// </summary>
        private KellermanSoftware.Caching.MemoryStorageStream.EntryInfo entry = new KellermanSoftware.Caching.MemoryStorageStream.EntryInfo();
        public SchemaClass()
        {
        }
        [SecuritySafeCritical]
        internal static object ToEnumValue<T0, T1>(T0 enumType, T1 value, char key1, int key2)
            where T0 : Type
        {
            if (((key1 ^ key2) - 124) != 0)
            {
                return null;
            }
            // Enum.ToObject throws if enumType is not an enum or the value is not of an integral
            // type.
            return Enum.ToObject((Type)enumType, (object)value);
        }
        [SecuritySafeCritical]
        internal static void SetFieldValue<T0, T1, T2>(T1 field, T2 target, T0 value, char key1, short key2)
            where T1 : FieldInfo
        {
            // On a failed check the field is left as it is; for a static field, SetValue ignores
            // the target.
            if (((key1 ^ key2) - 90) == 0)
            {
                ((FieldInfo)field).SetValue((object)target, (object)value);
            }
        }
        [SecuritySafeCritical]
        internal static bool IsArrayType<T0>(T0 type, char key1, char key2)
            where T0 : Type
        {
            if (((key1 ^ key2) - 16) != 0)
            {
                return false;
            }
            // Only true array types count; types that merely implement collection interfaces give
            // false.
            return ((Type)type).IsArray;
        }
        [SecuritySafeCritical]
        internal static void SetKeySize(KellermanSoftware.SerializationWinRT.Encryptor encryptor, uint keySize, short key1, char key2)
        {
            // The key size is assigned only when the check passes; otherwise the encryptor keeps
            // its current setting.
            if (((key1 ^ key2) - 42) == 0)
            {
                encryptor.KeySize = keySize;
            }
        }
    }

#pragma warning restore 1591
    #endregion
}
