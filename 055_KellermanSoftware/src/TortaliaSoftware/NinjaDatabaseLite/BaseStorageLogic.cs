using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Handles all Stream operations and the step by step operations of saving and retrieving information
    /// </summary>
    /// <remarks>2.0</remarks>
    public abstract class BaseStorageLogic
    {
        /// <summary>
        /// Creates the storage logic
        /// </summary>
        protected BaseStorageLogic()
        {
        }

        /// <summary>
        /// Copies a source stream to a destination stream
        /// </summary>
        /// <param name="input">Source</param>
        /// <param name="output">Destination</param>
        /// <remarks>1.0</remarks>
        public void CopyStream(IStorageStream input, IStorageStream output)
        {
            // A fixed 32 KB buffer moves large data in chunks without loading it all into memory.
            byte[] buffer = new byte[32768];
            int read;

            // Reads until Read returns zero, so a source that returns fewer bytes than asked is
            // handled; only zero ends the copy. Neither stream is reset, flushed or closed here.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Writes only the count just read, since the tail of the buffer may hold bytes
                // from an earlier pass.
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Settings used by a storage operation
        /// </summary>
        internal sealed class StorageSettings
        {
            internal Compression Compression;
            internal Dictionary<Type, string> TypeNames;
            internal IStorage Storage;
            internal string Name;
            internal string Location;

            internal StorageSettings()
            {
            }
        }
    }
}
