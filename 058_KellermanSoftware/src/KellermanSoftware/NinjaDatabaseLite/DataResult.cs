using System.Collections.Generic;

namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Container class for results when reading in data. If you set the DataDictionary on write, you will receive that information.
    /// </summary>
    /// <typeparam name="T">The Type of this data</typeparam>
    public class DataResult<T>
    {
        /// <summary>
        /// The data that was written or read back from storage
        /// </summary>
        public T Data;

        /// <summary>
        /// The method to encode this data (could be binary or xml)
        /// </summary>
        public EncodingFormat Format;

        /// <summary>
        /// The version number of this data
        /// </summary>
        public decimal Version;

        /// <summary>
        /// System datetime when saved
        /// </summary>
        public System.DateTime ModifiedDate;

        /// <summary>
        /// Metadata kept along with the data (n/a if you saved without the Data Dictionary)
        /// </summary>
        public Dictionary<string, string> MetaData = new Dictionary<string, string>();

        /// <summary>
        /// The number of bytes of data when saved
        /// </summary>
        public long PlainSize;

        /// <summary>
        /// The number of bytes after save compression
        /// </summary>
        public long StorageSize;
    }
}
