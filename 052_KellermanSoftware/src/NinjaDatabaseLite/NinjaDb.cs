using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.IsolatedStorage;
using System.IO;
using KellermanSoftware.Serialization;
using KellermanSoftware.Licensing;

namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Embedded object store. Each record is one file: a format byte, then the encoded block of a
    /// 32-byte header (5-byte version plus 27-byte modified date) followed by the serialized
    /// object.
    /// </summary>
    public class NinjaDb : IDisposable
    {
        #region Fields
        private readonly Serializer _serializer;
        /// <summary>
        /// Static, so every NinjaDb instance in the process shares one lock around storage and the
        /// type registry.
        /// </summary>
        private static object _locker = new object();
        private Encryption _encryption;
        private string _databaseName;
        private EncodingFormat _Format;
        private string _EncryptionPassword;
        private string _EncryptionSalt;
        private BaseStorageLogic _baseStorageLogic;
        #endregion

        #region Properties
        /// <summary>
        /// Get/Set the database name which equals the directory location of the storage
        /// </summary>
        public string DatabaseName
        {
            get
            {
                return _databaseName;
            }
            set
            {
                lock (_locker)
                {
                    _databaseName = value;
                    // The directory is also handed to the storage, so it must exist before any
                    // file under it is written.
                    Storage.StorageDirectory = value;

                    if (!Storage.DirectoryExists(_databaseName))
                    {
                        Storage.CreateDirectory(_databaseName);
                    }
                }
            }
        }



        /// <summary>
        /// Get the storage for the database
        /// </summary>
        public IStorage Storage
        {
            get
            {
                // A storage is created lazily, so reading Storage never returns null.
                if (_baseStorageLogic._storage == null)
                {
                    _baseStorageLogic._storage = new IsolatedStorageDatabase() as IStorage;
                }
                return _baseStorageLogic._storage;
            }
            set
            {
                _baseStorageLogic._storage = value as IStorage;
            }
        }



        /// <summary>
        /// Controls whether the files are plain text or encrypted
        /// </summary>
        public EncodingFormat Format
        {
            get
            {
                return _Format;
            }
            set
            {
                _Format = value;
            }
        }

        /// <summary>
        /// REturns the version of the database. This is not the application's version
        /// </summary>
        public decimal DatabaseVersion
        {
            get { return this._baseStorageLogic._databaseVersion; }
            private set { this._baseStorageLogic._databaseVersion = value; }
        }

        /// <summary>
        /// Set the encryption password
        /// </summary>
        public string EncryptionPassword
        {
            get
            {
                return _EncryptionPassword;
            }
            set
            {
                _EncryptionPassword = value;
            }
        }

        /// <summary>
        /// MUST be set and 8 bytes long for AES
        /// </summary>
        public string EncryptionSalt
        {
            get
            {
                return _EncryptionSalt;
            }
            set
            {
                _EncryptionSalt = value;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Uses the built-in user name and license. CheckLicense throws before Setup runs, so an
        /// unlicensed instance is never configured.
        /// </summary>
        public NinjaDb()
        {
            _baseStorageLogic = new BaseStorageLogic();
            _serializer = new Serializer();

            lock (_locker)
            {
                CheckLicense(NinjaDbStrings.USERNAME, NinjaDbStrings.LICENSE);

                //Create any required fields and objects
                Setup();
            }
        }

        /// <summary>
        /// Constructor to specify the type of storage by implementing IStorage
        /// </summary>
        /// <param name="storage"></param>
        public NinjaDb(IStorage storage, string userName, string licenseKey)
        {
            _baseStorageLogic = new BaseStorageLogic();
            _serializer = new Serializer();

            lock (_locker)
            {
                CheckLicense(userName, licenseKey);

                //load the storage
                Storage = storage;

                //Create any required fields and objects
                Setup();
            }
        }

        /// <summary>
        /// Constructor to specify the user name and license key
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        public NinjaDb(string userName, string licenseKey)
        {
            _baseStorageLogic = new BaseStorageLogic();
            _serializer = new Serializer();

            lock (_locker)
            {
                CheckLicense(userName, licenseKey);

                //Create any required fields and objects
                Setup();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Validates the license
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="licenseKey"></param>
        private void CheckLicense(string userName, string licenseKey)
        {
            var license = new KellermanSoftware.Licensing.SilverlightLicensing();
            if (!license.CheckLicense(NinjaDbStrings.PRODUCT_KEY,
               NinjaDbStrings.SEED, userName, licenseKey))
            {
                throw new Exception(license.AdditionalInfo);
            }
        }

        /// <summary>
        /// Create any required objects
        /// </summary>
        private void Setup()
        {
            _encryption = new Encryption();
            _baseStorageLogic._compression = new KellermanSoftware.Serialization.Compression();
            DatabaseVersion = 1.0M;
            // The header length is measured once, from a real header, and reused on every read to
            // skip it. This relies on BuildHeader always producing the same length, 5 + 27 = 32
            // bytes.
            _baseStorageLogic._headerSize = this.BuildHeader().Length;


            //Setup default folder if not specified in constructor
            this.DatabaseName = NinjaDbStrings.DEFAULT_DIRECTORY;

            //Default is unencrypted
            this.Format = EncodingFormat.Plain;

            //Default password is empty, should set in client code
            this.EncryptionPassword = string.Empty;

            //Default Salt is 8 bytes
            this.EncryptionSalt = NinjaDbStrings.DEFAULT_SALT;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposing releases the storage, which is shared through _baseStorageLogic with whoever
        /// supplied it.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            lock (_locker)
            {
                if (_baseStorageLogic._storage != null)
                {
                    _baseStorageLogic._storage.Dispose();
                }
            }

            if (isDisposing)
            {
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Gets all the stored types
        /// </summary>
        /// <returns></returns>
        public Dictionary<Type, string> GetRegisteredTypes()
        {
            lock (_locker)
            {
                PopulateRegisteredTypes();
                // This returns the live dictionary, not a copy. Changes made by the caller affect
                // registration.
                return _baseStorageLogic._RegisteredTypes;
            }
        }


      

        /// <summary>
        /// Save an object. The object must have a default constructor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        public void Save<T>(T item)
        {
            lock (_locker)
            {
                SaveWithMetaData<T>(item, new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Save an object with meta data. The object must have a default constructor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <param name="metaData"></param>
        public void SaveWithMetaData<T>(T item, Dictionary<string, string> metaData)
        {
            lock (_locker)
            {
                RegisterType(typeof(T));

                // RegisterType has just ensured the key exists, so this lookup cannot miss.
                SaveWithMetaData(item, _baseStorageLogic._RegisteredTypes[typeof(T)], metaData);
            }
        }

        /// <summary>
        /// Save the item to the file by specifying a file name. The file name will be combined with the database directory
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        public void Save<T>(T item, string fileName)
        {
            lock (_locker)
            {
                // The file and its ".meta" companion are always written as a pair. An empty
                // dictionary stands in when there is no meta data, so a later meta load finds a
                // readable file.
                SaveData(item, Path.Combine(this.DatabaseName, fileName));

                //Store an empty meta data dictionary
                SaveData(new Dictionary<string, string>(), Path.Combine(this.DatabaseName, GetMetaFileName(fileName)));
            }
        }

        /// <summary>
        /// Save the item to the file by specifying a file name. The file name will be combined with the database directory
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <param name="metaData"></param>
        /// <param name="fileName"></param>
        public void SaveWithMetaData<T>(T item, string fileName, Dictionary<string, string> metaData)
        {
            lock (_locker)
            {
                SaveData(item, Path.Combine(this.DatabaseName, fileName));

                //Store the meta data if available
                if (metaData != null)
                {
                    SaveData(metaData, Path.Combine(this.DatabaseName, GetMetaFileName(fileName)));
                }
            }
        }



        /// <summary>
        /// Load an object. The object must have a default constructor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public T Load<T>()
        {
            lock (_locker)
            {
                var item = LoadWithMetaData<T>();

                // LoadWithMetaData returns null for an unregistered type or an empty file. Either
                // case yields default(T).
                if (item is DataResult<T>)
                {
                    return (item as DataResult<T>).Data;
                }
                else
                {
                    T obj = default(T);
                    return obj;
                }
            }
        }

        /// <summary>
        /// Load an object along with the meta data. The object must have a default constructor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public DataResult<T> LoadWithMetaData<T>()
        {
            lock (_locker)
            {
                //Verify type is registered
                if (!IsTypeRegistered(typeof(T)))
                {
                    return null;
                }

                return LoadWithMetaData<T>(_baseStorageLogic._RegisteredTypes[typeof(T)]);
            }
        }

        /// <summary>
        /// Load the item to the file by specifying a file name. The file name will be combined with the database directory
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        public T Load<T>(string fileName)
        {
            lock (_locker)
            {
                // Reading opens the file with OpenOrCreate, so a missing file is created empty and
                // comes back as null.
                var item = LoadDataResult<T>(Path.Combine(this.DatabaseName, fileName));

                if (item != null)
                {
                    return (item as DataResult<T>).Data;
                }
                else
                {
                    T obj = default(T);
                    return obj;
                }
            }
        }

        /// <summary>
        /// Load the item to the file and meta data by specifying a file name. The file name will be combined with the database directory
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        public DataResult<T> LoadWithMetaData<T>(string fileName)
        {
            lock (_locker)
            {
                var item = LoadDataResult<T>(Path.Combine(this.DatabaseName, fileName));

                if (item != null)
                {
                    (item as DataResult<T>).MetaData = LoadMetaData(Path.Combine(this.DatabaseName, GetMetaFileName(fileName)));
                }

                return item;
            }
        }

        /// <summary>
        /// Delete the specified type and all instances of that type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void Delete<T>()
        {
            lock (_locker)
            {
                //Verify type is registered
                Type type = typeof(T);
                if (!IsTypeRegistered(type))
                {
                    return;
                }

                //Delete type from filesystem
                this.Delete(_baseStorageLogic._RegisteredTypes[type]);

                //Remove from Signature database
                _baseStorageLogic._RegisteredTypes.Remove(type);

                //Save the Signatures
                SaveTypes();
            }
        }

        /// <summary>
        /// Delete a specific file
        /// </summary>
        /// <param name="fileName"></param>
        public void Delete(string fileName)
        {
            lock (_locker)
            {
                string actualFileName = Path.Combine(this.DatabaseName, fileName);
                if (!Storage.FileExists(actualFileName))
                {
                    return;
                }
                Storage.DeleteFile(actualFileName as string);
            }
        }

        /// <summary>
        /// Backup the storage directory to another directory up to 99
        /// </summary>
        /// <param name="backupNumber"></param>
        public void Backup(int backupNumber)
        {
            lock (_locker)
            {
                // A backup is a copy into "Backup" + database name + number. Backup 3 of
                // "NinjaDatabase" goes to "BackupNinjaDatabase3".
                this.Storage.CopyDirectory(this.DatabaseName, this.GetBackupDir(backupNumber));
            }
        }

        /// <summary>
        /// Restore the storage directory from a backup directory
        /// </summary>
        /// <param name="backupNumber"></param>
        public void Restore(int backupNumber)
        {
            lock (_locker)
            {
                this.Storage.CopyDirectory(this.GetBackupDir(backupNumber), this.DatabaseName);
            }
        }

        /// <summary>
        ///Copies one storage to another storage including all directories and subdirectories
        /// </summary>
        /// <param name="sourceStorage"></param>
        /// <param name="destinationStorage"></param>
        public static void CopyStorage(IStorage sourceStorage, IStorage destinationStorage)
        {
            // Only top-level directories are walked, one level deep. Each source path joins
            // directory and name, and on the destination it is prefixed with the destination's
            // StorageDirectory.
            object obj = sourceStorage.GetDirectoryNames(NinjaDbStrings.SEARCH_ALL);

            if (obj != null)
            {
                string directory;
                string[] dirs = obj as string[];


                //Start with the various roots
                for (int i = 0; i < dirs.Length; i++)
                {
                    directory = dirs[i];

                    //CreateDirectory in the destination mirrors any directory we created in the source
                    if (!destinationStorage.DirectoryExists(destinationStorage.StorageDirectory + directory))
                    {
                        destinationStorage.CreateDirectory(destinationStorage.StorageDirectory + directory);
                    }

                    //Get all the files in the directory
                    object fileNames = sourceStorage.GetFileNames(Path.Combine(directory, NinjaDbStrings.SEARCH_ALL));

                    if (fileNames != null)
                    {
                        string[] files = fileNames as string[];

                        for (int x = 0; x < files.Length; x++)
                        {
                            string filename = files[x];

                            var bytes = sourceStorage.GetFileBytes(Path.Combine(directory, filename));
                            if (bytes != null)
                            {
                                destinationStorage.SaveFileBytes(bytes, Path.Combine(destinationStorage.StorageDirectory + directory, filename));
                            }

                        }
                    }


                }
            }

        }

        #endregion

        #region NinjaDbInternals
        /// <summary>
        /// Gets the backup directory
        /// </summary>
        /// <param name="backupNumber"></param>
        /// <returns></returns>
        private string GetBackupDir(int backupNumber)
        {
            return NinjaDbStrings.BACKUP_DIR + DatabaseName + backupNumber;
        }

        /// <summary>
        /// Sets the _RegisteredTypes
        /// </summary>
        private void PopulateRegisteredTypes()
        {
            // The registry is read from disk only once per instance. After that, the in-memory
            // dictionary is the source of truth.
            if (_baseStorageLogic._RegisteredTypes != null)
            {
                return;
            }

            _baseStorageLogic._RegisteredTypes = new Dictionary<Type, string>();
            var item = LoadDataResult<Dictionary<string, string>>(Path.Combine(this.DatabaseName,
                NinjaDbStrings.REGISTERED_TYPES_FILE));

            if (item != null)
            {
                //The string key is not serializable as type, but we saved a string name of the type and now
                //we populate the real registered types which is a Dictionary<Type, string>
                foreach (string types in item.Data.Keys)
                {
                    try
                    {
                        // Names that no longer resolve make Type.GetType return null or fail. Such
                        // entries are skipped silently and are dropped at the next SaveTypes.
                        _baseStorageLogic._RegisteredTypes.Add(types.ToType(), item.Data[types]);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the type is registered
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool IsTypeRegistered(Type type)
        {
            GetRegisteredTypes();
            return _baseStorageLogic._RegisteredTypes.ContainsKey(type);
        }

        /// <summary>
        /// If the type is not registered already, it is added with a new unique signature. We need a key that can be
        /// persisted across different versions of the types
        /// </summary>
        /// <param name="type"></param>
        private void RegisterType(Type type)
        {
            if (IsTypeRegistered(type))
            {
                return;
            }

            // A random GUID means the stored file name does not depend on the type's name. It is
            // persisted right away, so a reload maps the type to the same file.
            var signature = Guid.NewGuid().ToString();
            _baseStorageLogic._RegisteredTypes.Add(type, signature);

            //Store the new collection of keys in persistent storage
            SaveTypes();
        }

        /// <summary>
        /// Save the key/value pair enumerable to persistent storage.. They cannot be store as <Type>, only as a <string> for key
        /// </summary>
        private void SaveTypes()
        {
            Dictionary<string, string> typesAsStrings = new Dictionary<string, string>();
            //Serialization can't handle the Type class, so convert all the keys to Strings
            foreach (Type t in _baseStorageLogic._RegisteredTypes.Keys)
            {
                // Type.ToString gives the full name without the assembly. On reload, the name is
                // looked up in every loaded assembly.
                typesAsStrings.Add(t.ToString(), _baseStorageLogic._RegisteredTypes[t]);
            }

            SaveData(typesAsStrings, Path.Combine(this.DatabaseName,
                NinjaDbStrings.REGISTERED_TYPES_FILE));
        }

        /// <summary>
        /// Loads bytes and deserializes to T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private DataResult<T> LoadDataResult<T>(string fileName)
        {
            return BytesToDataResult<T>(LoadBytesFromAFile(fileName));
        }

        /// <summary>
        /// Deserializes to a DataResult
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private DataResult<T> BytesToDataResult<T>(byte[] bytes)
        {
            DataResult<T> result = null;

            if ((bytes != null) && bytes.Length > 0)
            {


                result = new DataResult<T>();
                result.StorageSize = bytes.Length;

                //The first byte is the encoding of the db
                bytes = this.DecodeData(bytes);

                // PlainSize excludes the 32-byte header. StorageSize includes the format byte and
                // any encryption or compression.
                result.PlainSize = bytes.Length - this._baseStorageLogic._headerSize;

                //Decode the top 5 bytes as string
                Encoding enc = Encoding.UTF8;
                // Byte offsets 0-4 hold the version, padded with spaces. The decoded text keeps
                // that padding, for example "1.0  ".
                string tempResult = enc.GetString(bytes, 0, 5);

                result.Version = tempResult;


                enc = Encoding.UTF8;


                // Bytes 5-31 hold the date. It must parse with the same format and culture it was
                // written with, otherwise ParseExact throws.
                tempResult = enc.GetString(bytes, 5, Convert.ToInt32(NinjaDbStrings.SIZE_OF_MODIFIED_DATE_BYTES));
                result.ModifiedDate = DateTime.ParseExact(tempResult, NinjaDbStrings.MOD_DATE_FORMAT, NinjaDbStrings.MOD_DATE_CULTURE);

                var ms = new MemoryStream();
                ms.Write(bytes, this._baseStorageLogic._headerSize, bytes.Length - this._baseStorageLogic._headerSize);

                ms.Seek(0, 0);

                result.Data = _serializer.Deserialize<T>(ms.ToArray());

            }

            return result;
        }

        /// <summary>
        /// Gets the meta data
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private Dictionary<string, string> LoadMetaData(string fileName)
        {
            var data = LoadBytesFromAFile(fileName);

            if (data == null || data.Length == 0)
            {
                return null;
            }

            data = DecodeData(data);

            var ms = new MemoryStream();
            ms.Write(data, this._baseStorageLogic._headerSize, data.Length - this._baseStorageLogic._headerSize);

            ms.Seek(0, 0);
          
            return _serializer.Deserialize<Dictionary<string, string>>(ms.ToArray());
        }



        /// <summary>
        /// Serializes an object and returns the bytes to store in the db
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        private byte[] ObjectToBytes<T>(T obj)
        {


            //The header holds the version and the datetime
            var header = this.BuildHeader();

            //Serialize our object
            byte[] serializationData = _serializer.Serialize(obj);

            //Encode the data (encrypt/compress)
            serializationData = EncodeData(header, serializationData);

            //Add the format character to the list and the data
            List<byte> newData = new List<byte>();
            // The format byte stays outside the encoding so a reader can decode a file whatever
            // this instance's current Format is.
            newData.Add(GetFileFormatByte());
            newData.AddRange(serializationData);

            return newData.ToArray();
        }

        /// <summary>
        /// Save the object to the file system
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="fileName"></param>
        private void SaveData<T>(T obj, string fileName)
        {
            byte[] binaryData = ObjectToBytes(obj);

            SaveBytes(binaryData, fileName);
        }

        /// <summary>
        /// Combines the file name with the meta data tag and extension
        /// </summary>
        /// <returns></returns>
        private string GetMetaFileName(string fileName)
        {
            return fileName + NinjaDbStrings.METADATA_FILE_TAG + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Converts the enum into a byte as the first byte archived. When read the db will be decrypted/decompressed if needed
        /// based on this byte
        /// </summary>
        /// <returns></returns>
        private byte GetFileFormatByte()
        {
            return (byte)Format;
        }

        /// <summary>
        /// Builds a header for the file that contains the version of the db and the datetime it was serialized
        /// </summary> 
       /// <returns></returns>
        private byte[] BuildHeader()
        {

            var newData = new List<byte>();
            // The version is padded to 5 characters. A version string longer than 5 would shift
            // the date and break every read.
            newData.AddRange(Encoding.UTF8.GetBytes(DatabaseVersion.ToString().PadRight(5, ' ')));
            newData.AddRange(Encoding.UTF8.GetBytes(DateTime.Now.ToString(NinjaDbStrings.MOD_DATE_FORMAT, NinjaDbStrings.MOD_DATE_CULTURE)));
           
            return newData.ToArray();
        }

        /// <summary>
        /// Based on the EncodingFormat of the db, this method will decode the data
        /// </summary>
        /// <param name="encoded"></param>
        /// <returns></returns>
        private byte[] DecodeData(byte[] encoded)
        {
            //Remove the 1st byte that specifies encoding
            byte[] encodings = new byte[encoded.Length - 1];
            Array.Copy(encoded, 1, encodings, 0, encoded.Length - 1);

            // The decoding comes from the file's own byte, not from Format. Decryption still uses
            // this instance's current password and salt.
            EncodingFormat format = (EncodingFormat)encoded[0];

            switch (format)
            {
                case EncodingFormat.AesEncrypted:
                    {
                        // For the encrypted formats, the password must be set at read time as
                        // well, otherwise this throws.
                        if (string.IsNullOrEmpty(this.EncryptionPassword))
                        {
                            throw new ArgumentException(NinjaDbStrings.SET_PASSWORD);
                        }

                        _encryption.Salt = EncryptionSalt;
                        encodings = _encryption.DecryptBytes(encodings, EncryptionPassword);
                        break;
                    }
                case EncodingFormat.LzoCompressed:
                    {
                        encodings = this._baseStorageLogic._compression.DecompressBytes(encodings);
                        break;
                    }
                case EncodingFormat.AesEncryptedAndLzoCompressed:
                    {
                        //First we decrypt
                        if (string.IsNullOrEmpty(this.EncryptionPassword))
                        {
                            throw new ArgumentException(NinjaDbStrings.SET_PASSWORD);
                        }


                        _encryption.Salt = EncryptionSalt;
                        // The steps are decrypt and then decompress, the reverse of EncodeData's
                        // compress and then encrypt.
                        encodings = _encryption.DecryptBytes(encodings, EncryptionPassword);

                        //Now decompress
                        encodings = this._baseStorageLogic._compression.DecompressBytes(encodings);
                        break;
                    }

                case EncodingFormat.Plain:
                    {
                        break;
                    }
                // Unknown format bytes are passed through undecoded.
                default:
                    {
                        break;
                    }
            }

            return encodings;
        }

        /// <summary>
        /// Encodes the raw serialized data into a plain text, encrypted, or compressed byte[]
        /// </summary>
        /// <param name="dataBytes"></param>
        /// <returns></returns>
        private byte[] EncodeData(byte[] headerBytes, byte[] dataBytes)
        {
            //Just copy the data to new byte[]
            byte[] encodings = new byte[headerBytes.Length+dataBytes.Length];
            Array.Copy(headerBytes, encodings, headerBytes.Length);
            // Placing the data at _headerSize assumes the header just built has the same length as
            // the one measured in Setup.
            Array.Copy(dataBytes, 0, encodings, this._baseStorageLogic._headerSize, dataBytes.Length);

            //First the data is compressed if needed
            if ((this.Format == EncodingFormat.LzoCompressed) ||
                (this.Format == EncodingFormat.AesEncryptedAndLzoCompressed))
            {
                // Compression comes before encryption, since encrypted bytes would not compress.
                // DecodeData undoes the steps in reverse.
                encodings = this._baseStorageLogic._compression.CompressBytes(encodings);
            }


            //Next, the data is encrypted if needed
            if ((this.Format == EncodingFormat.AesEncrypted) ||
                (this.Format == EncodingFormat.AesEncryptedAndLzoCompressed))
            {
                if (string.IsNullOrEmpty(this.EncryptionPassword))
                {
                    throw new ArgumentException(NinjaDbStrings.SET_PASSWORD);
                }


                _encryption.Salt = EncryptionSalt;
                encodings = _encryption.EncryptBytes(encodings, EncryptionPassword);
            }

            return encodings;
        }

        /// <summary>
        /// Saves the byte[] to the filesystem
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        private void SaveBytes(byte[] data, string fileName)
        {
            // FileMode.Create truncates, so an existing file is replaced whole.
            using (var outputStream = Storage.StreamFactory(fileName, FileMode.Create, FileAccess.Write))
            {
                outputStream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Takes a filename and returns the bytes
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private byte[] LoadBytesFromAFile(string fileName)
        {
            using (IStorageStream stream = Storage.StreamFactory(fileName, FileMode.OpenOrCreate, FileAccess.Read))
            {
                var outStream = new MemoryStream();

                try
                {
                    const int readLength = 4096;
                    byte[] buffer = new byte[readLength];
                    int bytesRead;
                    while ((bytesRead =
                       stream.Read(buffer, 0, readLength)) > 0)
                    {
                        outStream.Write(buffer, 0, bytesRead);
                    }
                    outStream.Seek(0, 0);


                    return outStream.ToArray();
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (outStream != null)
                    {
                        outStream.Dispose();
                    }
                }



            }
        }
        #endregion

    }
}
