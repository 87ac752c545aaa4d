/*
 * Declares plain data holders with no behavior: a public class of text and timestamp fields
 * describing a schema entry, and a nested class that gathers file, storage, paging, encryption and
 * setting fields in one place. Neither class has constructors or methods, so all state is assigned
 * by other code.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Security.Cryptography;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.NinjaDatabasePro
{
    public class SchemaClass
    {
        public string FullName;
        public string Name;
        public string Definition;
        /// <summary>
        /// Both timestamps stay at DateTime.MinValue until something assigns them.
        /// </summary>
        public DateTime CreateDate;
        public DateTime UpdateDate;

        /// <summary>
        /// Internal and sealed, so only code in this assembly can see it, none can subclass it, and
        /// any of that code can change its fields.
        /// </summary>
        internal sealed class DatabaseContext
        {
            internal List<ITrigger> Triggers;
            internal global::Caching.ExpiringCache Header;
            internal int PageSize;
            internal int PageCount;
            internal global::Caching.RelationIndex Index;
            internal global::Caching.ListElement Layout;
            internal string FilePath;
            internal string Password;
            internal IStorage Storage;
            internal IStorageStream DataStream;
            internal Dictionary<Type, long> SizeByType;
            internal global::Caching.RecordConstraintValidator Options;
            internal KellermanSoftware.Serialization.IEncryption Encryption;
            /// <summary>
            /// None of these collections has an initializer, so each starts null and must be
            /// created before entries are added.
            /// </summary>
            internal Dictionary<int, List<int>> PageLinks;
            internal List<int> FreePages;
            internal Dictionary<int, List<long>> PageOffsets;
            internal int RecordCount;
            internal Dictionary<int, Dictionary<long, long>> ValueOffsets;
            internal global::Caching.DatabaseStatus SegmentIndex;
            internal global::Caching.BlockTable BlockIndex;
            internal global::Caching.SchemaManager ColumnMap;
            internal bool IsReadOnly;
            internal bool IsEncrypted;
            internal int BlockSize;
            internal int Timeout;
            internal string Comment;
            internal decimal Ratio;
            internal EncodingFormat Format;
            internal string Collation;
            internal string Locale;
            internal bool IsCompressed;
            internal bool IsDirty;
        }
    }
}
