using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using KellermanSoftware.Serialization;
using SecureStorage;
using StringLookup = SecureStorage.ByteStreamHelpers.StringLookup;

namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Stores objects in a storage location with optional compression and encryption
    /// </summary>
    public class NinjaDb  : IDisposable
    {
        private int _headerSize;
        private Compression _compression;
        private Dictionary<Type, string> _dictionaryOfRegisteredTypes;
        private string _databaseName;
        private decimal _databaseVersion;
        private BaseStorageLogic.StorageContext _context;
        /// <summary>
        /// Static, so one lock is shared by every NinjaDb instance; calls on separate databases
        /// still run one at a time.
        /// </summary>
        private static readonly Object _locker = new Object();

        /// <summary>
        /// The name of the database
        /// </summary>
        public String DatabaseName
        {
            get { return _databaseName; }
            set
            {
                lock (_locker)
                {
                    _databaseName = value;

                    // The storage directory follows the database name, so file paths built from
                    // DatabaseName resolve inside it.
                    if (Storage != null)
                        Storage.StorageDirectory = value;
                    
                    // Reading Storage creates an IsolatedStorageDatabase when none is set, so the
                    // directory check always has a target; a missing directory is created on
                    // assignment.
                    if (!Storage.DirectoryExists(_databaseName))
                        Storage.CreateDirectory(_databaseName);
                }
            
            }
        }

        /// <summary>
        /// A interface allowing this database to save data to a variety of storage sources
        /// </summary>
        public IStorage Storage
        {
            get
            {
                // Storage is created lazily, so a database with no storage supplied falls back to
                // isolated storage on first use.
                if (_context.Storage == null) _context.Storage = new IsolatedStorageDatabase();
                return _context.Storage;
            }
            set { _context.Storage = value as IStorage; }
        }

        /// <summary>
        /// Identifies the encoding format of any records loaded or saved with this NinjaDb object
        /// </summary>
        public EncodingFormat Format
        {
            get { return _context.Format; }
            set { _context.Format = value; }
        }

        /// <summary>
        /// The current version of the database file
        /// </summary>
        public decimal DatabaseVersion
        { 
            get { return _databaseVersion; }
            private set { _databaseVersion = value; }
        }

        /// <summary>
        /// The password to encrypt the results with when loading or saving.  
        /// NOTE:  This must be the same password each time to read data back out.
        /// NOTE:  To save encrypted data you must set Format to an encrypted value
        /// </summary>
        public String EncryptionPassword
        {
            // The password is kept in the context's Folder slot; RemoveHeader and AddHeaderToBytes
            // read it back through this property.
            get{return _context.Folder;}
            set { _context.Folder = value; }
        }

        /// <summary>
        /// The salt used when encrypting data.
        /// NOTE:  Use a unique value to prevent dictionary-based attacks.
        /// </summary>
        public string EncryptionSalt
        {
            // The salt is kept in the context's FileName slot and is copied onto the encryption
            // object before every encrypt or decrypt.
            get{ return _context.FileName; }
            set { _context.FileName = value; }
        }
      
        #region Constructors

        /// <summary>
        /// Create a NinjaDb object
        /// NOTE: This provides access to the free version of the Ninja Database API
        /// </summary>
        public NinjaDb()
        {
            // The serializer is set before Initialize so it exists even if the license check
            // throws part-way through construction.
            _context.Serializer = new Serializer();

            lock (_locker)
            {
                Initialize(StringLookup.DecodeString(0, 'ò', 1272036358, 11L), StringLookup.DecodeString(3, '8', 1272036357, 10L));
                PostConstructTasks();
            }
        }


        /// <summary>
        /// Create a NinjaDb object using a custom storage method, username and license key
        /// NOTE: This provides access to the entire version of the Ninja Database API
        /// </summary>
        public NinjaDb(IStorage storage, string userName, string licenseKey)
        {
            _context.Serializer = new Serializer();

            lock (_locker)
            {
                // Throws before any storage is touched if the user name and key are rejected.
                Initialize(userName, licenseKey);
                
                // Storage must be assigned before PostConstructTasks, because setting DatabaseName
                // there creates the database directory in whichever storage is current.
                _context.Storage = storage;
                PostConstructTasks();
            }
        }

        /// <summary>
        /// Create a NinjaDb object using  username and license key
        /// NOTE: This provides access to the entire version of the Ninja Database API
        /// </summary>
        public NinjaDb(string userName, string licenseKey)
        {
            _context.Serializer = new Serializer();

            lock (_locker)
            {
                Initialize(userName, licenseKey);
                PostConstructTasks();
            }
        }

       

        /// <summary>
        /// Initialize the request
        /// </summary>
        private void Initialize(string userName, string licenseKey)
        { 
            var licenseHelper = new IsolatedCipherStore();
            // On failure the exception carries the helper's status message, and the object is
            // never fully constructed.
            if (!licenseHelper.TryFindEntry(StringLookup.DecodeString(7, '3', 1272036607, 13L), StringLookup.DecodeString(0, '+', 1272036692, 11L), userName, licenseKey))
                throw new Exception(licenseHelper.statusMessage);
        }


        /// <summary>
        /// Perform initialization that is common to all constructors
        /// </summary>
        private void PostConstructTasks()
        {
            //Instance the encryption class
            _context.Encryption = new Encryption();

            //Instance the compression class
            _compression = new Compression();

            // The version must be set before the header size is measured, because the header
            // starts with the version text.
            DatabaseVersion = 1.0m;
            // The header size is measured once here and used as the payload offset for every later
            // save and load.
            _headerSize = GetCurrentHeaderBytes().Length;
            DatabaseName = StringLookup.DecodeString(6, '¥', 1272036674, 7L);
            // New instances write unencrypted, uncompressed data until Format is changed.
            Format = EncodingFormat.Plain;

            //Security
            EncryptionPassword = string.Empty;
            EncryptionSalt = StringLookup.DecodeString(8, 'j', 1272036710, 15L);
        }
      
        #endregion

        /// <summary>
        /// Dispose of this object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose of this object
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Disposes only the storage; the instance holds no other disposable resources.
            lock (_locker)
            {
                if (_context.Storage != null) 
                    _context.Storage.Dispose();
            }

            if (disposing) GC.SuppressFinalize(this);
        }

        #region Public Methods

        
        /// <summary>
        /// Retrieve all of the registered types in the database
        /// </summary>
        public Dictionary<Type, string> GetRegisteredTypes()
        {
            Object result;

            lock(_locker)
            {
                // The registry file is read only on the first call; later calls reuse the cached
                // dictionary.
                LoadTypeCache();
                // This returns the live cache, not a copy, so changes by the caller affect later
                // saves and lookups.
                result = _dictionaryOfRegisteredTypes;
            }

            return result as Dictionary<Type, string>;
        }

        /// <summary>
        /// Save the object of type T to disk without metadata
        /// NOTE: A copy of the objects type is saved so that the object can be deserialized when loaded
        /// </summary>
        public void Save<T>(T item)
        {
            // Saves with an empty metadata dictionary, so any earlier metadata for this type is
            // replaced rather than kept.
            lock (_locker) SaveWithMetaData(item, new Dictionary<string, string>());
        }


        /// <summary>
        /// Save an object with user defined metadata to disk
        /// </summary>
        public void SaveWithMetaData<T>(T item, Dictionary<string, string> metaData)
        {
            Object type;

            lock (_locker)
            {
                type = typeof (T);
                // Registering a new type writes the registry file at once, before the object
                // itself is saved.
                RegisterType(type as Type);
                SaveWithMetaData(item, _dictionaryOfRegisteredTypes[(Type)type], metaData);
            }
        }

        /// <summary>
        /// Save the object of type T to disk and specify a file name to save it as
        /// NOTE: A copy of the objects type is saved so that the object can be deserialized when loaded
        /// </summary>
        public void Save<T>(T item, string fileName)
        {
            lock (_locker)
            {
                SaveWithMetaData(item, Path.Combine(DatabaseName, fileName));
                // An empty metadata file is written so an earlier metadata file for this name does
                // not survive the new save.
                SaveWithMetaData(new Dictionary<string, string>(), Path.Combine(DatabaseName, GetTypeMetaDataFileName(fileName)));
            }
        }


        /// <summary>
        /// Save an object with user defined metadata to disk using the specified file name
        /// </summary>
        public void SaveWithMetaData<T>(T item, string fileName, Dictionary<string, string> metaData)
        {
            lock (_locker)
            {
                SaveWithMetaData(item, Path.Combine(DatabaseName, fileName));

                // With null metadata the existing metadata file is left as it is; an empty
                // dictionary overwrites it.
                if (metaData != null) SaveWithMetaData(metaData, Path.Combine(DatabaseName, GetTypeMetaDataFileName(fileName)));
            }
        }

        /// <summary>
        /// Return the objects stored on disk with no metadata
        /// </summary>
        public T Load<T>()
        {
            Object resultObject;
            Object result;

            lock (_locker)
            {
                result = LoadWithMetaData<T>();

                // Anything other than a loaded result, such as an unregistered type or an empty
                // file, gives default(T).
                if (result is DataResult<T>)
                    resultObject = (result as DataResult<T>).Data;
                else
                    resultObject = default(T);                    
            }

            return (T)resultObject;
        }


        /// <summary>
        /// Return an object and its metadata
        /// </summary>
        public DataResult<T> LoadWithMetaData<T>()
        {
            Object result;
            MemberInfo type;

            lock (_locker)
            {
                type = typeof(T);

                // An unregistered type returns null without touching any data file.
                if (IsRegisteredType(type as Type))
                    result = LoadWithMetaData<T>(_dictionaryOfRegisteredTypes[(Type)type]);
                else
                    result = null;                
            }

            return result as DataResult<T>;
        }

        /// <summary>
        /// Return the objects stored on disk with no metadata
        /// </summary>
        public T Load<T>(string fileName)
        {
            Object result;
            Object loaded;

            lock (_locker)
            {
                loaded = LoadDataResult<T>(Path.Combine(DatabaseName, fileName));

                if (loaded is DataResult<T>)
                    result = ((DataResult<T>)loaded).Data;
                else
                    result = default(T);
            }

            return (T)result;
        }


        /// <summary>
        /// Return an object and metadata
        /// </summary>
        public DataResult<T> LoadWithMetaData<T>(string fileName)
        {
            Object result;

            lock (_locker)
            {
                result = LoadDataResult<T>(Path.Combine(DatabaseName, fileName));

                if (result is DataResult<T>)
                    (result as DataResult<T>).MetaData = GetMetaData(Path.Combine(DatabaseName, GetTypeMetaDataFileName(fileName)));
            }

            return result as DataResult<T>;
        }

        /// <summary>
        /// Delete all objects of type T
        /// </summary>
        public void Delete<T>()
        {
            MemberInfo type;

            lock (_locker)
            {
                type = typeof (T);

                // The registry is rewritten only when the type was registered; otherwise nothing
                // is deleted.
                if (IsRegisteredType(type as Type))
                {
                    //Delete all of the data
                    Delete(_dictionaryOfRegisteredTypes[(Type) type]);

                    //Delete the registration entry
                    _dictionaryOfRegisteredTypes.Remove(type as Type);

                    //Resave type
                    SaveTypeData();
                }
            }
        }

        /// <summary>
        /// Delete a file from disk
        /// </summary>
        public void Delete(string fileName)
        {
            Object file;

            lock (_locker)
            {
                file = Path.Combine(DatabaseName, fileName);
                // A missing file is ignored rather than reported.
                if (Storage.FileExists(file as string)) Storage.DeleteFile(file as string);
            }
        }

        /// <summary>
        /// Backup the entire database to a different location
        /// </summary>
        public void Backup(int backupNumber)
        {
            // A backup goes to a sibling directory named after the database and number; database
            // "Db" with number 2 goes to "Db_2". An existing backup with that number is copied
            // over.
            lock (_locker) Storage.CopyDirectory(DatabaseName, GetBackupDir(backupNumber));
        }

        /// <summary>
        /// Restore the entire database from a different location
        /// </summary>
        public void Restore(int backupNumber)
        {
            // Copies the numbered backup directory back over the current database directory.
            lock (_locker) Storage.CopyDirectory(GetBackupDir(backupNumber), DatabaseName);
        }

        #endregion

        #region Static Helpers

        /// <summary>
        /// Copy all directories and files from one storage to another
        /// </summary>
        public static void CopyStorage(IStorage sourceStorage, IStorage destinationStorage)
        {
            var directories = sourceStorage.GetDirectoryNames("*");

            foreach (object directory in directories as string[])
            {
                // Destination paths are rooted in the destination StorageDirectory, while source
                // paths are used as returned by the source storage.
                if (!destinationStorage.DirectoryExists(Path.Combine(destinationStorage.StorageDirectory, (string) directory)))
                    destinationStorage.CreateDirectory(Path.Combine(destinationStorage.StorageDirectory, (string) directory));

                var files = sourceStorage.GetFileNames(Path.Combine((string) directory, StringLookup.DecodeString(0, 'Ò', 1272036736, 9L)));

                foreach (string fileName in files)
                {
                    var bytes = sourceStorage.GetFileBytes(Path.Combine((string) directory, fileName));

                    // Files that return no bytes are skipped, not written as empty files.
                    if (bytes != null)
                        destinationStorage.SaveFileBytes
                            ((byte[]) bytes, Path.Combine(Path.Combine(destinationStorage.StorageDirectory, (string) directory), fileName));
                }
            }
        }

        /// <summary>
        /// Get the backup directory name
        /// </summary>      
        private string GetBackupDir(int n)
        {
           // With n = 3 and DatabaseName "Db" this yields "Db_3".
           return String.Format("{0}_{1}", DatabaseName, n);
        }

        /// <summary>
        /// Load a dictionary of the registered types in the Ninja Database
        /// </summary>
        private void LoadTypeCache()
        {
            // The cache is built only once per instance; later calls do not reread the registry
            // file.
            if (_dictionaryOfRegisteredTypes == null)
            {
                _dictionaryOfRegisteredTypes = new Dictionary<Type, string>();

                var result = LoadDataResult<Dictionary<string, string>>(Path.Combine(DatabaseName, StringLookup.DecodeString(5, '¯', 1272036822, 2L)));

                // A missing or empty registry file leaves the cache empty but not null, so later
                // lookups need no null check.
                if (result == null) return;
                foreach (var key in result.Data.Keys)
                    _dictionaryOfRegisteredTypes.Add(IsolatedStorageDatabase.ResolveType(key, 31, 32), result.Data[key]);

            }
        }
        
        /// <summary>
        /// Helper function to determine if a Type is registered in the database
        /// </summary>
        private bool IsRegisteredType(Type typeValue)
        {
            GetRegisteredTypes();
            return _dictionaryOfRegisteredTypes.ContainsKey(typeValue);
        }

        /// <summary>
        /// Checks if a type is registered in the database.  If it is not, it gets registered.
        /// </summary>
        private void RegisterType(Type typeValue)
        {
            if (!IsRegisteredType(typeValue))
            {
                //Create a file name for the type
                var fileName = "objrev" + Guid.NewGuid();
                _dictionaryOfRegisteredTypes.Add(typeValue, fileName);
                // The registry is saved immediately so the new mapping exists on disk before any
                // object of that type is written.
                SaveTypeData();
            }
        }

        /// <summary>
        /// Save our type cache
        /// </summary>
        private void SaveTypeData()
        {
            var typesToSave = new Dictionary<string, string>();

            foreach (var type in _dictionaryOfRegisteredTypes.Keys)
                typesToSave.Add(IsolatedStorageDatabase.GetTypeAssemblyName(type, 473, 'ƕ'), _dictionaryOfRegisteredTypes[type]);

            SaveWithMetaData(typesToSave, Path.Combine(DatabaseName, StringLookup.DecodeString(2, 'y', 1272036817, 1L)));


        }

       
        /// <summary>
        /// Load an object from file with metadata
        /// </summary>      
        private DataResult<TypeToReturn> LoadDataResult<TypeToReturn>(string fileName)
        {
            var bytes = LoadFile(fileName);

            return LoadWithMetaData<TypeToReturn>(bytes);
        }


        /// <summary>
        /// Load an object from file with metadata
        /// </summary>
        private DataResult<TypeToReturn> LoadWithMetaData<TypeToReturn>(byte[] data)
        {
            DataResult<TypeToReturn> returnValue;
            MemoryStream memStream;

            // A file that did not exist comes back from LoadFile as zero bytes, so both checks map
            // "no data" to null.
            if (data == null) return null;
            if (data.Length == 0) return null;

            //Create a new return object
            returnValue = new DataResult<TypeToReturn> { StorageSize = data.Length };

            //Remove the format header
            data = RemoveHeader(data);
            returnValue.PlainSize = data.Length - _headerSize;

            //Get the version
            var version = Encoding.UTF8.GetString(data, 0, 5);
            returnValue.Version = decimal.Parse(IsolatedStorageDatabase.NormalizeFileName(version, 499, 'ǻ'));

            //Get the modified date
            var dateResult = Encoding.UTF8.GetString(data, 5, StringLookup.DecodeString(7, '¯', 1272036889, 14L).Length);
            // The date is parsed with the invariant culture, so its format must match the one it
            // was written with.
            returnValue.ModifiedDate = DateTime.ParseExact(dateResult, StringLookup.DecodeString(3, 'z', 1272036893, 11L), CultureInfo.InvariantCulture);

            //Get the data
            memStream = new MemoryStream();
            // The payload starts right after the fixed-size header measured at construction.
            memStream.Write(data, _headerSize, data.Length - _headerSize);
            memStream.Seek(0, SeekOrigin.Begin);

            //Return fully deserialized object
            returnValue.Data = _context.Serializer.Deserialize<TypeToReturn>(memStream.ToArray());

            return returnValue;
        }

        /// <summary>
        /// Save the object with metadata
        /// </summary>
        private void SaveWithMetaData<T>(T item, string fileName)
        {
            SaveFile(GetBytesWithMetaData(item), fileName);
        }

        /// <summary>
        /// Get the metadata from the database
        /// </summary>      
        private Dictionary<string, string> GetMetaData(string fileName)
        {
            var bytes = LoadFile(fileName);

            if (bytes == null) return null;

            if (bytes.Length == 0)
                return null;
            
            bytes = RemoveHeader(bytes);

            var memStream = new MemoryStream();
            // The same layout as object files: the header is skipped and only the serialized
            // dictionary is read.
            memStream.Write(bytes, _headerSize, bytes.Length - _headerSize);           
            memStream.Seek(0, SeekOrigin.Begin);

            return _context.Serializer.Deserialize<Dictionary<string, string>>(memStream.ToArray());
        }

        /// <summary>
        /// Get the objects bytes
        /// </summary>
        private byte[] GetBytesWithMetaData<T>(T item)
        {
            var resultBytes = new List<byte>();

            // The format byte is written first and never encrypted or compressed, so a loader can
            // decode the file whatever the current Format is.
            resultBytes.Add(GetCurrentHeader());
            var headerBytes = GetCurrentHeaderBytes();
            var serialized = _context.Serializer.Serialize(item);

            // The version and date header is compressed and encrypted together with the payload.
            var combined = AddHeaderToBytes(headerBytes, (byte[]) serialized);

            resultBytes.AddRange(combined);

            return resultBytes.ToArray();
        }


        /// <summary>
        /// Remove the database header from an array of byte
        /// </summary>       
        private byte[] RemoveHeader(byte[] bytes)
        {
            // The first byte is the format the file was written with, not the current Format of
            // this instance.
            var returnValue = new byte[bytes.Length-1];
            var format = (EncodingFormat) bytes[0];
            Array.Copy(bytes, 1, (byte[]) returnValue, 0, bytes.Length-1);

            // Decryption runs before decompression, the reverse of the order used when saving.
            if (format == EncodingFormat.AesEncrypted || format == EncodingFormat.AesEncryptedAndLzoCompressed)
            {
                // Reading an encrypted file with no password throws ArgumentException instead of
                // returning undecoded bytes.
                if (!String.IsNullOrEmpty(EncryptionPassword))
                {
                    _context.Encryption.Salt = EncryptionSalt;
                    returnValue = _context.Encryption.DecryptBytes((byte[])returnValue, EncryptionPassword);
                }
                else
                    throw new ArgumentException("EncryptionPassword");
            }

            if (format == EncodingFormat.LzoCompressed || format==EncodingFormat.AesEncryptedAndLzoCompressed)
                returnValue = _compression.DecompressBytes((byte[]) returnValue);
            
            return (byte[])returnValue;
        }

        /// <summary>
        /// Add the Ninja Header to the byte stream and apply compression and encryption
        /// </summary>        
        private byte[] AddHeaderToBytes(byte[] headerBytes, byte[] dataBytes)
        {
            var combinedBytes = new byte[headerBytes.Length + dataBytes.Length];
            headerBytes.CopyTo(combinedBytes, 0);
            // The payload goes at the header size measured at construction, which matches
            // headerBytes only while the header length stays unchanged.
            dataBytes.CopyTo(combinedBytes, _headerSize);

            // Compression runs before encryption, because encrypted output does not compress well;
            // RemoveHeader undoes these in reverse.
            if (Format == EncodingFormat.LzoCompressed || Format == EncodingFormat.AesEncryptedAndLzoCompressed)
                combinedBytes = _compression.CompressBytes(combinedBytes);

            if (Format == EncodingFormat.AesEncrypted || Format == EncodingFormat.AesEncryptedAndLzoCompressed)
            {
                if (!String.IsNullOrEmpty(EncryptionPassword))
                {
                    _context.Encryption.Salt = EncryptionSalt;
                    combinedBytes = _context.Encryption.EncryptBytes(combinedBytes, EncryptionPassword);
                }
                else
                    throw new ArgumentException("EncryptionPassword");
            }

            return combinedBytes;
        }

        /// <summary>
        /// Save the file to disk using the specified storage method
        /// </summary>
        private void SaveFile(byte[] bytes, string path)
        {
            // FileMode.Create truncates an existing file, so a save always replaces the whole
            // file.
            using (var stream = Storage.StreamFactory(path, FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);                
            }
        }

        /// <summary>
        /// Loads a file from disk using the specified storage method
        /// </summary>    
        private byte[] LoadFile(string fileName)
        {
            // OpenOrCreate means reading a missing file creates it empty and returns zero bytes
            // rather than throwing.
            using (var stream = Storage.StreamFactory(fileName, FileMode.OpenOrCreate, FileAccess.Read))
            {
                using (var memoryStream = new MemoryStream())
                {
                    var buffer = new byte[4096];
                    var read = 0;

                    while ((read = stream.Read(buffer, 0, 4096)) > 0)
                        memoryStream.Write(buffer, 0, read);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    
                    return memoryStream.ToArray();                    
                }
            }
        }

        /// <summary>
        /// Create a filename using an extension
        /// </summary>     
        private static string GetTypeMetaDataFileName(string fileName)
        {
            // The metadata file keeps the original extension after the "_md" suffix.
            return IsolatedStorageDatabase.NormalizeFileName(fileName, 54, '?') + "_md" + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Return the current byte header
        /// </summary>      
        private byte GetCurrentHeader()
        {
            var headerValue = (byte) Format;
            return headerValue;
        }

        /// <summary>
        /// Return the current header bytes
        /// </summary>      
        private byte[] GetCurrentHeaderBytes()
        {
            var byteArray = new List<byte>();

            // The version is padded to five characters; 1.0 becomes "1.0  ", which is what the
            // loader reads back.
            byteArray.AddRange(Encoding.UTF8.GetBytes(DatabaseVersion.ToString().PadRight(5)));
            // The date is written in the current culture's short date format.
            byteArray.AddRange(Encoding.UTF8.GetBytes(DateTime.Now.ToString("d")));


            return byteArray.ToArray();
        }
        #endregion
    }
}
