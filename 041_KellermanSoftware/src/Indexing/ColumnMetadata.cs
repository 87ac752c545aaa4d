using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.Serialization;

namespace Indexing
{
    /// <summary>
    /// The stored bytes of one record as the object cache keeps them.
    /// </summary>
    internal sealed partial class ColumnMetadata
    {
        private readonly byte[] bytes;

        public ColumnMetadata(byte[] bytes)
        {
            this.bytes = bytes ?? new byte[0];
        }

        public byte[] GetBytes()
        {
            return bytes;
        }

        /// <summary>
        /// The state of one NinjaDbPro instance. Several members are one value under two names
        /// (the engine's files use both): the type table (TypeTable, TypeIds, TableIds, Types),
        /// the block map (RecordIndex, BlockMap, FreeBlocks), the page index (PageIndex, Graph),
        /// the relations between tables (IndexTable, RelatedTypes, TableIndexes) and the deleted
        /// rows (RowsDeleted, CascadeCount).
        /// </summary>
        internal sealed class DatabaseContext
        {
            private Dictionary<Type, int> typeIds = new Dictionary<Type, int>();
            private SerializerContext serializer;

            public DatabaseContext()
            {
                IndexTable = new Dictionary<int, List<int>>();
                RecordSizes = new Dictionary<long, int>();
                TypeIdsByOffset = new Dictionary<long, int>();
                Indexes = new IndexCache();
            }

            public bool IsOpen { get; set; }
            public bool IsDatabaseOpen { get; set; }
            public bool IsLicenseChecked { get; set; }
            public bool RequiresRewrite { get; set; }
            public string DatabaseName { get; set; }
            public string UserName { get; set; }
            public string LicenseKey { get; set; }
            public decimal AssemblyVersion { get; set; }
            public EncodingFormat DataFormat { get; set; }
            public int EncryptionKeySize { get; set; }
            public int EncryptionBlockSize { get; set; }
            public List<ITrigger> Triggers { get; set; }
            public IStorage Storage { get; set; }
            public IStorageStream DataStream { get; set; }
            public SchemaManager SchemaManager { get; set; }
            public IIndex2 PageIndex { get; set; }
            public RecordIndex RecordIndex { get; set; }
            public Dictionary<int, List<int>> IndexTable { get; set; }
            public Dictionary<long, int> TypeIdsByOffset { get; set; }
            public Dictionary<long, int> RecordSizes { get; set; }
            public int TypeTableSize { get; set; }
            public int IndexTableSize { get; set; }
            public int RecordListSize { get; set; }
            public int RowsDeleted { get; set; }

            /// <summary>
            /// Rows removed by cascade count as deleted rows.
            /// </summary>
            public int CascadeCount
            {
                get { return RowsDeleted; }
                set { RowsDeleted = value; }
            }

            public PageHeader CurrentHeader { get; set; }
            public BlockInfo CurrentBlock { get; set; }
            public IndexCache Indexes { get; private set; }
            public IDisposable Cache { get; set; }

            public Dictionary<Type, int> TypeIds
            {
                get { return typeIds; }
                set { typeIds = value; }
            }

            /// <summary>
            /// Parent table id to the ids of its child tables; stored as the index table.
            /// </summary>
            public Dictionary<int, List<int>> RelatedTypes
            {
                get { return IndexTable; }
                set { IndexTable = value; }
            }

            public Dictionary<Type, int> TypeTable { get { return typeIds; } }
            public Dictionary<Type, int> TableIds { get { return typeIds; } }
            public Dictionary<Type, int> Types { get { return typeIds; } }

            public SerializerContext Serializer
            {
                get { return serializer; }
                set
                {
                    serializer = value;
                    serializer.Owner = this;
                }
            }

            public IIndex2 Graph { get { return PageIndex; } }
            public RecordIndex BlockMap { get { return RecordIndex; } }
            public RecordIndex FreeBlocks { get { return RecordIndex; } }
            public Dictionary<int, List<int>> TableIndexes { get { return IndexTable; } }
        }

        /// <summary>
        /// The record serializer of a database: the Serializer library plus the block map, into
        /// which it hands the free blocks found while records are streamed.
        /// </summary>
        internal sealed class SerializerContext
        {
            private Serializer serializer;

            private SerializerContext(Serializer serializer)
            {
                this.serializer = serializer;
            }

            internal DatabaseContext Owner { get; set; }

            public static implicit operator SerializerContext(Serializer serializer)
            {
                return new SerializerContext(serializer);
            }

            public byte[] Serialize<T>(T value)
            {
                return serializer.Serialize<T>(value);
            }

            /// <summary>
            /// Serializes a record. Members marked [IgnoreColumn] on the objects it reaches are
            /// registered with the Serializer first, so they are not stored.
            /// </summary>
            public byte[] Serialize(object value, Type type)
            {
                RegisterIgnoredColumns(value, new HashSet<object>());
                return serializer.Serialize(value, type);
            }

            private static void RegisterIgnoredColumns(object value, HashSet<object> visited)
            {
                if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || !visited.Add(value))
                    return;

                Type type = value.GetType();

                if (value is IEnumerable)
                {
                    foreach (object item in (IEnumerable)value)
                        RegisterIgnoredColumns(item, visited);

                    return;
                }

                var members = new List<MemberInfo>();
                members.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public));
                members.AddRange(type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetIndexParameters().Length == 0));

                lock (KellermanSoftware.Serialization.Serializer.IgnoreProperties)
                {
                    if (!KellermanSoftware.Serialization.Serializer.IgnoreProperties.ContainsKey(type))
                    {
                        KellermanSoftware.Serialization.Serializer.IgnoreProperties[type] = members
                            .Where(m => m.IsDefined(typeof(IgnoreColumnAttribute), true)).Select(m => m.Name).ToList();
                    }
                }

                foreach (MemberInfo member in members.Where(m => !m.IsDefined(typeof(IgnoreColumnAttribute), true)))
                {
                    var field = member as FieldInfo;
                    var property = member as PropertyInfo;

                    if (property != null && !property.CanRead)
                        continue;

                    RegisterIgnoredColumns(field != null ? field.GetValue(value) : property.GetValue(value, null), visited);
                }
            }

            public T Deserialize<T>(byte[] bytes)
            {
                return serializer.Deserialize<T>(bytes);
            }

            public object Deserialize(byte[] bytes, Type type)
            {
                return serializer.Deserialize(bytes, type);
            }

            /// <summary>
            /// The block of that kind starting at the position, or null.
            /// </summary>
            public object Deserialize(BlockKind kind, long position)
            {
                return Owner.RecordIndex.FindStartingAt(kind, position);
            }

            public void AddFreeBlock(CharData block)
            {
                Owner.RecordIndex.Add(block);
            }

            /// <summary>
            /// Starts over with a new serializer and forgets the cached record sizes and the free
            /// blocks it handed to the block map, which are found again while the records are
            /// streamed.
            /// </summary>
            public void ClearCache()
            {
                serializer = new Serializer();
                Owner.RecordSizes.Clear();

                foreach (CharData block in Owner.RecordIndex.GetByKind(BlockKind.Free).Concat(Owner.RecordIndex.GetByKind(BlockKind.Index)))
                    Owner.RecordIndex.Remove(block);
            }
        }

        /// <summary>
        /// Per-type cache of index data read from the file. The engine keeps none beside the
        /// IndexManager's table cache (which saves through the same calls), so there is nothing to
        /// drop.
        /// </summary>
        internal sealed class IndexCache
        {
            public void InvalidateTable(Type type)
            {
            }
        }
    }
}
