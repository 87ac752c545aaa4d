using System;
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// An index is capable of caching specific records for fast lookups 
    /// </summary>
    ///<typeparam name="T"> Class type, Use TortaliaSoftware.NinjaWinRTDatabase.Indices.[IndexName].[IndexName]Attribute for prefilled templates of the TIndex </typeparam>
    public abstract class BaseCompositeIndex<T> : BaseIndex, ICompositeIndex where T : class, new()
    {

        #region Properties

        /// <summary>
        /// The properties that make up the composite index
        /// </summary>
        public List<string> Properties
        {
            get
            {
                return _properties;
            }

            set
            {
                // The list is stored as given, not copied; changes made to it by the caller show
                // up in the index.
                _properties = value;
            }
        }

        /// <summary>
        /// Holds the properties as an array
        /// </summary>
        public abstract Dictionary<long, string> SerializedDictionary { get; set; }

        #endregion

        #region Declarations

        private List<string> _properties;

        #endregion

        #region Public Methods

        /// <summary>
        /// Inserts into the index
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValues"></param>
        public abstract void Insert(long primaryKey, List<object> indexValues);

        /// <summary>
        /// Updates the index based on primary key
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValues"></param>
        public abstract void Update(long primaryKey, List<object> indexValues);

         ///<summary>
        ///Queries the index and returns records 
        ///</summary>
        public abstract List<CompositeIndexRecord<T>> Query();

        /// <summary>
        /// Gets a generic list of all records in this index who have the exact specified keys
        /// <para> Record.Item[x] corresponds to Properties[x] </para>
        /// </summary>
        public abstract List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues);


        #endregion
    }
}
