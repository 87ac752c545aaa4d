using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using System.Collections.Generic;
using System.Text;
using TortaliaSoftware.Indexing;

namespace TortaliaSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// The common parts of an index
    /// </summary>
    public abstract class BaseIndex : IIndex
    {


        #region Declarations

        private string _className;
        /// <summary>
        /// Kept in a field of its own, not in the index definition.
        /// </summary>
        private bool _needsSorted;
        private bool _isDirty;
        private NinjaDbPro _databaseReference;
        /// <summary>
        /// IndexName and Style read and write this definition object, so those values live
        /// here rather than in fields of this class.
        /// </summary>
        private readonly RandomAccessStorageStream.IndexDefinition _indexDefinition = new RandomAccessStorageStream.IndexDefinition();

        #endregion

        #region Constructor

        /// <summary>
        /// Defaults for index 
        /// </summary>
        protected BaseIndex()
        {
            // A new index starts unique, flagged for sorting and not dirty; derived constructors
            // run after this and may override these.
            Style = IndexStyle.Unique;
            NeedsSorted = true;
            IsDirty = false;
        }

        #endregion

        #region PublicMethods

        ///<summary>
        ///Clears the lazy loaded values 
        ///</summary>
        public abstract void ClearLazyLoadedValues();

        ///<summary>
        ///Clears the index 
        ///</summary>
        public abstract void Clear();

        /// <summary>
        /// Deletes a primary key from the index
        /// </summary>
        public abstract void Delete(long primaryKey);

        /// <summary>
        /// Gets the primary keys associated with this index value
        /// </summary>
        public abstract List<long> GetPrimaryKeys(object indexValue);

        /// <summary>
        /// Gets all primary keys in descending order
        /// </summary>
        public abstract List<long> GetAllPrimaryKeysDescending();

        /// <summary>
        /// Gets all the primary keys in this index
        /// </summary>
        public abstract List<long> GetAllPrimaryKeys();

        /// <summary>
        /// Sorts the index
        /// </summary>
        public abstract void SortIndex();


        #endregion

        #region Properties

        /// <summary>
        /// The name of the index
        /// </summary>
        public virtual string IndexName
        {
            get
            {
                return _indexDefinition.Name;
            }

            set
            {
                _indexDefinition.Name = value;
            }
        }

        /// <summary>
        /// The name of the class
        /// </summary>
        public virtual string ClassName
        {
            get
            {
                return _className;
            }

            set
            {
                _className = value;
            }
        }

        ///<summary>
        ///True of the index is dirty 
        ///</summary>
        public virtual bool IsDirty
        {
            get
            {
                // IsDirty is kept in a field of its own, apart from the definition.
                return _isDirty;
            }

            set
            {
                _isDirty = value;
            }
        }

        /// <summary>
        /// The style of the index
        /// </summary>
        public virtual IndexStyle Style
        {
            get
            {
                return _indexDefinition.Style;
            }

            set
            {
                _indexDefinition.Style = value;
            }
        }

        /// <summary>
        /// True if the index needs sorted
        /// </summary>
        public virtual bool NeedsSorted
        {
            get
            {
                return _needsSorted;
            }

            set
            {
                _needsSorted = value;
            }
        }

        ///<summary>
        ///Set by the DB when used
        ///<para>Can be used by the developer to simplify the saving code </para>
        ///</summary>
        [IgnoreColumn]
        public virtual NinjaDbPro DatabaseReference
        {
            get
            {
                return _databaseReference;
            }

            set
            {
                _databaseReference = value;
            }
        }

        #endregion

        #region ProtectedMethods

        /// <summary>
        /// Common way to show a message (supports lists)
        /// </summary>
        protected static string BuildUniqueIndexViolationMessage(object indexValue, long primaryKey, string className, string indexName)
        {
            // Only an exact List<object> is treated as a composite key; a subclass of it or any
            // other collection type falls through to the single-value message.
            if (indexValue != null && indexValue.GetType() == typeof(List<object>))
            {
                StringBuilder keys = new StringBuilder();
                List<object> values = (List<object>)indexValue;

                foreach (object item in values)
                {
                    if (item != null)
                    {
                        // Each value is wrapped in braces with a trailing space, so two values 5
                        // and "a" give "{ 5 } { a } ".
                        keys.Append(string.Format("{{ {0} }} ", item.ToString()));
                    }
                    else
                    {
                        // A null member shows as "{ null }" so the position of each value in the
                        // key stays visible.
                        keys.Append(string.Format("{{ null }} "));
                    }
                }

                // The key text comes from the StringBuilder's ToString when formatted.
                return string.Format("Unique index violation for key {0} in row {1} in class {2}. The composite index is on {3})", new object[] { keys, primaryKey, className, indexName });
            }

            // A null single value formats as empty text, since string.Format writes null arguments
            // as empty.
            return string.Format("Unique index violation for key {0} in row {1} in class {2}. The index is on {3})", indexValue, primaryKey, className, indexName);
        }

        #endregion
    }
}
