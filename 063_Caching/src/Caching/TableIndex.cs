/*
 * Keeps cache index entries in several lookup tables grouped by block kind, next to an immutable
 * generic pair and a set of interfaces and enums for indexes, storage streams, triggers and
 * encodings. IndexManager stores each added entry in a flat list and in three per-kind maps: by
 * position, as a list, and by the sum of position and record id. Add2, Remove2 and Clear change
 * all four structures together so they stay in step. Lookups read whichever map fits the query and
 * return null when nothing matches. The interfaces carry no behaviour here; they fix the members
 * that implementations must provide.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caching
{
    internal sealed class IndexManager
    {
        /// <summary>
        /// For each kind, maps Position to the entry last added at that position; it sits outside
        /// tables, unlike the other two maps.
        /// </summary>
        private readonly Dictionary<BlockKind, Dictionary<long, IndexEntry>> recordsByPosition;
        /// <summary>
        /// Bundles the flat record list, the per-kind lists and the per-kind composite maps; the
        /// constructor creates all three, so none is null afterwards.
        /// </summary>
        private IndexEntry.IndexTables tables;

        /// <summary>
        /// Returns the live list, not a copy, so enumerating it while Add2 or Remove2 runs makes
        /// List throw InvalidOperationException.
        /// </summary>
        public IEnumerable<IndexEntry> GetItems()
        {
            return this.tables.Records;
        }

        public int GetCount()
        {
            // Counts the flat list, which keeps duplicates: adding the same entry twice counts 2
            // even though the position map holds it once.
            return this.tables.Records.Count;
        }

        public void Clear()
        {
            // Every structure is emptied, including recordsByPosition, so counts and lookups agree
            // afterwards.
            this.tables.Records.Clear();
            this.recordsByPosition.Clear();
            this.tables.RecordsByKey.Clear();
            this.tables.RecordsByKeyAndPosition.Clear();
        }

        /// <summary>
        /// Appends with no duplicate check, then files the entry under its Key in each map,
        /// creating the inner collection the first time that kind is seen.
        /// </summary>
        public void Add2(IndexEntry entry)
        {
            this.tables.Records.Add(entry);
            if (this.recordsByPosition.ContainsKey(entry.Key))
            {
                var byPosition = this.recordsByPosition[entry.Key];
                // Uses indexer assignment rather than Add, so a second entry at the same Position
                // replaces the first here instead of throwing, while both stay in the flat list.
                byPosition[entry.Position] = entry;
            }
            else
            {
                this.recordsByPosition.Add(entry.Key, new Dictionary<long, IndexEntry> { {entry.Position, entry} });
            }

            if (this.tables.RecordsByKey.ContainsKey(entry.Key))
            {
                // Each kind's list keeps every entry, duplicates included, in insertion order.
                this.tables.RecordsByKey[entry.Key].Add(entry);
            }
            else
            {
                this.tables.RecordsByKey.Add(entry.Key, new List<IndexEntry> { entry });
            }

            if (this.tables.RecordsByKeyAndPosition.ContainsKey(entry.Key))
            {
                var byComposite = this.tables.RecordsByKeyAndPosition[entry.Key];
                // The slot is Position + RecordId. For example, Position 10 with RecordId 5 and
                // Position 12 with RecordId 3 both land on 15, and the later Add keeps that slot.
                byComposite[entry.Position + entry.RecordId] = entry;
            }
            else
            {
                this.tables.RecordsByKeyAndPosition.Add(entry.Key, new Dictionary<long, IndexEntry> { { entry.Position + entry.RecordId, entry } });
            }
        }

        /// <summary>
        /// Undoes Add2: List.Remove drops only the first equal element from the flat and per-kind
        /// lists, and the maps drop whatever sits at this entry's position and composite slot, even
        /// if another entry was stored there later.
        /// </summary>
        public void Remove2(IndexEntry entry)
        {
            this.tables.Records.Remove(entry);

            if (this.recordsByPosition.ContainsKey(entry.Key))
            {
                var byPosition = this.recordsByPosition[entry.Key];
                // Inner collections left empty are kept, so the kind stays present in the outer
                // maps.
                byPosition.Remove(entry.Position);
            }

            if (this.tables.RecordsByKey.ContainsKey(entry.Key))
            {
                var byKey = this.tables.RecordsByKey[entry.Key];
                byKey.Remove(entry);
            }

            if (this.tables.RecordsByKeyAndPosition.ContainsKey(entry.Key))
            {
                var byComposite = this.tables.RecordsByKeyAndPosition[entry.Key];
                byComposite.Remove(entry.Position + entry.RecordId);
            }
        }

        /// <summary>
        /// Builds a new list from the position map, so it holds one entry per position and changing
        /// it does not touch the index; an unknown kind gives an empty list, not null.
        /// </summary>
        public List<IndexEntry> GetAllForKey(BlockKind key)
        {
            var result = new List<IndexEntry>();

            if (this.recordsByPosition.ContainsKey(key))
            {
                result.AddRange(this.recordsByPosition[key].Values);
            }

            return result;
        }

        /// <summary>
        /// Two-level lookup, first by kind and then by Position; returns null when either level
        /// misses.
        /// </summary>
        public IndexEntry FindByPrimaryKey(BlockKind key, long position)
        {
            if (this.recordsByPosition.ContainsKey(key))
            {
                var byPosition = this.recordsByPosition[key];

                if (byPosition.ContainsKey(position))
                {
                    return byPosition[position];
                }
            }

            return null;
        }

        /// <summary>
        /// compositeKey must be the same Position + RecordId sum that Add2 used for the entry.
        /// </summary>
        public IndexEntry FindByCompositeKey(BlockKind key, long compositeKey)
        {
            if (this.tables.RecordsByKeyAndPosition.ContainsKey(key))
            {
                var byComposite = this.tables.RecordsByKeyAndPosition[key];

                if (byComposite.ContainsKey(compositeKey))
                {
                    return byComposite[compositeKey];
                }
            }

            return null;
        }

        /// <summary>
        /// Filters the kind's list to RecordId &gt;= minRecordId, sorts ascending and takes the
        /// first. For example, RecordIds 7, 3 and 9 with minRecordId 4 give 7. OrderBy is stable,
        /// so equal RecordIds resolve to the entry added earlier. Returns null if the kind is
        /// unknown or nothing matches.
        /// </summary>
        public IndexEntry FindFirstFrom(BlockKind key, long minRecordId)
        {
            if (this.tables.RecordsByKey.ContainsKey(key))
            {
                var byKey = this.tables.RecordsByKey[key];
                var matches = byKey.Where(entry => entry.RecordId >= minRecordId);
                var ordered = matches.OrderBy(GetRecordId);
                return ordered.FirstOrDefault();
            }

            return null;
        }

        public IndexManager()
        {
            // Every collection is created here, so the other methods can use them without null
            // checks.
            this.tables = new IndexEntry.IndexTables
                               {
                                   Records =new List<IndexEntry>(),
                               };
            this.recordsByPosition = new Dictionary<BlockKind, Dictionary<long, IndexEntry>>();
            this.tables.RecordsByKey = new Dictionary<BlockKind, List<IndexEntry>>();
            this.tables.RecordsByKeyAndPosition = new Dictionary<BlockKind, Dictionary<long, IndexEntry>>();
        }

        /// <summary>
        /// Key selector that FindFirstFrom passes to OrderBy.
        /// </summary>
        private static long GetRecordId(IndexEntry entry)
        {
            return entry.RecordId;
        }
    }
}

namespace Caching
{
  /// <summary>
  /// Immutable pair with value equality, so it can serve as a dictionary key as long as both
  /// components hash consistently.
  /// </summary>
  internal sealed class Pair<TFirst, TSecond>
  {
    private readonly TFirst first;
    private readonly TSecond second;

    public Pair(TFirst first, TSecond second)
    {
      this.first = first;
      this.second = second;
    }

    public TFirst First
    {
      get
      {
        return first;
        }

    }

    public TSecond Second
    {
      get
      {
        return second;
      }

    }

    public override string ToString()
    {
      // Places first and second between three text pieces returned by DecodeName; a null component
      // appends nothing.
      System.Text.StringBuilder builder = new System.Text.StringBuilder();
      builder.Append(KellermanSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeName(1086178067, 8, typeof(KellermanSoftware.NinjaDatabasePro.ObjectArrayStringSerializer), 10));
      builder.Append(first);
      builder.Append(KellermanSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeName(1086178070, 1, typeof(IndexManager2.PropertyNameFilter), 6));
      builder.Append(second);
      builder.Append(KellermanSoftware.NinjaDatabasePro.IgnoreColumnAttribute.DecodeName(1086178108, 2, typeof(IndexManager2.TableIdFilter), 7));
      return builder.ToString();
    }

    public override bool Equals(object obj)
    {
      // The as cast yields null for null or for another type, the is test then fails, and Equals
      // returns false without throwing.
      Pair<TFirst, TSecond> other = obj as Pair<TFirst, TSecond>;
      return other is Pair<TFirst, TSecond> &&
             System.Collections.Generic.EqualityComparer<TFirst>.Default.Equals(first, other.first) &&
             System.Collections.Generic.EqualityComparer<TSecond>.Default.Equals(second, other.second);
    }

    public override int GetHashCode()
    {
      // Combines a seed with each component hash through a fixed multiplier, so equal pairs get
      // equal hashes as Equals requires; the default comparer hashes null as 0, and swapping first
      // and second generally changes the result.
      int hash = 777757106;
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<TFirst>.Default.GetHashCode(first);
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<TSecond>.Default.GetHashCode(second);
      return hash;
    }
  }
}

namespace Caching
{
    using System;

    /// <summary>
    /// Contract for a payload held as raw bytes together with its type and a version number, each
    /// read and written through a get and set method pair.
    /// </summary>
    internal interface IVersionedPayload
    {
        byte[] GetData();

        void SetData(byte[] data);

        Type GetDataType();

        void SetDataType(Type dataType);

        long GetVersion();

        void SetVersion(long version);
    }
}

namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    using System.Collections.Generic;

    public interface ICompositeIndex : IIndex
    {
        /// <summary>
        /// Names the indexed properties; Insert and Update take a list of values for one primary
        /// key.
        /// </summary>
        List<string> Properties { get; set; }
        void Insert(long primaryKey, List<object> indexValues);
        void Update(long primaryKey, List<object> indexValues);

    }
}

namespace KellermanSoftware.NinjaDatabasePro
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for all indexes
    /// </summary>
    public interface IIndex
    {
    
        /// <summary>
        /// Members shared by single and composite indexes: naming, dirty tracking, uniqueness
        /// style, sort state, a database reference and primary-key lookups in either order.
        /// </summary>
        string IndexName { get; set; }
        string ClassName { get; set; }

        bool IsDirty { get; set; }

        IndexStyle Style { get; set; }

        bool NeedsSorted { get; set; }

        NinjaDbPro DatabaseReference { get; set; }

        void ClearLazyLoadedValues();

        void Clear();

        void Delete(long primaryKey);

        List<long> GetPrimaryKeys(object indexValue);

        List<long> GetAllPrimaryKeysDescending();

        List<long> GetAllPrimaryKeys();

        void SortIndex();
            
    }
}

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// How stored bytes are encoded: as is, encrypted, compressed, or both.
    /// </summary>
    public enum EncodingFormat
    {
        Plain,
        EncryptedAndCompressed,
        Encrypted,
        Compressed,
    }
}


namespace KellermanSoftware.NinjaDatabasePro
{

    /// <summary>
    /// Indicates how an index value will be stored in the Index File
    /// </summary>
    public enum IndexStyle
    {
        Unique,
        NonUnique,
    }

    /// <summary>
    /// Type of index
    /// </summary>
    public interface ISingleIndex : IIndex
    {
        string PropertyName { get; set; }

        /// <summary>
        /// Insert an index value for a primary key
        /// </summary>
        void Insert(long primaryKey, object indexValue);

        /// <summary>
        /// Updates an existing index with a new value
        /// </summary>
        void Update(long primaryKey, object indexValue);
    }
}

namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    using System.IO;

    /// <summary>
    /// All implementations of file manipulation
    /// </summary>
    public interface IStorage : IDisposable
    {
        /// <summary>
        /// File and directory operations, plus a factory that opens streams using System.IO
        /// FileMode and FileAccess values.
        /// </summary>
        void CopyDirectory(string source, string dest);

        void DeleteDirectory(string dir);

        IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess);
            
        void CopyStream(IStorageStream input, IStorageStream output);

        void DeleteFile(string file);

        bool DirectoryExists(string path);

        bool FileExists(string path);

        void CreateDirectory(string path);

    }
}

namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    using System.IO;

    /// <summary>
    /// Insulate the system from System.IO
    /// </summary>
    public interface IStorageStream : IDisposable
    {
        /// <summary>
        /// A subset of System.IO.Stream members, so callers depend on this interface rather than on
        /// a concrete stream.
        /// </summary>
        void Write(byte[] buffer, int offset, int count);

        int Read(byte[] buffer, int offset, int count);

        void Flush();

        long Seek(long offset, SeekOrigin origin);

        void WriteByte(byte value);

        int ReadByte();

        long Position { get; }
        long Length { get; }

        void Close();

    }
}

namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    
    /// <summary>
    /// Trigger Action to execute a function in the database object
    /// </summary>
    public interface ITrigger
    {
        /// <summary>
        /// When to execute the trigger for inserts, updates, deletes
        /// </summary>
        TriggerAction TriggerAction { get; }

        /// <summary>
        /// Type that this trigger fires for
        /// </summary>
        Type TriggerType { get; }

        /// <summary>
        /// Execute the trigger and perform an action on that instance
        /// </summary>
        /// <param name="type">Type to trigger</param>
        /// <param name="instance">Instance of the class</param>
        void ExecuteTrigger(Type type, object instance);

    }
}

namespace KellermanSoftware.NinjaDatabasePro
{

    /// <summary>
    /// Open a database as a parent or child for the OpenDatabaseRelationship method
    /// </summary>
    public enum Relationship
    {
        Parent,
        Child
    }
}

namespace KellermanSoftware.NinjaDatabasePro{

   /// <summary>
   /// When to execute a trigger
   /// </summary>
   public enum TriggerAction
   {
       /// <summary>
       /// Inserts and updates have before and after stages; deletes have only an after stage.
       /// </summary>
       BeforeInsert,
       AfterInsert,
       BeforeUpdate,
       AfterUpdate,
       AfterDelete,
   }
}
