using System;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Basic field for a table
    /// </summary>
    public sealed class Field
    {
        /// <summary>
        /// FieldType reads and writes through this cache rather than a field of its own, so the
        /// cache is created here and is never null when FieldType is first used.
        /// </summary>
        private RandomAccessStorageStream.TypeCache typeCache = new RandomAccessStorageStream.TypeCache();

        /// <summary>
        /// They type of field
        /// </summary>
        public Type FieldType { get => typeCache.Type; set => typeCache.Type = value; }

        /// <summary>
        /// Name of the field
        /// </summary>
        public string Name { get; set; }
    }
}
