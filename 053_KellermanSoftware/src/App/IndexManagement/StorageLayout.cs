using System;

#region Namespace
namespace App.IndexManagement
{
    #region StorageLayout
    /// <summary>
    /// This class holds the location information for an instance of a class including type and file information for serialization
    /// </summary>
    internal sealed class StorageLayout
    {
        /// <summary>
        /// Constructor values are kept under these names: the type hash in width, the type name
        /// length in height, the file position in origin, and the object length in size.
        /// </summary>
        private int _width;

        private int _height;

        private Int64 _origin;

        private Int64 _size;

        private Int64 _capacity;

        private Int64 _reserve;

        #region Constructor
        /// <summary>
        /// Constructor to create an index with the necessary file and type values only
        /// </summary>
        /// <param name="typeHashCode">Hash of the type</param>
        /// <param name="typeNameLength">Non-serialized length of the type name</param>
        /// <param name="fileLocation">location of the object in the file</param>
        /// <param name="objectLength">the length of the serialized object</param>
        /// <param name="key">key value</param>
        /// <param name="auto">auto generated key</param>
        public StorageLayout(int typeHashCode, int typeNameLength, Int64 fileLocation, Int64 objectLength, Int64 key = 0, Int64 auto = 0)
        {
            SetWidth(typeHashCode);
            SetHeight(typeNameLength);
            SetOrigin(fileLocation);
            SetSize(objectLength);
            // Only the key and auto values stay writable after construction, through their public
            // setters. The other four are fixed once built.
            SetCapacity(key);
            // Both optional values default to zero when not given.
            SetReserve(auto);
        }
        #endregion

        public int GetWidth()
        {
            return _width;
        }

        private void SetWidth(int value)
        {
            _width = value;
        }

        public int GetHeight()
        {
            return _height;
        }

        private void SetHeight(int value)
        {
            _height = value;
        }

        public Int64 GetOrigin()
        {
            return _origin;
        }

        private void SetOrigin(Int64 value)
        {
            _origin = value;
        }

        public Int64 GetSize()
        {
            return _size;
        }

        private void SetSize(Int64 value)
        {
            _size = value;
        }

        public Int64 GetCapacity()
        {
            return _capacity;
        }

        public void SetCapacity(Int64 value)
        {
            _capacity = value;
        }

        public Int64 GetReserve()
        {
            return _reserve;
        }

        public void SetReserve(Int64 value)
        {
            _reserve = value;
        }

        internal struct Cursor
        {
            internal Int64 Amount;
        }
    }
    #endregion
}
#endregion
