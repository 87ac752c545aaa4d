namespace KellermanSoftware.Serialization
{
    using System;

    #region Bytes Corrupted Exception

    /// <summary>
    /// The exception that is thrown when the bytes are corrupted
    /// </summary>
    public sealed class BytesCorruptedException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BytesCorruptedException" /> class.
        /// </summary>
        public BytesCorruptedException() 
        { 
        }

        #endregion
    }

    #endregion
}
