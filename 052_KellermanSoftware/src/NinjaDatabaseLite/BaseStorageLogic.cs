/*
 * Abstract base for storage logic that holds an isolated storage file and path, copies one storage
 * stream into another in fixed-size chunks, and nests a holder for storage settings.
 */
using System;
using KellermanSoftware.Serialization;
using System.Collections.Generic;
using System.IO.IsolatedStorage;


namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// The base logic for storing objects
    /// </summary>
    public abstract class BaseStorageLogic
    {
        #region Member Variables
        internal IsolatedStorageFile _store;
        internal string _path;
        #endregion

        #region Constructor
        protected BaseStorageLogic()
        {
        }
        #endregion

        #region Public Methods
        public void CopyStream(IStorageStream input, IStorageStream output)
        {
            // The 32 KB buffer is reused on each pass, so memory use stays the same whatever the
            // input size.
            byte[] buffer = new byte[32 * 1024];
            int bytesRead;

            // The loop stops once Read returns zero or less.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Only bytesRead bytes are written, so a short final read does not copy leftover
                // bytes from an earlier, longer read.
                output.Write(buffer, 0, bytesRead);
            }
        }
        #endregion

        #region Nested Types
        internal sealed class StorageSettings
        {
            internal int Options;
            internal Compression Compression;
            internal Dictionary<Type, string> TypeNames;
            internal IStorage Storage;
            internal decimal Version;

            internal StorageSettings()
            {
            }
        }
        #endregion
    }
}
