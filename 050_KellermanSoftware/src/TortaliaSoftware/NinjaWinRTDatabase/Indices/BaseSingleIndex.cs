using System;
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaWinRTDatabase.Indices
{
    ///<summary>
    ///Support for a single field index
    ///</summary>
    ///<typeparam name="T"> Class type, Use TortaliaSoftware.NinjaWinRTDatabase.Indices.[IndexName].[IndexName]Attribute for prefilled templates of the TIndex </typeparam>
    public abstract class BaseSingleIndex<T, TIndex> : BaseIndex, ISingleIndex where T : class, new()
    {
        #region Properties

        /// <summary>
        /// The singular property that determines index key
        /// </summary>
        public string PropertyName
        {
            get
            {
                return _propertyName;
            }

            set
            {
                // Stored as given; this name picks the property of T whose value becomes the key.
                _propertyName = value;
            }
        }

        /// <summary>
        /// Holds the index as an array
        /// </summary>
        public abstract Dictionary<long, TIndex> SerializedDictionary { get; set; }

        #endregion

        #region Declarations

        private string _propertyName;

        #endregion

        #region Public Methods

        /// <summary>
        /// Insert the value and primary key into the index
        /// </summary>
        public abstract void Insert(long primaryKey, object indexValue);

        /// <summary>
        /// Updates the row in the index with a new value
        /// </summary>
        public abstract void Update(long primaryKey, object indexValue);

        ///<summary>
        ///Queries the index and returns records 
        ///</summary>
        public abstract List<SingleIndexRecord<T, TIndex>> Query();

        /// <summary>
        /// Gets a generic list of all records in this index who have the exact field value
        /// </summary>
        public abstract List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue);

        #endregion
    }
}
