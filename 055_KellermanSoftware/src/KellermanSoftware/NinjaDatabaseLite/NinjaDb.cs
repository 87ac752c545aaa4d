#region Using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using KellermanSoftware.Serialization;
using KellermanSoftware.Licensing;

#endregion

namespace KellermanSoftware.NinjaDatabaseLite
{
    #region Public Classes

    /// <summary>
    /// A mini-database for developers used for storing C# objects in a local file.
    /// </summary>
    public class NinjaDb : IDisposable
    {
        #region Private Variables

        private int _headerLength;
        private readonly Serializer _serializer;
        private Encryption _encryption;
        private string _databaseName;
        private EncodingFormat _format;
        private decimal _databaseVersion;
        private BaseStorageLogic.Base Base;
        /// <summary>
        /// This lock is static, so every instance in the app domain shares one lock. Public methods
        /// call each other while holding it, which works because C# lock can be re-entered by the
        /// same thread.
        /// </summary>
        private static object _locker = new object();

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the database directory.
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName
        {
            get { return _databaseName; }
            // Setting the name also points the storage at it and creates the directory if needed,
            // so saves straight afterwards have a place to write.
            set
            {
                lock (_locker)
                {
                    _databaseName = value;
                    Storage.StorageDirectory = value;

                    if (!Storage.DirectoryExists(_databaseName))
                    {
                        Storage.CreateDirectory(_databaseName);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the storage object to use. This is set automatically or can be overridden for 
        /// special implementations
        /// </summary>
        /// <value>The storage.</value>
        public IStorage Storage
        {
            get
            {
                // The isolated storage default is created on first use when no storage was
                // injected.
                if (Base.Storage == null)
                {
                    Base.Storage = new IsolatedStorageDatabase();
                }

                return Base.Storage;
            }
            set { Base.Storage = value; }
        }

        /// <summary>
        /// Gets or sets the format used to save data: plain, compressed, encrypted or
        /// encrypted and compressed.
        /// </summary>
        /// <value>The format.</value>
        public EncodingFormat Format
        {
            get { return _format; }
            set { _format = value; }
        }

        /// <summary>
        /// Gets the database version for compatibility purposes
        /// </summary>
        /// <value>The version.</value>
        public decimal DatabaseVersion
        {
            get { return _databaseVersion; }
            private set { _databaseVersion = value; }
        }

        /// <summary>
        /// Gets or sets the encryption password. It is used as the password when the format
        /// uses AES encryption.
        /// </summary>
        /// <value>The encryption password.</value>
        public string EncryptionPassword
        {
            get { return Base.EncryptionPassword; }
            set { Base.EncryptionPassword = value; }
        }

        /// <summary>
        /// Gets or sets the encryption salt used for encrypting streams.
        /// </summary>
        /// <value>The encryption salt.</value>
        public string EncryptionSalt
        {
            get { return Base.EncryptionSalt; }
            set { Base.EncryptionSalt = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="NinjaDb"/> class.
        /// </summary>
        public NinjaDb()
        {
            Base = new BaseStorageLogic.Base();
            _serializer = new Serializer();

            // ReSharper disable InconsistentNaming
            lock (_locker)
            // ReSharper restore InconsistentNaming
            {
                CheckLicense(LicenseInfo.Commercial.UserName, LicenseInfo.Commercial.LicenseKey);
            
                Setup();
            }
        }

        /// <summary>
        /// Constructor to accept a storage object - used for dependency injection. This
        /// class should be used for mocking/testing purposes only.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="licenseKey">The license key.</param>
        public NinjaDb(IStorage storage, string userName, string licenseKey)
        {
            Base = new BaseStorageLogic.Base();
            _serializer = new Serializer();

           // ReSharper disable InconsistentNaming
            lock(_locker)
            // ReSharper restore InconsistentNaming
            {
                CheckLicense(userName, licenseKey);

                Base.Storage = storage;

                Setup();
            }
        }

        /// <summary>
        /// Constructor to override the license key at runtime
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="licenseKey">The license key.</param>
        public NinjaDb(string userName, string licenseKey)
        {
            Base = new BaseStorageLogic.Base();
            _serializer = new Serializer();

            // ReSharper disable InconsistentNaming
            lock(_locker)
            // ReSharper restore InconsistentNaming
            {
                CheckLicense(userName, licenseKey);

                Setup();
            }
        }

        private void CheckLicense(string userName, string licenseKey)
        {
            SilverlightLicensing source = new SilverlightLicensing();

            if (!source.CheckLicense(LicenseInfo.Owner, LicenseInfo.Product, userName, licenseKey))
            {
                throw new Exception(source.AdditionalInfo);
            }

        }

        /// <summary>
        /// The Encryption object and the compressor are created before anything is encoded.
        /// DatabaseVersion is set before the header length is measured.
        /// </summary>
        private void Setup()
        {
            _encryption = new Encryption();
            Base.Compressor = new Compression();

            this.DatabaseVersion = 1.0m;
            // The header length is measured once, from a header built now. This is why
            // DatabaseVersion must be set on the line above first. Every later read and write
            // assumes each header has this same length.
            _headerLength = BuildHeader().Length;
            // Assigning DatabaseName goes through the setter, which sets up the storage directory.
            this.DatabaseName = LicenseInfo.DefaultDirectory;
            this.Format = EncodingFormat.Plain;
            this.EncryptionPassword = string.Empty;
            this.EncryptionSalt = LicenseInfo.DefaultSalt;
        }

        #endregion

        #region Dispose 

        /// <summary>
        /// Performs application-specific tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Storage is disposed under the shared lock so it is not released in the middle of another
        /// instance's read or write.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                if (Base.Storage != null)
                {
                    Base.Storage.Dispose();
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
        /// Ninja requires the types for a data file to be registered. You don\'t need to call this directly
        /// but it is public so you can see what is registered for debugging purposes.
        /// </summary>
        /// <returns>Dictionary of registered types with key as type and value as file name.</returns>
        public Dictionary<Type, string> GetRegisteredTypes()
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                PopulateRegisteredTypes();

                return Base.RegisteredTypes;
            }
        }

        /// <summary>
        /// Store an object to the default file registered for the object\'s type.
        /// </summary>
        /// <typeparam name="T">Type to store</typeparam>
        /// <param name="item">object to store</param>
        public void Save<T>(T item)
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                SaveWithMetaData(item, new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Store an object to the default file registered for the object\'s type.
        /// This method allows storing meta data that is not necissarily tied to the object and can be serialized
        /// by a Dictionary of string, string</summary>
        /// <typeparam name="T">Type to store</typeparam>
        /// <param name="item">The item.</param>
        /// <param name="metaData">Additional information that is saved with the data object. This data can only be a key value
        /// pair of type string, string</param> 
        public void SaveWithMetaData<T>(T item, Dictionary<string, string> metaData)
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                Type type = typeof(T);
                RegisterType(type);

                SaveWithMetaData(item, Base.RegisteredTypes[type], metaData);
            }
        }

        /// <summary>
        /// Save an object with a custom filename
        /// </summary>
        /// <typeparam name="T">Type to store</typeparam>
        /// <param name="item">The item.</param>
        /// <param name="fileName">Name of the file e.g. \'user.ninja\'</param>
        public void Save<T>(T item, string fileName)
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                // This overload always writes an empty meta dictionary, which replaces any meta
                // data saved earlier for this file.
                SaveData(item, Path.Combine(DatabaseName, fileName));

                SaveData(new Dictionary<string, string>(), Path.Combine(DatabaseName, GetMetaFileName(fileName)));
            }
        }

        /// <summary>
        /// Save an object with a custom filename and custom meta data. The meta data is a dictionary
        /// containing any key value pairs you want to save with the object. 
        /// </summary>
        /// <typeparam name="T">Type to store</typeparam>
        /// <param name="item">The item.</param>
        /// <param name="fileName">Name of the file e.g. \'user.ninja\'</param>
        /// <param name="metaData">The meta data.</param>
        // ReSharper disable once InconsistentNaming
        public void SaveWithMetaData<T>(T item, string fileName, Dictionary<string, string> metaData)
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                SaveData(item, Path.Combine(DatabaseName, fileName));

                // When metaData is null, the existing meta file is left untouched rather than
                // cleared.
                if (metaData != null)
                {
                    SaveData(metaData, Path.Combine(DatabaseName, GetMetaFileName(fileName)));
                }
            }
        }

