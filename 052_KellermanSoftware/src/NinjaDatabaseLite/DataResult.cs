using System;
using System.Collections.Generic;


namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// The results of loading
    /// </summary>
    public class DataResult<T>
    {
        #region Public Variables
        /// <summary>
        /// The data
        /// </summary>
        public T Data;

        /// <summary>
        /// Different meta data about the object
        /// </summary>
        public Dictionary<string, string> MetaData = new Dictionary<string, string>();

        /// <summary>
        /// The format the data was stored in
        /// </summary>
        public EncodingFormat Format;

        /// <summary>
        /// The stored version number of the object - can be different than the version number in the assembly
        /// </summary>
        public decimal Version;

        /// <summary>
        /// The date the object was last modified
        /// </summary>
        public DateTime ModifiedDate;

        /// <summary>
        /// The size as stored - same as size on store unless compression used
        /// </summary>
        public long PlainSize;

        /// <summary>
        /// The size in storage
        /// </summary>
        public long StorageSize;
        #endregion

    }
}
