/*
 * Holds a schema's metadata. Name and CreateDate live in fields of this object, while FullName,
 * Definition and UpdateDate read and write through to the RryNinja record, so those three values
 * sit in that record rather than here. Two nested internal classes group a field list and a set of
 * stream state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.Indexing;
using Windows.Storage.Streams;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed class SchemaClass
    {
        string _name;
        DateTime _createDate;
        /// <summary>
        /// Backing store for FullName, Definition and UpdateDate; Name and CreateDate do not pass
        /// through it.
        /// </summary>
        ExpiringCache.SchemaRecord RryNinja;

        /// <summary>
        /// The full scheme name
        /// </summary>
        public string FullName
        {
            get { return RryNinja.FullName; }
            set { RryNinja.FullName = value; }
        }
        /// <summary>
        /// The scheme name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Definition
        {
            get { return RryNinja.Definition; }
            set { RryNinja.Definition = value; }
        }

        /// <summary>
        /// When object was created
        /// </summary>
        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }
        /// <summary>
        /// When object was modified 
        /// </summary>
        public DateTime UpdateDate
        {
            get { return RryNinja.UpdateDate; }
            set { RryNinja.UpdateDate = value; }
        }

        internal sealed class FieldListContainer
        {
            internal List<Field> fields;
        }

        /// <summary>
        /// Bundles a WinRT random-access stream, an in-memory stream and a long position so they
        /// travel together as one object.
        /// </summary>
        internal sealed class StreamContext
        {
            internal IRandomAccessStream randomAccessStream;
            internal MemoryStream memoryStream;
            internal long position;
        }
    }
}
