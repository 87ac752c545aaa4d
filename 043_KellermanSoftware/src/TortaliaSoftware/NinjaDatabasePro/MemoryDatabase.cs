using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Collections.Generic;
using TortaliaSoftware.Serialization;
using App.Indexing;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An in memory database.  No serialization occurs.
    /// </summary>
    public class MemoryDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        /// <summary>
        /// Unsupported, does nothing
        /// </summary>
        public void DeleteFile(string file)
        {
        }

        /// <summary>
        /// Unsupported, always returns false
        /// </summary>
        public bool DirectoryExists(string path)
        {
            // With no file system behind it, every existence check is false, so callers take their
            // not-found branch.
            return false;
        }

        /// <summary>
        /// Unsupported, always returns false
        /// </summary>
        public bool FileExists(string path)
        {
            // Always false, so callers never try to open an existing file here.
            return false;
        }

        /// <summary>
        /// Unsupported, does nothing
        /// </summary>
        public void CreateDirectory(string path)
        {
        }

        /// <summary>
        /// This factory method can be used to create an in memory stream
        /// </summary>
        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            // Every call returns a new stream object, and nothing here keeps it or looks it up by
            // path.
            return new MemoryStorageStream(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Unsupported, does nothing
        /// </summary>
        public void CopyDirectory(string sourceDir, string destDir)
        {
        }

        /// <summary>
        /// Unsupported, does nothing
        /// </summary>
        public void DeleteDirectory(string dir)
        {
        }

        /// <summary>
        /// Methods for IDisposable
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Holds the database, its schemas and the serializer
        /// </summary>
        internal sealed class DatabaseContext
        {
            /// <summary>
            /// Grouping these fields lets them be passed around together as one object.
            /// </summary>
            internal List<SchemaClass> schemas;
            internal NinjaDbPro database;
            internal Serializer serializer;
        }

        /// <summary>
        /// Caches attribute information per type
        /// </summary>
        internal sealed class PropertyCaches
        {
            /// <summary>
            /// Each map is keyed first by record type and then by property, so each type is scanned
            /// by reflection only once.
            /// </summary>
            internal Dictionary<Type, Dictionary<PropertyInfo, string>> captions;
            internal Dictionary<Type, Dictionary<PropertyInfo, object>> defaultValues;
            internal Dictionary<Type, List<PropertyInfo>> notNullProperties;
        }
    }
}
