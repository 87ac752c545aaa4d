/*
 * Field describes one table column: FieldType stores a Type directly, while Name keeps no string
 * itself and reads and writes Caption on a CaptionHolder. It also nests GetTypeName, a gated
 * wrapper around Type.FullName, and DatabaseState, a bag of public fields grouping a table's
 * storage, streams, schema, encryption, triggers, index and offset maps, key records and status
 * flags.
 */
using System;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Indicates type information for a table
    /// </summary>
    public sealed partial class Field
    {
        //Field Name
        private KellermanSoftware.Caching.SqlScriptBuilder.CaptionHolder nameHolder;

        //Field Type
        private Type fieldType;
        #region Properties

        /// <summary>
        /// Type of data contained in field
        /// </summary>
        public Type FieldType
        { get { return fieldType; } set { fieldType = value; } }

        /// <summary>
        /// Name of field
        /// </summary>
        public string Name
        {
            get { return nameHolder.Caption; }
            set { nameHolder.Caption = value; }
        }
        #endregion

        [System.Security.SecuritySafeCriticalAttribute]
        internal static string GetTypeName<T0>(T0 type, int first, int second) where T0 : Type
        {
            // FullName is returned only when second XOR first equals 54, e.g. 50 and 4 (110010 ^
            // 000100 = 110110); otherwise null comes back, which callers cannot tell apart from
            // the null FullName of a generic type parameter.
            if (((second ^ first) - 54) == 0)
                return type.FullName;

            return null;
        }


        /// <summary>
        /// Only a parameterless constructor exists and no field is initialized, so every reference
        /// starts null, numbers at 0 and flags false until a caller fills them.
        /// </summary>
        internal sealed class DatabaseState
        {
            public DatabaseState()
            { }
            public string TableName;
            public string FilePath;
            public KellermanSoftware.NinjaWinRTDatabase.Storages.IStorage Storage;
            public KellermanSoftware.NinjaWinRTDatabase.Storages.IStorageStream DataStream;
            public KellermanSoftware.NinjaWinRTDatabase.Storages.IStorageStream IndexStream;
            public KellermanSoftware.Caching.CacheManager Schema;
            public KellermanSoftware.SerializationWinRT.Encryptor EncryptionProvider;
            public System.Collections.Generic.List<ITrigger> Triggers;
            public System.Collections.Generic.Dictionary<System.Type, int> ColumnOffsets;
            public System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> IndexMap;
            public System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<long>> RowOffsets;
            public KellermanSoftware.Caching.RecordHeader CurrentHeader;
            public KellermanSoftware.Caching.RecordKey CurrentKey;
            public System.Collections.Generic.Dictionary<long, int> FreeSpace;
            public KellermanSoftware.NinjaWinRTDatabase.DatabaseState State;
            public KellermanSoftware.Caching.SqlScriptBuilder Definition;
            public KellermanSoftware.Caching.IndexManager Mapper;
            public KellermanSoftware.Caching.RecordHeader Header;
            public KellermanSoftware.Caching.RecordKey Key;
            public KellermanSoftware.Caching.EntryCache Writer;
            public EncodingFormat Format;
            public int Version;
            public int Position;
            public string DatabaseName;
            public bool IsOpen;
            public bool IsEncrypted;
            public bool IsDirty;
            public string Label;
        }
    }
}
