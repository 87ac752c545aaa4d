using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private sealed class ColumnNameMatcher
        {
            public FieldInfo Field;

            public ColumnNameMatcher()
            {
            }

            /// <summary>
            /// Expects an array of at least two entries whose second entry holds the column name. A
            /// shorter array throws IndexOutOfRangeException, and an unset Field throws
            /// NullReferenceException.
            /// </summary>
            public bool MatchesColumnName(string[] entry)
            {
                // Ordinal, case-sensitive string comparison.
                return (entry[1] == Field.Name);
            }
        }

        private sealed class ColumnMatcher<T> where T : class, new()
        {
            public Indexing.FieldDescriptor Column;

            public ColumnMatcher()
            {
            }

            /// <summary>
            /// A descriptor matches when its value type is the same Type object as Column's
            /// declaring type and its metadata value is the same reference as Column's cached
            /// value. Both tests compare references, not contents.
            /// </summary>
            public bool Matches(Indexing.FieldDescriptor descriptor)
            {
                return ((object)descriptor.GetValueType() == (object)Column.GetMetadataDeclaringType() && (descriptor.GetMetadataValue() == Column.GetCachedValue()));
            }
        }

        private sealed class ValueMatcher<T> where T : class, new()
        {
            public NinjaDbPro.ColumnMatcher<T> Matcher;
            public object Value;

            public ValueMatcher()
            {
            }

            /// <summary>
            /// Compares by reference, so a boxed value type matches only the same boxed instance.
            /// </summary>
            public bool Matches(Indexing.FieldDescriptor descriptor)
            {
                return (descriptor.GetMetadataValue() == Value);
            }
        }

        private sealed class ReverseValueMatcher<T> where T : class, new()
        {
            public NinjaDbPro.ColumnMatcher<T> Matcher;
            public object Value;

            public ReverseValueMatcher()
            {
            }

            public bool Matches(Indexing.FieldDescriptor descriptor)
            {
                return (descriptor.GetMetadataValue() == Value);
            }
        }

        private sealed class RangeMatcher<T> where T : class, new()
        {
            public NinjaDbPro.ColumnMatcher<T> Matcher;
            public Indexing.FieldDescriptor FirstColumn;
            public Indexing.FieldDescriptor SecondColumn;
            public int Group;
            public int Index;

            public RangeMatcher()
            {
            }

            /// <summary>
            /// Matches a header in this Group and Index whose size equals SecondColumn's offset.
            /// FirstColumn and SecondColumn must be set before calling, or this throws
            /// NullReferenceException.
            /// </summary>
            public bool MatchesFirst(Indexing.PageHeader header)
            {
                return (((header.GetSlot() == Group) && (header.GetRowCount() == Index)) && (header.GetSize() == SecondColumn.GetOffset()));
            }

            /// <summary>
            /// Same Group and Index test as MatchesFirst, but here the header's offset must equal
            /// FirstColumn's offset.
            /// </summary>
            public bool MatchesSecond(Indexing.PageHeader header)
            {
                return (((header.GetSlot() == Group) && (header.GetRowCount() == Index)) && (header.GetOffset() == FirstColumn.GetOffset()));
            }
        }
    }

    /// <summary>
    /// The numeric values come from declaration order. Reordering the members changes what any
    /// stored number refers to.
    /// </summary>
    public enum EncodingFormat
    {
        Plain,
        EncryptedAndCompressed,
        Encrypted,
        Compressed
    }

    /// <summary>
    /// An index keyed on several properties. indexValues are expected in the same order as
    /// Properties.
    /// </summary>
    public interface ICompositeIndex : IIndex
    {
        List<String> Properties { get; set; }

        /// <summary>
        /// For a Unique index, the implementation decides how a duplicate value is handled.
        /// </summary>
        void Insert(long primaryKey, List<object> indexValues);

        void Update(long primaryKey, List<object> indexValues);
    }

    /// <summary>
    /// Indexes are used to store an object's property or properties in a searchable format that makes querying an
    /// object by its properties possible.
    /// </summary>
    public interface IIndex
    {
        /// <summary>
        /// Index's Name
        /// </summary>
        string IndexName { get; set; }

        /// <summary>
        /// The Object's name
        /// </summary>
        string ClassName { get; set; }

        /// <summary>
        /// Whether or not an Index value was modified
        /// </summary>
        bool IsDirty { get; set; }

        /// <summary>
        /// Whether or not this index should remain unique (allow duplicate keys)
        /// </summary>
        IndexStyle Style { get; set; }

        /// <summary>
        /// Do we need to resort this index after inserts/updates 
        /// </summary>
        bool NeedsSorted { get; set; }

        /// <summary>
        /// The Database Instance this Index references
        /// </summary>
        NinjaDbPro DatabaseReference { get; set; }

        /// <summary>
        /// Forces the lazy loaded Dictionary to reload on next request.
        /// </summary>
        void ClearLazyLoadedValues();

        /// <summary>
        /// Remove all objects from the Index 
        /// </summary>
        void Clear();

        /// <summary>
        /// Removes the PrimaryKey and IndexValue for the specified property from the Index
        /// </summary>
        /// <param name="primaryKey">Key of the referenced object</param>
        void Delete(long primaryKey);

        /// <summary>
        /// Returns all the PrimaryKeys associated with the IndexValue
        /// </summary>
        List<long> GetPrimaryKeys(object indexValue);

        /// <summary>
        /// Returns all PrimaryKeys in descending order
        /// </summary>
        List<long> GetAllPrimaryKeysDescending();

        /// <summary>
        /// Returns all PrimaryKeys
        /// </summary>
        List<long> GetAllPrimaryKeys();

        /// <summary>
        /// Sorts the index
        /// </summary>
        void SortIndex();
    }

    /// <summary>
    /// This index references a single property
    /// </summary>
    public interface ISingleIndex : IIndex
    {
        /// <summary>
        /// Property Name this index references
        /// </summary>
        string PropertyName { get; set; }

        void Insert(long primaryKey, object indexValue);

        void Update(long primaryKey, Object indexValue);
    }

    /// <summary>
    /// The storage format used in NinjaDbPro.
    /// </summary>
    public interface IStorage : IDisposable
    {
        void CopyDirectory(string source, string dest);

        void DeleteDirectory(string dir);

        IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess);

        void CopyStream(IStorageStream input, IStorageStream output);

        void DeleteFile(string file);

        bool DirectoryExists(string path);

        bool FileExists(string path);

        void CreateDirectory(string path);
    }

    /// <summary>
    /// The storage stream used in NinjaDbPro.
    /// </summary>
    public interface IStorageStream : IDisposable
    {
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

    /// <summary>
    /// A trigger runs only for instances of TriggerType at the moment named by TriggerAction.
    /// </summary>
    public interface ITrigger
    {
        /// <summary>
        /// When to execute the trigger
        /// </summary>
        TriggerAction TriggerAction { get; }

        /// <summary>
        /// What type trigger does this object work with
        /// </summary>
        Type TriggerType { get; }

        /// <summary>
        /// Execute the Trigger
        /// </summary>
        /// <param name="type">The Type being operated on</param>
        /// <param name="instance">The instance being operated on</param>
        void ExecuteTrigger(Type type, object instance);
    }

    /// <summary>
    /// Unique forbids two primary keys under one index value. NonUnique allows it, which is why
    /// GetPrimaryKeys returns a list.
    /// </summary>
    public enum IndexStyle
    {
        Unique,
        NonUnique
    }

    public enum Relationship
    {
        Parent,
        Child
    }

    /// <summary>
    /// Delete has only an After hook, so a trigger cannot cancel or inspect a delete beforehand.
    /// </summary>
    public enum TriggerAction
    {
        BeforeInsert,
        AfterInsert,
        BeforeUpdate,
        AfterUpdate,
        AfterDelete
    }
}

