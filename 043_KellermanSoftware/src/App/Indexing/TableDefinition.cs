using System;
using TortaliaSoftware.NinjaDatabasePro;

namespace App.Indexing
{
    /// <summary>
    /// Describes a stored record and its schema information
    /// </summary>
    internal sealed class TableDefinition : RecordSource
    {
        /// <summary>
        /// A record can be held either as raw bytes in Data or as a loaded object in Record;
        /// IsLoaded tells which is current.
        /// </summary>
        private byte[] _data;
        private object _record;
        private Type _recordType;
        /// <summary>
        /// The link is nullable, and null means the record has no relationship.
        /// </summary>
        private Relationship? _link;
        private long _position;
        private bool _isLoaded;
        /// <summary>
        /// Schema data is a struct, so the setters below change this field in place rather than a
        /// copy.
        /// </summary>
        private Schema.SchemaData _schemaData;

        /// <summary>
        /// The raw data
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// The record
        /// </summary>
        public object Record
        {
            get { return _record; }
            set { _record = value; }
        }

        /// <summary>
        /// The type of the record
        /// </summary>
        public Type RecordType
        {
            get { return _recordType; }
            set { _recordType = value; }
        }

        /// <summary>
        /// The relationship, if any
        /// </summary>
        public Relationship? Link
        {
            get { return _link; }
            set { _link = value; }
        }

        /// <summary>
        /// The data type from the schema
        /// </summary>
        public Type SchemaType
        {
            // The three schema properties read and write through the struct field, so they share
            // one stored value.
            get { return _schemaData.dataType; }
            set { _schemaData.dataType = value; }
        }

        /// <summary>
        /// The default value from the schema
        /// </summary>
        public object SchemaDefault
        {
            get { return _schemaData.defaultValue; }
            set { _schemaData.defaultValue = value; }
        }

        /// <summary>
        /// The size from the schema
        /// </summary>
        public long Size
        {
            get { return _schemaData.size; }
            set { _schemaData.size = value; }
        }

        /// <summary>
        /// The position of the record
        /// </summary>
        public long Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// Has the record been loaded?
        /// </summary>
        public bool IsLoaded
        {
            // This is false until a caller sets it.
            get { return _isLoaded; }
            set { _isLoaded = value; }
        }

        /// <summary>
        /// Holds an ID
        /// </summary>
        internal sealed class IdHolder
        {
            /// <summary>
            /// A plain field in a class lets several owners share and update one ID through the
            /// same reference.
            /// </summary>
            internal long Value;
        }
    }
}