        /// <summary>
        /// Load an object from the default file registered for the object\'s type.
        /// </summary>
        /// <typeparam name="T">Type to load</typeparam>
        /// <returns>T object</returns>
        public T Load<T>()
        {
            T results;

            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                DataResult<T> databaseData = LoadWithMetaData<T>();

                // A null result, for an unregistered type or an empty file, becomes default(T).
                results = databaseData != null ? databaseData.Data : default(T);
            }

            return results;
        }

        /// <summary>
        /// Load an object including meta data from the default file registered for the object\'s type.
        /// Default meta data information that is always loaded includes: Database Version,
        /// Database Modified Date, Database File Size, Database Plain Text Size
        /// </summary>
        /// <typeparam name="T">Type to load</typeparam>
        /// <returns>NinjaDatabaseLite.DataResult of T with type saved across Version, Modified Date, Size, Data</returns>
        public DataResult<T> LoadWithMetaData<T>()
        {
            object results;

            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                Type type = typeof(T);

                // We don't know what the type was if it didn't exist
                if (!IsTypeRegistered(type))
                {
                    return null;
                }

                results = LoadWithMetaData<T>(Base.RegisteredTypes[type]);
            }

            return results as DataResult<T>;
        }

        /// <summary>
        /// Load an object with a custom filename
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <typeparam name="T">
        /// Type to load
        /// </typeparam>
        /// <returns>
        /// T object
        /// </returns>
        public T Load<T>(string fileName)
        {
            T results;

            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                object dataResult = LoadDataResult<T>(Path.Combine(DatabaseName, fileName));
                results = dataResult is DataResult<T> ? (dataResult as DataResult<T>).Data : default(T);
            }

            return results;
        }

        /// <summary>
        /// Load an object with a custom filename including meta data. Meta data is additional information
        /// that is saved with the data object. This data can only be a key value pair of type
        /// string, string. Default meta data information that is always loaded includes: Database Version,
        /// Database Modified Date, Database File Size, Database Plain Text Size
        /// </summary>
        /// <typeparam name="T">Type to load</typeparam>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>NinjaDatabaseLite.DataResult containing data type and meta data</returns>
        // ReSharper disable once InconsistentNaming
        public DataResult<T> LoadWithMetaData<T>(string fileName)
        {
            object result;

            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                object dataResult = LoadDataResult<T>(Path.Combine(DatabaseName, fileName));

                if (dataResult != null)
                {
                    DataResult<T> data = (DataResult<T>)dataResult;

                    // Meta data is attached only when the data file loaded. A missing meta file
                    // leaves MetaData null.
                    if (data != null)
                    {
                        (dataResult as DataResult<T>).MetaData = LoadMetaData(Path.Combine(DatabaseName, GetMetaFileName(fileName)));
                    }
                }

                result = dataResult as DataResult<T>;
            }

            return (DataResult<T>)result;
        }

        /// <summary>
        /// Delete an object with the default filename
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void Delete<T>()
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                Type type = typeof(T);

                // Besides the data file, the type's registration is removed and the map is saved,
                // so a later Save gives the type a new file name.
                if (IsTypeRegistered(type as Type))
                {
                    Delete(Base.RegisteredTypes[type as Type]);
                    Base.RegisteredTypes.Remove(type as Type);
                    SaveTypes();
                }
            }
        }

        /// <summary>
        /// Delete an object with a custom filename
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void Delete(string fileName)
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                string path = Path.Combine(DatabaseName, fileName);

                if (Storage.FileExists(path))
                {
                    Storage.DeleteFile(path);
                }
            }
        }

        /// <summary>
        /// Make a backup copy of the entire database. Make sure the backup number is unique
        /// for each backup.
        /// </summary>
        /// <param name="backupNumber">The backup number.</param>
        public void Backup(int backupNumber)
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                Storage.CopyDirectory(DatabaseName, GetBackupDir(backupNumber));
            }
        }

        /// <summary>
        /// Restores a database from a backup - make sure to close any current open objects.
        /// </summary>
        /// <param name="backupNumber">The backup number.</param>
        public void Restore(int backupNumber)
        {
            // ReSharper disable once InconsistentNaming
            lock (_locker)
            {
                // The backup is copied over the live directory. Files that exist only in the live
                // directory are not removed by this call.
                Storage.CopyDirectory(GetBackupDir(backupNumber), DatabaseName);
            }
        }

        /// <summary>
        /// Copies a storage location completely over to another storage location.  Useful for
        /// migration, backup, and transferring data between iso storage and the file system.
        /// </summary>
        /// <param name="sourceStorage">Type of the source storage.</param>
        /// <param name="destinationStorage">Type of the destination storage.</param>
        public static void CopyStorage(IStorage sourceStorage, IStorage destinationStorage)
        {
            foreach (var dir in (string[])sourceStorage.GetDirectoryNames(""))
            {
                if (!destinationStorage.DirectoryExists(destinationStorage.StorageDirectory + dir))
                {
                    destinationStorage.CreateDirectory(destinationStorage.StorageDirectory + dir);
                }

                var dirName = (dir as string);

                var files = sourceStorage.GetFileNames(dirName + "\\*.***");
                var fileNames = (string[])files as string[];

                foreach (var fileName in fileNames)
                {
                    object bytes = sourceStorage.GetFileBytes(Path.Combine(dirName, fileName));

                    // Only entries whose content comes back as a byte array are copied; anything
                    // else is skipped.
                    if (bytes is byte[])
                    {
                        destinationStorage.SaveFileBytes((byte[])bytes, Path.Combine(destinationStorage.StorageDirectory + dir, fileName));
                    }
                }
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// For example, name "Data" and backup number 3 give "Data_Backup_3". Reusing a number
        /// copies over the earlier backup.
        /// </summary>
        private string GetBackupDir(int backupNumber)
        {
            return string.Format("{0}_Backup_{1}", DatabaseName, backupNumber);
        }

        /// <summary>
        /// The type map is loaded from disk only once, the first time it is needed. After that the
        /// in-memory dictionary is used, and it is rewritten by SaveTypes whenever it changes.
        /// </summary>
        private void PopulateRegisteredTypes()
        {
            if (Base.RegisteredTypes == null)
            {
                Base.RegisteredTypes = new Dictionary<Type, string>();
                object typeData = LoadDataResult<Dictionary<string, string>>(Path.Combine(DatabaseName, NinjaConstants.TypeMapFileName));

                if (typeData is DataResult<Dictionary<string, string>>)
                {
                    foreach (string key in ((DataResult<Dictionary<string, string>>)typeData).Data.Keys)
                    {
                        // Keys were stored with Type.ToString(), which holds no assembly, so the name
                        // is looked up in every loaded assembly for the entry to load.
                        Base.RegisteredTypes.Add(key.ToType(), ((DataResult<Dictionary<string, string>>)typeData).Data[key]);
                    }
                }
            }
        }

        private bool IsTypeRegistered(Type type)
        {
            GetRegisteredTypes();

            return Base.RegisteredTypes.ContainsKey(type);
        }

        /// <summary>
        /// Each new type gets a file named after a new GUID plus ".ninja", so two types never share
        /// a data file. The map is saved straight away so the name is still found after a restart.
        /// </summary>
        private void RegisterType(Type type)
        {
            if (!IsTypeRegistered(type))
            {
                string fileName = string.Format("{0}.ninja", Guid.NewGuid());
                Base.RegisteredTypes.Add(type, fileName);
                SaveTypes();
            }
        }

        /// <summary>
        /// Types are stored by name, because a Dictionary of strings is what the serializer is
        /// given here. PopulateRegisteredTypes turns the names back into types.
        /// </summary>
        private void SaveTypes()
        {
            Dictionary<string, string> saveTypes = new Dictionary<string, string>();

            foreach (Type type in Base.RegisteredTypes.Keys)
            {
                saveTypes.Add(type.ToString(), Base.RegisteredTypes[type]);
            }

            SaveData(saveTypes as Dictionary<string, string>, Path.Combine(DatabaseName, NinjaConstants.TypeMapFileName));
        }

        private DataResult<T> LoadDataResult<T>(string fileName)
        {
            return BytesToDataResult<T>(LoadBytesFromAFile(fileName));
        }

        /// <summary>
        /// Decoded layout: header (version at 0..4, then the date), then the serialized object.
        /// Null or empty input gives null, which is what callers see for a file that did not exist.
        /// </summary>
        private DataResult<T> BytesToDataResult<T>(byte[] bytes)
        {
            object dataResult;
            string version;
            string modified;
            MemoryStream plainBytes;

            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            dataResult = new DataResult<T>();
            (dataResult as DataResult<T>).StorageSize = bytes.Length;
            bytes = DecodeData(bytes);
            (dataResult as DataResult<T>).PlainSize = bytes.Length - _headerLength;
            version = Encoding.UTF8.GetString(bytes, 0, 5);
            (dataResult as DataResult<T>).Version = Decimal.Parse(version.Trim());
            modified = Encoding.UTF8.GetString(bytes, 5, NinjaConstants.DateFormat.Length);
            (dataResult as DataResult<T>).ModifiedDate = DateTime.ParseExact(modified, NinjaConstants.DateFormat, CultureInfo.InvariantCulture);
            plainBytes = new MemoryStream();
            plainBytes.Write(bytes, _headerLength, bytes.Length - _headerLength);
            plainBytes.Seek(0, SeekOrigin.Begin);
            (dataResult as DataResult<T>).Data = _serializer.Deserialize<T>(plainBytes.ToArray());

            return dataResult as DataResult<T>;
        }

        /// <summary>
        /// Meta files use the same encoding as data files, but only the dictionary is returned;
        /// their version and date are skipped. A missing or empty meta file gives null.
        /// </summary>
        private Dictionary<string, string> LoadMetaData(string fileName)
        {
            object loadMetaData;
            MemoryStream metaBytes;

            loadMetaData = LoadBytesFromAFile(fileName);

            if (loadMetaData == null || (loadMetaData as byte[]).Length == 0)
            {
                return null;
            }

            loadMetaData = DecodeData(loadMetaData as byte[]);
            metaBytes = new MemoryStream();
            metaBytes.Write(loadMetaData as byte[], _headerLength, (loadMetaData as byte[]).Length - _headerLength);
            metaBytes.Seek(0, SeekOrigin.Begin);

            return _serializer.Deserialize<Dictionary<string, string>>(metaBytes.ToArray());
        }

        /// <summary>
        /// Output is one format byte followed by the encoded header and data. The header is rebuilt
        /// on each save, so the modified date is the time of this write.
        /// </summary>
        private byte[] ObjectToBytes<T>(T obj)
        {
            object plainBytes;
            List<byte> bytes;
            byte[] headerBytes;

            bytes = new List<byte>();
            bytes.Add(GetFileFormatByte());
            headerBytes = BuildHeader();
            plainBytes = _serializer.Serialize(obj);
            plainBytes = EncodeData(headerBytes, plainBytes as byte[]);
            (bytes as List<byte>).AddRange((byte[])plainBytes);

            return (bytes as List<byte>).ToArray();
        }


        //Main function for saving object. Handles encryption, and serialize
        private void SaveData<T>(T obj, string fileName)
        {
            SaveBytes(ObjectToBytes(obj), fileName);
        }

        /// <summary>
        /// The meta file sits next to its data file. For "user.ninja" the name becomes "user" +
        /// MetaLabel + ".ninja".
        /// </summary>
        private string GetMetaFileName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName) + NinjaConstants.MetaLabel + Path.GetExtension(fileName);
        }

        private byte GetFileFormatByte()
        {
            return (byte)Format;
        }

        /// <summary>
        /// The header is a 5-byte version, left-padded with spaces, followed by the UTC save time
        /// in NinjaConstants.DateFormat. For example, version 1.0 becomes "  1.0", which
        /// BytesToDataResult reads back from bytes 0 to 4.
        /// </summary>
        private byte[] BuildHeader()
        {
            object headerBytes;
            DateTime dateTimeStamp;

            headerBytes = new List<byte>();
            (headerBytes as List<byte>).AddRange(Encoding.UTF8.GetBytes(DatabaseVersion.ToString().PadLeft(5, ' ')));
            dateTimeStamp = DateTime.UtcNow;
            (headerBytes as List<byte>).AddRange(Encoding.UTF8.GetBytes(dateTimeStamp.ToString(NinjaConstants.DateFormat, CultureInfo.InvariantCulture)));

            return (headerBytes as List<byte>).ToArray();
        }

        private byte[] DecodeData(byte[] encoded)
        {
            object bytes;
            EncodingFormat fileFormat;

            bytes = new byte[encoded.Length - 1];
            Buffer.BlockCopy(encoded, 1, (byte[])bytes, 0, encoded.Length - 1);
            fileFormat = (EncodingFormat)encoded[0];

            // Decryption must come before decompression: EncodeData compresses first and encrypts
            // last, so reading undoes the steps in reverse order.
            if (fileFormat == EncodingFormat.AesEncrypted || fileFormat == EncodingFormat.AesEncryptedAndLzoCompressed)
            {
                if (string.IsNullOrEmpty(this.EncryptionPassword))
                {
                    throw new ArgumentException("Unable to decode data - no password has been set");
                }

                // The salt is copied in just before each use, so a change to EncryptionSalt takes
                // effect on the next read without rebuilding the Encryption object.
                _encryption.Salt = this.EncryptionSalt;
                bytes = _encryption.DecryptBytes((byte[])bytes, this.EncryptionPassword);
            }

            if (fileFormat == EncodingFormat.LzoCompressed || fileFormat == EncodingFormat.AesEncryptedAndLzoCompressed)
            {
                bytes = Base.Compressor.DecompressBytes((byte[])bytes);
            }

            return bytes as byte[];
        }

        /// <summary>
        /// The result is header bytes followed by serialized data, then optionally compressed and
        /// then optionally encrypted. The format byte is added later by ObjectToBytes and stays
        /// outside this transform.
        /// </summary>
        private byte[] EncodeData(byte[] headerBytes, byte[] dataBytes)
        {
            //Build the file bytes consisting of database version, last modified time stamp
            //and finally the file bytes
            object bytes;

            bytes = new byte[headerBytes.Length + dataBytes.Length];
            Buffer.BlockCopy((byte[])headerBytes, 0, bytes as byte[], 0, headerBytes.Length);
            // The data is placed at _headerLength rather than headerBytes.Length. The two only
            // agree while the header length stays fixed, so the version text must stay within 5
            // characters and the date format must always produce the same number of characters.
            Buffer.BlockCopy((byte[])dataBytes, 0, bytes as byte[], _headerLength, dataBytes.Length);

            // Compression runs before encryption because encrypted output does not compress well.
            // DecodeData depends on this order.
            if (Format == EncodingFormat.LzoCompressed || Format == EncodingFormat.AesEncryptedAndLzoCompressed)
            {
                bytes = Base.Compressor.CompressBytes(bytes as byte[]);
            }

            if (Format == EncodingFormat.AesEncrypted || Format == EncodingFormat.AesEncryptedAndLzoCompressed)
            {
                // AES formats need a password. An empty password throws here before anything is
                // written, so the existing file is left as it was.
                if (string.IsNullOrEmpty(this.EncryptionPassword))
                {
                    throw new ArgumentException("Unable to encode data - no password has been set");
                }

                _encryption.Salt = this.EncryptionSalt;
                bytes = _encryption.EncryptBytes(bytes as byte[], this.EncryptionPassword);
            }

            return (byte[])bytes;
        }

        //Writes the bytes to the file with the specified name
        private void SaveBytes(byte[] data, string fileName)
        {
            object stream;

            stream = Storage.StreamFactory(fileName, FileMode.Create, FileAccess.Write);

            try
            {
                (stream as IStorageStream).Write(data, 0, data.Length);
            }
            finally
            {
                if (stream is IStorageStream)
                {
                    (stream as IStorageStream).Dispose();
                }
            }
        }

        /// <summary>
        /// OpenOrCreate means a missing file is created empty instead of throwing. The empty array
        /// that comes back is what makes the load methods return null or default(T).
        /// </summary>
        private byte[] LoadBytesFromAFile(string fileName)
        {
            object fileStream;
            object memoryStream;
            object bytes;
            int count;

            fileStream = Storage.StreamFactory(fileName, FileMode.OpenOrCreate, FileAccess.Read);

            try
            {
                memoryStream = new MemoryStream();

                try
                {
                    bytes = new byte[4096];

                    // The file is read in 4096-byte blocks until Read returns 0, so files of any
                    // size are read in full.
                    while ((count = (fileStream as IStorageStream).Read((byte[])bytes, 0, 4096)) > 0)
                    {
                        ((MemoryStream)memoryStream).Write((byte[])bytes, 0, count);
                    }

                    ((MemoryStream)memoryStream).Seek(0, SeekOrigin.Begin);

                    return ((MemoryStream)memoryStream).ToArray();
                }
                finally
                { 
                    if ((MemoryStream)memoryStream != null)
                    {
                        ((MemoryStream)memoryStream).Dispose();
                    }
                }
            }
            finally
            {
                if (fileStream is IStorageStream)
                {
                    (fileStream as IStorageStream).Dispose();
                }
            }
        }

        #endregion
    }


    #endregion
}
