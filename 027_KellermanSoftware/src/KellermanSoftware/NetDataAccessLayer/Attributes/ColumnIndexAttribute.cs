using System;

// ReSharper disable once CheckNamespace
namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// Used to define a singular column or plurality of columns as a unique
    /// index.  This is not supported for all database types yet.  When 
    /// supported, this attribute will automatically create a unique constraint
    /// for the table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnIndexAttribute : Attribute
    {
        /// <summary>
        /// A name for the index, which if empty will be automatically generated.  It is recommended
        /// to allow NetDataAccessLayer to name the index and leave an empty string.  If you 
        /// supply a name that matches from a previous iteration it will not be in a bad index
        /// in the database.  A shared naming scheme is important so the NetDataAccessLayer can
        /// approximate which indexes and automatically created.
        /// </summary>
        private string _indexName = string.Empty;

        /// <summary>
        /// Is this index unique?
        /// </summary>
        private readonly bool _isUnique;

        /// <summary>
        /// Is this index ascending?  Not all databases support this
        /// </summary>
        private bool _isAscending = true;

        ///<summary>
        ///Constructor
        /// </summary>
        public ColumnIndexAttribute()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ColumnIndexAttribute(bool isUnique)
        {
            // Only uniqueness is set; IsAscending stays true and IndexName stays empty.
            _isUnique = isUnique;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ColumnIndexAttribute(bool isUnique, bool isAscending, string indexName)
        {
            // indexName is stored as passed, so null replaces the empty-string default.
            _isUnique = isUnique;
            _isAscending = isAscending;
            _indexName = indexName;
        }

        /// <summary>
        /// Is this index unique?
        /// </summary>
        public bool IsUnique
        {
            get
            {
                // False when the parameterless constructor was used.
                return _isUnique;
            }
        }

        /// <summary>
        /// Is this index ascending?  Not all databases support this
        /// </summary>
        public bool IsAscending
        {
            get
            {
                // True unless the three-argument constructor passed false.
                return _isAscending;
            }
        }

        /// <summary>
        /// A name for the index, which if empty will be automatically generated.  It is recommended
        /// to allow NetDataAccessLayer to name the index and leave an empty string.  If you 
        /// supply a name that matches from a previous iteration it will not be in a bad index
        /// in the database.  A shared naming scheme is important so the NetDataAccessLayer can
        /// approximate which indexes and automatically created.
        /// </summary>
        public string IndexName
        {
            get
            {
                // Empty unless the three-argument constructor supplied a name.
                return _indexName;
            }
        }
    }
}
