/*
 * Abstracts the storage operations the database uses: directory copy, delete, create and existence
 * checks, file delete and existence checks, and opening streams and copying between them.
 */
using System;
using System.IO;

namespace TortaliaSoftware.NinjaDatabasePro
{
  public interface IStorage : IDisposable
  {
    void CopyDirectory(string source, string dest);

    void DeleteDirectory(string dir);

    IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess);

    void CopyStream(IStorageStream input, IStorageStream output);

    void DeleteFile(string file);

    bool DirectoryExists(string path);

    bool FileExists(string path);

    void CreateDirectory(string path);
  }
}
