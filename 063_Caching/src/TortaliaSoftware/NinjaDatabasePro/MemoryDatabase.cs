/*
 * A storage engine whose file-system operations do nothing: existence checks always report false,
 * and deletes, copies, creation and Dispose perform no work. Every stream request returns a new
 * empty in-memory stream. Since each StreamFactory call starts fresh, data written through one
 * stream cannot be read back through another.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using System.IO;

using Caching;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This storage engine will store all the data in memory for fast performance at the cost of not persisting data
    /// </summary>
    public class MemoryDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        public void DeleteFile(string file)
        {
            
        }

        public bool DirectoryExists(string path)
        {
            return false;
        }

        public bool FileExists(string path)
        {
            return false;
        }

        public void CreateDirectory(string path)
        {
            
        }

        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            return new MemoryStorageStream(path, fileMode, fileAccess);
        }

        public void CopyDirectory(string sourceDir, string destDir)
        {
            
        }

        public void DeleteDirectory(string dir)
        {
            
        }

        public void Dispose()
        {
            
        }

        internal sealed class ColumnCache
        {
            /// <summary>
            /// Neither dictionary is initialized here, so both stay null until assigned.
            /// </summary>
            internal Dictionary<Type, Dictionary<PropertyInfo, string>> ColumnNames;
            internal Dictionary<Type, Dictionary<PropertyInfo, int>> ColumnIndexes;
        }
    }
}
