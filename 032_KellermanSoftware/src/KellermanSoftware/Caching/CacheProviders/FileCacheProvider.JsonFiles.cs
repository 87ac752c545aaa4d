/*
 * Keeps cache items as files, one file per key, at the path MakeMd5Path builds from the key and
 * FolderPath. Add serializes an item to JSON, optionally compressed, and writes it to that path.
 * GetCacheItem reads the same file back through GetSerializedValue and deserializes it. Remove and
 * Exists work on that same path, and Flush empties or creates the folder. Any failure is logged
 * through Debug and then rethrown to the caller.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using KellermanSoftware.Caching.Extensions;
using KellermanSoftware.Common;

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    /// Stores and retrieves cache items in the Windows file system
    /// </summary>
    public partial class FileCacheProvider : StorageProvider
    {
        /// <summary>
        /// The full path to the folder where the cache items are stored
        /// Ex: "D:\Caching" or "~/appdata/Caching". 
        /// In Medium Trust you cannot write to a folder outside your website folder.
        /// </summary>
        public string FolderPath { get; set; }

        public FileCacheProvider()
        {
            // Flush swaps any "~" in this path for the application base directory.
            FolderPath = "c:\\caching\\";
        }

        public override bool CanCache<T>()
        {
            return true;
        }

        public override void Add(ICacheItem cacheItem)
        {
            // A null item or a null key gives a null path, so nothing is written and no error is
            // raised.
            var md5 = cacheItem?.Key?.MakeMd5Path(FolderPath);

            if (md5 != null)
            {
                try
                {
                    // UseCompression must be the same when the item is read back, because
                    // GetCacheItem deserializes with this same flag.
                    string json = Serializer.SerializeJson(cacheItem, this.UseCompression);
                    // WriteAllBytes overwrites an existing file, so adding a key that is already
                    // stored replaces the earlier item.
                    File.WriteAllBytes(md5 , json.ToByteArray());
                }
                catch (Exception ex)
                {
                    Debug("FileCacheProvider FAILED ON ADD: " + cacheItem.Key + " Error:" + ex.Message);

                    // A bare throw rethrows the logged exception with its original stack trace.
                    throw;
                }
            }
        }

        public override void Remove(ICacheItem cacheItem)
        {
            var md5 = cacheItem?.Key?.MakeMd5Path(FolderPath);

            if (md5 != null)
            {
                try
                {
                    // If the file is missing, the call does nothing, so removing a key that was
                    // never stored is not an error.
                    if (File.Exists(md5))
                    {
                        File.Delete(md5);
                    }
                }
                catch (Exception ex)
                {
                    Debug("FileCacheProvider FAILED ON REMOVE: " + cacheItem.Key + " Error:" + ex.Message);

                    throw;
                }

            }
        }


        public override bool Exists(string key)
        {
            var md5 = key.MakeMd5Path(FolderPath);

            if (md5 != null)
            {
                try
                {
                    return File.Exists(md5);
                }
                catch (Exception ex)
                {
                    Debug("FileCacheProvider FAILED ON EXISTS: " + key + " Error:" + ex.Message);
                    throw;
                }
            }

            return false;
        }

        public override ICacheItem GetCacheItem(string key)
        {
            try
            {
                var serialized = GetSerializedValue(key);
                // A null or empty result counts as a cache miss, and the method falls through to
                // return null.
                if (!string.IsNullOrEmpty(serialized))
                {
                    // The text is always deserialized as the concrete CacheItem type.
                    var cacheItem = Serializer.Deserialize<CacheItem>(serialized, this.UseCompression);

                    return cacheItem;
                }

            }
            catch (Exception ex)
            {
                Debug("FileCacheProvider FAILED ON GETCACHEITEM: " + key + " Error:" + ex.Message);

                throw;
            }

            return null;
        }

        public override void Flush()
        {
            // Every "~" becomes AppDomain.CurrentDomain.BaseDirectory, so a folder under the
            // application can be given as a relative path.
            var path = FolderPath.Replace("~", AppDomain.CurrentDomain.BaseDirectory);
            if (Directory.Exists(path))
            {
                var info = new DirectoryInfo(path);
                // GetFiles lists only the files directly in the folder, so subfolders and their
                // contents are left in place.
                var filePaths = info.GetFiles();
                foreach (var filePath in filePaths)
                {
                    File.Delete(filePath.FullName);
                }
            }
            else
            {
                // Creating a missing folder here lets later Add calls write into it.
                Directory.CreateDirectory(path);
            }

        }

        public override string GetSerializedValue(string key)
        {
            var md5 = key.MakeMd5Path(FolderPath);

            if (md5 != null)
            {
                try
                {
                    if (File.Exists(md5))
                    {
                        byte[] serialized = File.ReadAllBytes(md5);
                        // Returns the file's bytes as text through ToUtf8String; an absent file
                        // makes the method return null.
                        return serialized?.ToUtf8String();
                    }
                }
                catch (Exception ex)
                {
                    Debug("FileCacheProvider FAILED ON GETSERIALIZEDVALUE: " + key + " Error:" + ex.Message);

                    throw;
                }
            }

            return null;
        }
    }
}
