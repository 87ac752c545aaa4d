/*
 * Engine is an EntityRecord that pairs an in-memory object (Value, ObjectType, RelationType and
 * RowId) with a MemoryStorageStream.ColumnValue. That ColumnValue's fields back Data, ColumnType,
 * Key, Offset and IsCached, so those five properties read and write the shared column instance
 * rather than fields of their own. The nested DatabaseSession struct gathers a database's open
 * state, storage streams, serializer, indexes, free segments and settings into one value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using KellermanSoftware.NinjaDatabasePro;
using KellermanSoftware.Serialization;

namespace Caching.Internal
{
  internal sealed class Engine : EntityRecord
  {
    private object storedValue;
    private Type objectType;
    private Relationship? relationType;
    private long rowId;
    /// <summary>
    /// Created with the record and never replaced inside this class, so the five column-backed
    /// properties always reach a non-null instance.
    /// </summary>
    private MemoryStorageStream.ColumnValue column = new MemoryStorageStream.ColumnValue();

    public byte[] Data
    {
      get { return column.data; }
      set { column.data = value; }
    }

    public object Value
    {
      get { return storedValue; }
      set { storedValue = value; }
    }

    public Type ObjectType
    {
      get { return objectType; }
      set { objectType = value; }
    }

    /// <summary>
    /// Nullable, so a record with no relationship assigned reports null here.
    /// </summary>
    public Relationship? RelationType
    {
      get { return relationType; }
      set { relationType = value; }
    }

    public Type ColumnType
    {
      get { return column.valueType; }
      set { column.valueType = value; }
    }

    public object Key
    {
      get { return column.key; }
      set { column.key = value; }
    }

    public long RowId
    {
      get { return rowId; }
      set { rowId = value; }
    }

    public long Offset
    {
      get { return column.offset; }
      set { column.offset = value; }
    }

    public bool IsCached
    {
      get { return column.isCached; }
      set { column.isCached = value; }
    }

    /// <summary>
    /// Auto layout lets the runtime order these fields freely, so the struct has no fixed memory
    /// layout and cannot be marshaled to unmanaged code as is.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct DatabaseSession
    {
      internal List<ITrigger> Triggers;
      internal int Version;
      internal int HeaderSize;
      /// <summary>
      /// BlockInfo fixes its table id, start and length at construction, so changing the block
      /// means assigning a new BlockInfo.
      /// </summary>
      internal BlockInfo Block;
      internal bool IsOpen;
      internal IStorage Storage;
      internal IStorageStream DataStream;
      internal IStorageStream IndexStream;
      internal Serializer Serializer;
      internal EntityValidator Validator;
      internal IEncryption Encryption;
      internal List<int> TableIds;
      internal SegmentIndex FreeSegments;
      internal DatabaseState State;
      internal DatabaseMode Mode;
      internal IndexManager Indexes;
      internal int BlockSize;
      internal bool OverwriteObjects;
      internal string FileName;
      internal string FolderName;
      internal int CacheSize;
      internal int MaxRecords;
      internal string TableName;
      internal decimal GrowthFactor;
      internal decimal FillFactor;
      internal EncodingFormat StringEncoding;
      internal bool ThrowExceptions;
      internal bool AutoSave;
    }
  }
}