namespace Indexing
{
    /// <summary>
    /// Immutable pair of values usable as a dictionary or set key. Both parts are fixed at
    /// construction, so the hash code stays stable while the key sits in a hashed collection.
    /// </summary>
    internal sealed class CompositeKey<TFirst, TSecond>
    {
        private readonly TFirst first;
        private readonly TSecond second;

        public CompositeKey(TFirst first, TSecond second)
        {
            this.first = first;
            this.second = second;
        }

        public TFirst First
        {
            get
            {
                return this.first;
            }
        }

        public TSecond Second
        {
            get
            {
                return this.second;
            }
        }

        /// <summary>
        /// Formats as "{ first, second }". A null part appends nothing, giving "{ , second }".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{ ");
            sb.Append(this.first);
            sb.Append(", ");
            sb.Append(this.second);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// Two keys are equal only when the other object is the same closed generic type and both
        /// parts match under their default comparers. A null argument or any other type gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            CompositeKey<TFirst, TSecond> other = obj as CompositeKey<TFirst, TSecond>;
            return ((other != null) && (EqualityComparer<TFirst>.Default.Equals(this.first, other.first) && EqualityComparer<TSecond>.Default.Equals(this.second, other.second)));
        }

        /// <summary>
        /// Combines both parts so that keys equal under Equals always hash the same. Each step
        /// multiplies the running value and adds the next part's hash, so swapping First and Second
        /// usually changes the result. The arithmetic wraps on overflow unless the build turns on
        /// checked arithmetic.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 777757106;
            // EqualityComparer<TFirst>.Default returns 0 for a null part, so a null First hashes
            // without throwing.
            hash = ((-1521134295 * hash)) + EqualityComparer<TFirst>.Default.GetHashCode(this.first);
            hash = ((-1521134295 * hash)) + EqualityComparer<TSecond>.Default.GetHashCode(this.second);
            return hash;
        }
    }

    /// <summary>
    /// One static buffer shared by every caller in the process. Callers overwriting it at the same
    /// time will corrupt each other's data.
    /// </summary>
    internal sealed class SharedBuffer
    {
        internal static byte[] Buffer;
    }

    /// <summary>
    /// Accessor pairs for a column's raw bytes, its value type and its position. Offsets are longs,
    /// so positions past 2 GB fit.
    /// </summary>
    internal interface IColumnDescriptor
    {
        byte[] GetPayload();
        void SetPayload(byte[] value);
        Type GetValueType();
        void SetValueType(Type value);
        long GetOffset();
        void SetOffset(long value);
    }
}
