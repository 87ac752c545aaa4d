/*
 * Shared helpers for local storage classes: a buffered copy between two storage streams, an
 * isolated-storage handle and root folder per instance, and static generic wrappers that pass
 * their arguments straight to Monitor, Path, Convert, string, DateTime, Stream and StringBuilder
 * calls, or set an Encryption salt and run a Compression. String-typed generic arguments are cast
 * through object, so a non-string argument throws InvalidCastException. The wrappers keep no
 * state, so their results and exceptions are those of the call they forward to. LockObject and
 * UnlockObject must be paired on the same target by the same thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Base class with common local storage methods
    /// </summary>
    public abstract class BaseStorageLogic
    {
        internal sealed class IndexTable
        {
            internal int[] Indexes;
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime order these fields as it likes. As a struct, each copy
        /// holds its own field values, while the reference-typed members still point at the same
        /// objects.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct StorageContext
        {
            internal Serializer Serializer;
            internal Encryption Encryption;
            internal IStorage Storage;
            internal EncodingFormat Format;
            internal string Folder;
            internal string FileName;
        }

        /// <summary>
        /// Copies from one Stream to another
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        public  void CopyStream(IStorageStream input, IStorageStream output)
        {
            // One 32 KB buffer is reused for every chunk, so memory use stays the same whatever
            // the stream length.
            var buffer = new byte[32768];
            int read;
            // The loop ends when Read returns 0, and only the bytes actually read are written. For
            // example, 40000 bytes go across as 32768 and then 7232, with no stale buffer bytes.
            // Copying starts at the input's current position, and neither stream is flushed or
            // closed.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Not assigned in this class; PathExists takes its store as a parameter instead of reading
        /// this field.
        /// </summary>
        internal  System.IO.IsolatedStorage.IsolatedStorageFile StorageFile;
        internal  string RootFolder;

        [System.Security.SecuritySafeCritical]
        static internal void LockObject<T0>(T0 lockTarget, ref bool lockTaken, char key1, int key2)
        {
            // Enter sets lockTaken to true only once the lock is held, so the caller can release
            // it in a finally block only when the flag is true. The flag must be false on entry.
            Monitor.Enter((object)lockTarget, ref lockTaken);
        }

        [System.Security.SecuritySafeCritical]
        static internal bool PathExists<T0, T1>(T1 store, T0 path, int key1, short key2)
            where T0 : class
            where T1 : System.IO.IsolatedStorage.IsolatedStorageFile
        {
            string pathText = (string)(object)path;
            // True when the path names either a file or a directory in the store.
            return store.FileExists(pathText) || store.DirectoryExists(pathText);
        }

        [System.Security.SecuritySafeCritical]
        static internal byte[] DecodeBase64<T0>(T0 text, char key1, int key2) where T0 : class
        {
            // Invalid Base64 input throws FormatException.
            return Convert.FromBase64String((string)(object)text);
        }

        [System.Security.SecuritySafeCritical]
        static internal long SeekStream<T0>(T0 stream, long offset, System.IO.SeekOrigin origin, int key1, int key2) where T0 : System.IO.Stream
        {
            // Returns the stream's new position.
            return stream.Seek(offset, origin);
        }

        [System.Security.SecuritySafeCritical]
        static internal string CombinePaths<T0, T1>(T1 first, T0 second, int key1, char key2) where T0 : class where T1 : class
        {
            // If the second part is rooted, Path.Combine returns it alone and drops the first
            // part.
            return System.IO.Path.Combine((string)(object)first, (string)(object)second);
        }

        [System.Security.SecuritySafeCritical]
        static internal void UnlockObject<T0>(T0 lockTarget, char key1, short key2)
        {
            // Throws SynchronizationLockException if the current thread does not hold the lock.
            Monitor.Exit((object)lockTarget);
        }

        [System.Security.SecuritySafeCritical]
        static internal void WriteStreamByte<T0>(T0 stream, byte value, char key1, int key2) where T0 : System.IO.Stream
        {
            stream.WriteByte(value);
        }

        [System.Security.SecuritySafeCritical]
        static internal string FormatString<T0, T1, T2>(T1 format, T0 arg0, T2 arg1, int key1, short key2) where T1 : class
        {
            // For example, "{0}-{1}" with 3 and "a" gives "3-a".
            return string.Format((string)(object)format, (object)arg0, (object)arg1);
        }

        [System.Security.SecuritySafeCritical]
        static internal string[] SplitString<T0>(T0 text, char[] separators, System.StringSplitOptions options, short key1, short key2) where T0 : class
        {
            // With RemoveEmptyEntries, "a,,b" split on ',' gives two items instead of three.
            return ((string)(object)text).Split(separators, options);
        }

        [System.Security.SecuritySafeCritical]
        static internal string FormatWith<T0, T1>(T0 format, T1 arg0, int key1, char key2) where T0 : class
        {
            return string.Format((string)(object)format, (object)arg0);
        }

        [System.Security.SecuritySafeCritical]
        static internal decimal ParseDecimal<T0>(T0 text, int key1, int key2) where T0 : class
        {
            // Parsing uses the current culture, and a null string gives 0.
            return Convert.ToDecimal((string)(object)text);
        }

        [System.Security.SecuritySafeCritical]
        static internal System.DateTime ParseDate<T0, T1, T2>(T1 text, T2 format, T0 provider, int key1, char key2)
            where T0 : System.IFormatProvider
            where T1 : class
            where T2 : class
        {
            // Throws FormatException unless the text matches the format exactly.
            return System.DateTime.ParseExact((string)(object)text, (string)(object)format, provider);
        }

        [System.Security.SecuritySafeCritical]
        static internal char GetCharAt<T0>(T0 text, int index, char key1, char key2) where T0 : class
        {
            return ((string)(object)text)[index];
        }

        [System.Security.SecuritySafeCritical]
        static internal System.Text.StringBuilder AppendChar<T0>(T0 builder, char value, char key1, char key2) where T0 : System.Text.StringBuilder
        {
            return builder.Append(value);
        }

        [System.Security.SecuritySafeCritical]
        static internal void SetSalt<T0, T1>(T0 encryption, T1 salt, short key1, char key2)
            where T0 : Encryption
            where T1 : class
        {
            // Changes the salt on the passed Encryption object, so it applies to every later use
            // of that object.
            encryption.Salt = (string)(object)salt;
        }

        [System.Security.SecuritySafeCritical]
        static internal byte[] CompressData<T0>(T0 compression, byte[] data, short key1, char key2) where T0 : Compression
        {
            return compression.CompressBytes(data);
        }
    }
}
