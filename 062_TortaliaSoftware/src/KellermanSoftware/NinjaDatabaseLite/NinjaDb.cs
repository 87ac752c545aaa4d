using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using KellermanSoftware.Licensing;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Class that represents the database functionality
    /// </summary>
    public class NinjaDb : IDisposable
    {
        //A locker object to serialize tasks
        private static readonly Object _locker = new Object();

        private int _headerLength;
        private readonly Serializer _serializer = new Serializer();
        //The dictionary of types we are tracking
        private Dictionary<Type, string> _registeredTypes;
        private IStorage _storage;
        private string _databaseName;

        /// <summary>
        /// The encryption used when saving and loading encrypted data
        /// </summary>
        private Encryption Encryption { get; set; }

        /// <summary>
        /// The compression used when saving and loading compressed data
        /// </summary>
        private Compression Compression { get; set; }
        
        /// <summary>
        /// The name of the database.  There will be a directory created
        /// that is equal to this string.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                return _databaseName;
            }
            set
            {
                // The lock is static, so all instances share it and every public operation across
                // instances is serialized.
                lock (_locker)
                {
                    _databaseName = value;

                    //Set the directory name for the IStorage object
                    Storage.StorageDirectory = value;

                    //Create the directory if it does not exist
                    if (!Storage.DirectoryExists(value))
                    {
                        Storage.CreateDirectory(value);
                    }
                }
            }
        }

        /// <summary>
        /// Default = IsolatedStorageDatabase.  You can subclass this to save data to some other place that supports
        /// these methods.
        /// </summary>
        public IStorage Storage
        {
            get
            {
                if (_storage == null)
                {
                    _storage = new IsolatedStorageDatabase();
                }

                return _storage;
            }
            set
            {
                _storage = value;
            }
        }

        /// <summary>
        /// The current encoding format of the data when saved.  The default
        /// is EncodingFormat.Plain.  Changing this
        /// does not affect saved data.
        /// </summary>
        public EncodingFormat Format { get; set; }

        /// <summary>
        /// The version of this database.  It is saved at the beginning of every file.
        /// </summary>
        public decimal DatabaseVersion { get; private set; }

        /// <summary>
        /// The password used to encrypt data if EncodingFormat.AesEncryptedAndLzoCompressed is set         
        /// </summary>
        public string EncryptionPassword { get; set; }


        /// <summary>
        /// The "salt" used to increase encryption strength.  This should be set
        /// prior to encrypting data.
        /// </summary>
        public string EncryptionSalt { get; set; }

        /// <summary>
        /// Constructor to open a database with the default directory of "MyDatabase"
        /// </summary>
        public NinjaDb()
        {
            lock (_locker)
            {
                //Make sure we have a valid license
                CheckLicense(Constants.LicenseTypeFreeDatabaseLite, Constants.DatabaseLiteLicenseFreeKey);

                // Setup resets Format to Plain and DatabaseName to "MyDatabase", so any settings
                // must be applied after construction.
                Setup();
            }
        }

        /// <summary>
        /// Constructor to open a database with the default directory of "MyDatabase"
        /// This version allows you to specify your own storage mechanism
        /// </summary>
        /// <param name="storage">The IStorage class to save data</param>
        public NinjaDb(IStorage storage, string userName, string licenseKey)
        {
            lock (_locker)
            {
                //Make sure we have a valid license
                CheckLicense(userName, licenseKey);

                // The storage is assigned before Setup because Setup sets DatabaseName, which
                // creates the directory through Storage; otherwise the default isolated storage
                // would be created instead.
                _storage = storage;
                Setup();
            }
        }

        /// <summary>
        /// Constructor to open a database with the default directory of "MyDatabase"
        /// This version allows you to specify the username and license key
        /// </summary>
        public NinjaDb(string userName, string licenseKey)
        {
            lock (_locker)
            {
                //Make sure we have a valid license
                CheckLicense(userName, licenseKey);

                Setup();
            }
        }

        /// <summary>
        /// Check for a valid license
        /// </summary>
        private void CheckLicense(string userName, string licenseKey)
        {
            var licensing = new SilverlightLicensing();
            if (!licensing.CheckLicense("LICENSE_ARGUMENT_1", "LICENSE_ARGUMENT_2", userName, licenseKey))
            {
                throw new Exception(licensing.AdditionalInfo);
            }
        }
 
        /// <summary>
        /// Initialize the class
        /// </summary>
        private void Setup()
        {
            EncryptionPassword = string.Empty;
            EncryptionSalt = "SaltStock@これはソルトです";
            DatabaseName = "MyDatabase";
            Encryption = new Encryption();
            Format = EncodingFormat.Plain;
            Compression = new Compression();
            DatabaseVersion = 1.0M;
            // The header length is measured once here and reused for every read and write, so it
            // must be computed after DatabaseVersion is set.
            _headerLength = BuildHeader().Length;
        }

        /// <summary>
        /// Release managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose the database.  Disposable object pattern #2
        /// </summary>
        /// <param name="isDisposing">Is it safe to clean up non-managed objects</param>
        private void Dispose(Boolean isDisposing)
        {
            // Only the storage is disposed; the instance keeps its references afterwards.
            lock (_locker)
            {
                if (_storage != null)
                {
                    _storage.Dispose();
                }
            }

            // Release managed objects here
            if (isDisposing)
            {
                // Tell the GC this non-managed objects does not need to be finalized
                GC.SuppressFinalize(this);
            }
        }


        /// <summary>
        /// Return the types that have been registered in the database
        /// </summary>
        public Dictionary<Type, string> GetRegisteredTypes()
        {
            lock (_locker)
            {
                PopulateRegisteredTypes();
                // The live dictionary is returned, so callers that change it also change the
                // registry this instance uses.
                return _registeredTypes;                
            }
        }
        
        /// <summary>
        /// Save the item as DatabaseName\ClassName.xml
        /// </summary>
        /// <typeparam name="T">The type of the object</typeparam>
        /// <param name="item">The item to save</param>
        public void Save<T>(T item)
        {
            lock (_locker)
            {
                SaveWithMetaData(item, new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Save the item as DatabaseName\ClassName.xml - Add meta data fields to be saved
        /// </summary>
        /// <typeparam name="T">The type of the object</typeparam>
        /// <param name="item">The item to save</param>
        /// <param name="metaData">The meta data for the file</param>
        public void SaveWithMetaData<T>(T item, Dictionary<string, string> metaData)
        {
            lock (_locker)
            {
                var type = typeof(T);
                RegisterType(type);
                SaveWithMetaData(item, _registeredTypes[type], metaData);
            }
        }


        /// <summary>
        /// Save the object with the filename specified
        /// </summary>
        /// <typeparam name="T">The type of item</typeparam>
        /// <param name="item">The object</param>
        /// <param name="fileName">The filename (CarList.xml or Shoppers\CarList.xml)</param>
        public void Save<T>(T item, string fileName)
        {
            lock (_locker)
            {
                //Save data
                SaveData(item, Path.Combine(DatabaseName, fileName));

                //Save meta data
                SaveData(new Dictionary<string, string>(), Path.Combine(DatabaseName, GetMetaFileName(fileName)));
            }
        }


        /// <summary>
        /// Save the object with the filename specified - Add meta data fields to be saved
        /// </summary>
        /// <typeparam name="T">The type of item</typeparam>
        /// <param name="item">The object</param>
        /// <param name="fileName">The filename (CarList.xml or Shoppers\CarList.xml)</param>
        /// <param name="metaData">The meta data</param>
        public void SaveWithMetaData<T>(T item, string fileName, Dictionary<string, string> metaData)
        {
            lock (_locker)
            {
                //Save data
                SaveData(item, Path.Combine(DatabaseName, fileName));

                //Save meta data
                if (metaData != null)
                {
                    SaveData(metaData, Path.Combine(DatabaseName, GetMetaFileName(fileName)));
                }
            }
        }



        /// <summary>
        /// Load an object saved by this class.  If the type has not been
        /// saved before the default value is returned.
        /// </summary>
        /// <typeparam name="T">The type to deserialize</typeparam>
        /// <returns>An instance of the object</returns>
        public T Load<T>()
        {            
            lock (_locker)
            {
                //Load the result
                var dataResult = LoadWithMetaData<T>();

                //Check for first time load of this type
                if (dataResult == null)
                {
                    return default(T);
                }

                return dataResult.Data;
            }
         }

        /// <summary>
        /// Load an object saved by this class including the meta data and file sizes
        /// </summary>
        /// <typeparam name="T">The type to deserialize</typeparam>
        /// <returns>An instance of the object</returns>
        public DataResult<T> LoadWithMetaData<T>()
        {
            lock (_locker)
            {
                DataResult<T> result = null;
                var type = typeof(T);
                // An unregistered type returns null here without touching storage.
                if (IsTypeRegistered(type))
                {
                    result = LoadWithMetaData<T>(_registeredTypes[type]);
                }

                return result;
            }
        }

        /// <summary>
        /// Load an object saved by this class with the filename specified.  If the
        /// file has no data the default value is returned.
        /// </summary>
        /// <typeparam name="T">The type to deserialize</typeparam>
        /// <param name="fileName">The filename (CarList.xml or Shoppers\CarList.xml)</param>
        /// <returns>An instance of the object</returns>
        public T Load<T>(string fileName)
        {
            lock (_locker)
            {
                //Load the result
                var dataResult = LoadDataResult<T>(Path.Combine(DatabaseName, fileName));

                //Check for first time load of this type
                if (dataResult is DataResult<T>)
                {
                    return dataResult.Data;
                }

                return default(T);
            }
        }

        /// <summary>
        /// Load an object saved by this class including the metadata with the filename specified
        /// </summary>
        /// <typeparam name="T">The type of the object</typeparam>
        /// <param name="fileName">The filename</param>
        /// <returns>An object of type T</returns>
        public DataResult<T> LoadWithMetaData<T>(string fileName)
        {
            lock (_locker)
            {
                var result = LoadDataResult<T>(Path.Combine(DatabaseName, fileName));

                // Metadata is attached only when the data file had content; a missing metadata
                // file leaves MetaData null.
                if (result != null)
                {    
                    //Load the meta data
                    result.MetaData = LoadMetaData(Path.Combine(DatabaseName, GetMetaFileName(fileName)));
                }

                return result;
            }
        }


        /// <summary>
        /// Delete the file with the generic type that's been saved by this class
        /// </summary>
        /// <typeparam name="T">The type that was saved</typeparam>
        public void Delete<T>()
        {
            lock (_locker)
            {
                //Delete the file if it's type has been registered
                var type = typeof(T);
                if (IsTypeRegistered(type))
                {
                    // Only the data file is removed; the metadata file written alongside it is
                    // left in place.
                    Delete(_registeredTypes[type]);

                    //Unregister the type
                    _registeredTypes.Remove(type);

                    //Commit to disk
                    SaveTypes();
                }
            }
        }

        /// <summary>
        /// Delete a specific file name, e.g. Shoppers\CarList.xml, if it exists
        /// </summary>
        /// <param name="fileName">The relative file location to save.  
        /// e.g. Shoppers\CarList.xml</param>
        public void Delete(string fileName)
        {
            lock (_locker)
            {
                var path = Path.Combine(DatabaseName, fileName);
                if (Storage.FileExists(path))
                {
                    Storage.DeleteFile(path);
                }
            }
        }

        /// <summary>
        /// Backup the database.  No information is saved about file formats
        /// backupNumber is an integer that's appended to the folder name
        /// </summary>
        public void Backup(int backupNumber)
        {
            lock (_locker)
            {
                // The backup directory lives beside the database directory, and Restore copies in
                // the opposite direction using the same name.
                Storage.CopyDirectory(DatabaseName, GetBackupDir(backupNumber));
            }
        }

        /// <summary>
        /// Restore a specific version of the backup.
        /// </summary>
        /// <param name="backupNumber">The integer that was appended to the folder name.  If no
        /// number was used specify zero.  You need to track this number for your backups</param>
        public void Restore(int backupNumber)
        {
            lock (_locker)
            {
                Storage.CopyDirectory(GetBackupDir(backupNumber), DatabaseName);
            }
        }

        /// <summary>
        /// Copy the files and directories from one storage to another
        /// </summary>
        public static void CopyStorage(IStorage sourceStorage, IStorage destinationStorage)
        {
            //Copy directories
            foreach (var directoryName in sourceStorage.GetDirectoryNames("*"))
            {
                //Destination folder doesn't exist, create it
                if (!destinationStorage.DirectoryExists(Path.Combine(destinationStorage.StorageDirectory, directoryName)))
                {
                    destinationStorage.CreateDirectory(Path.Combine(destinationStorage.StorageDirectory, directoryName));
                }

                //Copy files
                foreach (var fileName in sourceStorage.GetFileNames(Path.Combine(directoryName, "*.*")).ToArray())
                {
                    var fileBytes = sourceStorage.GetFileBytes(Path.Combine(directoryName, fileName));
                    // Files that return null bytes are skipped rather than written as empty files.
                    if (fileBytes != null)
                    {
                        destinationStorage.SaveFileBytes(fileBytes, Path.Combine(Path.Combine(destinationStorage.StorageDirectory, directoryName), fileName));
                    }
                }
            }
        }

        /// <summary>
        /// Return the backup folder name with the correct extension
        /// </summary>
        private string GetBackupDir(int backupNumber)
        {
            // For example DatabaseName "MyDatabase" with backupNumber 3 gives "MyDatabase3";
            // number 0 gives "MyDatabase0".
            return string.Format("{0}{1}", DatabaseName, backupNumber);
        }

        /// <summary>
        /// Initialize the hashtable and populate it with all types of objects that 
        /// have been saved in the past
        /// </summary>
        private void PopulateRegisteredTypes()
        {
            // The registry is read from disk only once per instance; after that, RegisterType and
            // Delete keep the in-memory dictionary and the type file in step.
            if (_registeredTypes == null)
            {
                _registeredTypes = new Dictionary<Type, string>();

                //Load metadata - IMPORTANT!!  Wp7 loads xml slowly because
                //it uses reflection.  If you are loading various types at different
                //time outside the confines of an XML file - you're in big trouble.
                var result = LoadDataResult<Dictionary<string, string>>(Path.Combine(DatabaseName, Constants.TypeFileName));

                if (result is DataResult<Dictionary<string, string>>)
                {
                    foreach (var key in result.Data.Keys)
                    {
                        // Keys are stored as Type.ToString() by SaveTypes and turned back into a
                        // Type here; a duplicate key would make Add throw.
                        _registeredTypes.Add(key.ToType(), result.Data[key]);
                    }
                }
            }
        }

        /// <summary>
        /// Check if a type has been registered
        /// </summary>
        /// <param name="type">The type to check</param>
        /// <returns>True if the type has been registered and the data currently exists</returns>
        private bool IsTypeRegistered(Type type)
        {
            //Populate the registered types
            GetRegisteredTypes();

            return _registeredTypes.ContainsKey(type);
        }

        /// <summary>
        /// Register a type in the dictionary and save the entire list
        /// </summary>
        /// <param name="type">The type to register</param>
        private void RegisterType(Type type)
        {
            if (IsTypeRegistered(type))
            {
                return;
            }

            //Add the item to the dictionary
            _registeredTypes.Add(type, string.Format("{0}{1}", type.Name, Constants.DefaultDataFileExtension));

            //Save the item to disk
            SaveTypes();
        }

        /// <summary>
        /// Write the dictionary to a file that's easily readable without reflection that slows the WP7 down significantly
        /// </summary>
        private void SaveTypes()
        {
            //The object to save
            var obj = new Dictionary<string, string>();

            //Cycle through the types
            foreach (var type in _registeredTypes.Keys)
            {
                obj.Add(type.ToString(), _registeredTypes[type]);
            }

            //Save the file
            SaveData(obj, Path.Combine(DatabaseName, Constants.TypeFileName));
        }

        /// <summary>
        /// Load an object saved by this class including the metadata with the filename specified
        /// </summary>
        /// <typeparam name="T">The type of the object</typeparam>
        /// <param name="fileName">The filename (CarList.xml or Shoppers\CarList.xml)</param>
        /// <returns>An object of type DataResult&lt;T&gt;</returns>
        private DataResult<T> LoadDataResult<T>(string fileName)
        {            
            return BytesToDataResult<T>(LoadBytesFromAFile(fileName));
        }

        /// <summary>
        /// Return the MetaData and Data as a data object
        /// </summary>
        private DataResult<T> BytesToDataResult<T>(byte[] bytes)
        {
            // An empty or missing file yields null instead of throwing, and Load then turns that
            // into default(T).
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            var result = new DataResult<T>();
            result.StorageSize = bytes.Length;

            //Decode the data
            bytes = DecodeData(bytes);
            // PlainSize is the decoded length minus the header, so it counts only the serialized
            // object bytes and not the version and date prefix.
            result.PlainSize = bytes.Length - _headerLength;
            
            //Get the version
            var version = Encoding.UTF8.GetString(bytes, 0, 5);
            result.Version =(decimal)Double.Parse(version);

            //Get the date
            var date = Encoding.UTF8.GetString(bytes, 5, Constants.LongDate.Length);
            result.ModifiedDate = DateTime.ParseExact(date, Constants.LongDate, CultureInfo.InvariantCulture);

            //Get the actual data (pack away the file signature and version number and file modified date)         
            var stream = new MemoryStream();
            // The header prefix is skipped so only the serialized object bytes reach the
            // deserializer.
            stream.Write(bytes, _headerLength, bytes.Length - _headerLength);
            stream.Seek(0, SeekOrigin.Begin);
            result.Data = _serializer.Deserialize<T>(stream.ToArray());
            return result;
        }

        /// <summary>
        /// Get meta data from a file 
        /// </summary>
        private Dictionary<string, string> LoadMetaData(string fileName)
        {
            //Load the MemoryStream
            var bytes = LoadBytesFromAFile(fileName);

            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            //Get the data         
            bytes = DecodeData(bytes);
            MemoryStream stream = new MemoryStream();
            // Metadata files share the same format byte and header layout as data files, so the
            // same header skip applies.
            stream.Write(bytes, _headerLength, bytes.Length - _headerLength);

            //Reset to start
            stream.Seek(0, SeekOrigin.Begin); 
            return _serializer.Deserialize<Dictionary<string, string>>(stream.ToArray());
        }

        /// <summary>
        /// Converts an object to bytes represented as the file format, the header followed by the serialized data
        /// </summary>
        /// <typeparam name="T">Type of the object</typeparam>
        /// <param name="obj">The object we're converting</param>
        /// <returns>A byte[] representation of the data and meta data</returns>
        private byte[] ObjectToBytes<T>(T obj)
        {
            var listOfBytes = new List<byte>();
            byte[] dataBytes = null;
            
            //Add the file format identifier
            listOfBytes.Add(GetFileFormatByte());

            //Actual data
            var headerBytes = BuildHeader();
            dataBytes = _serializer.Serialize(obj);

            //Encode the data
            dataBytes = EncodeData(headerBytes, dataBytes);

            //Append the data
            listOfBytes.AddRange(dataBytes);

            //Return the object as a byte array that we can save somewhere
            return listOfBytes.ToArray();
        }

        /// <summary>
        /// Save data to Data storage
        /// </summary>
        private void SaveData<T>(T obj, string fileName)
        {
            //Save the bytes
            SaveBytes(ObjectToBytes(obj), fileName);
        }

        /// <summary>
        /// Return the meta data file name for a data file
        /// </summary>
        private string GetMetaFileName(string fileName)
        {
            // For example "CarList.xml" becomes "CarList_" + Constants.MetaDataFileName + ".xml".
            // The directory part of fileName is dropped, so "Shoppers\CarList.xml" yields a
            // metadata file at the database root.
            return Path.GetFileNameWithoutExtension(fileName) + "_" + Constants.MetaDataFileName + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Return the current file format based on settings
        /// </summary>
        private byte GetFileFormatByte()
        {
            return (byte)Format;
        }

        /// <summary>
        /// Build a byte array of data that we should save at the beginning of the file:
        /// the database version (currently 1.0) and the modified date
        /// </summary>
        /// <returns>A byte array of data</returns>
        private byte[] BuildHeader()
        {
            var listOfBytes = new List<byte>();
            listOfBytes.AddRange(Encoding.UTF8.GetBytes(DatabaseVersion.ToString().PadRight(5, ' ')));
            listOfBytes.AddRange(Encoding.UTF8.GetBytes(DateTime.UtcNow.ToString(Constants.LongDate, CultureInfo.InvariantCulture)));
            return listOfBytes.ToArray();
        }

        /// <summary>
        /// Decode data based on the file format
        /// </summary>
        /// <param name="encoded">The encoded data read from disk</param>
        /// <returns>A decoded byte array</returns>
        private byte[] DecodeData(byte[] encoded)
        {
            //Remove the first file id tag byte
            var bytes = new byte[encoded.Length - 1];
            Array.Copy(encoded, 1, bytes, 0, encoded.Length - 1);

            // The first byte of every file is the EncodingFormat that was in force when it was
            // written, so files are decoded by their own format and not by the current Format
            // property.
            var format = (EncodingFormat)encoded[0];

            //See if the data has been encrypted
            var encryptedFormats = new[] { EncodingFormat.AesEncrypted, EncodingFormat.AesEncryptedAndLzoCompressed };

            if (encryptedFormats.Contains(format))
            {
                // A file saved encrypted cannot be read unless EncryptionPassword is set, even if
                // Format is now Plain.
                if (string.IsNullOrEmpty(EncryptionPassword))
                {
                    throw new ArgumentException("EncryptionPassword cannot be blank if AesEncrypted or AesEncryptedAndLzoCompressed");
                }

                // The salt is copied in on every call so changes to EncryptionSalt after
                // construction take effect on the next encode or decode.
                Encryption.Salt = EncryptionSalt;
                bytes = Encryption.DecryptBytes(bytes, EncryptionPassword);
            }

            //See if the data has been compressed
            var compressedFormats = new[] { EncodingFormat.LzoCompressed, EncodingFormat.AesEncryptedAndLzoCompressed };

            // Decompression must follow decryption because EncodeData compressed the plain header
            // and data before encrypting them.
            if (compressedFormats.Contains(format))
            {
                bytes = Compression.DecompressBytes(bytes);
            }

            return bytes;
        }

        /// <summary>
        /// Encode data returning the encoded bytes
        /// </summary>
        /// <param name="headerBytes">Any header information</param>
        /// <param name="dataBytes">The data that should be encoded</param>
        /// <returns>Encoded bytes</returns>
        private byte[] EncodeData(byte[] headerBytes, byte[] dataBytes)
        {
            //Move the header bits to the front
            var tempBytes = new byte[headerBytes.Length + dataBytes.Length];
            headerBytes.CopyTo(tempBytes, 0);
            // The data goes after _headerLength, not headerBytes.Length; the two agree only while
            // BuildHeader produces the same length it did in Setup, since the version string is
            // padded to 5 characters and the date follows Constants.LongDate.
            dataBytes.CopyTo(tempBytes, _headerLength);

            //See if the data should be compressed
            var compressedFormats = new[]{EncodingFormat.LzoCompressed, EncodingFormat.AesEncryptedAndLzoCompressed};

            // Compression runs before encryption on save, and DecodeData undoes them in the
            // reverse order, decrypting first and then decompressing; swapping either side breaks
            // existing files.
            if(compressedFormats.Contains(Format))
            {
                tempBytes = Compression.CompressBytes(tempBytes);               
            }

            //See if the data should be encrypted
            var encryptedFormats = new[] { EncodingFormat.AesEncrypted, EncodingFormat.AesEncryptedAndLzoCompressed };
            
            if (encryptedFormats.Contains(Format))
            {
                if (string.IsNullOrEmpty(EncryptionPassword))
                {
                    throw new ArgumentException("EncryptionPassword cannot be blank if AesEncrypted or AesEncryptedAndLzoCompressed");
                }

                Encryption.Salt = EncryptionSalt;
                tempBytes = Encryption.EncryptBytes(tempBytes, EncryptionPassword);
            }

            return tempBytes;
        }

        /// <summary>
        /// Open a file stream and write all data to disk
        /// </summary>
        /// <param name="data">The data to save</param>
        /// <param name="fileName">The relative file name</param>
        private void SaveBytes(byte[] data, string fileName)
        {
            //The file name needs to be RELATIVE from the data directory
            using (IStorageStream stream = Storage.StreamFactory(fileName, FileMode.Create, FileAccess.Write))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Read all bytes from a file
        /// </summary>
        /// <param name="fileName">The relative file name.  If the file does not exist it is created empty</param>
        /// <returns>Array of bytes, empty if no bytes found</returns>
        private byte[] LoadBytesFromAFile(string fileName)
        {
            //The file name needs to be RELATIVE from the data directory
            using (IStorageStream dataStream = Storage.StreamFactory(fileName, FileMode.OpenOrCreate, FileAccess.Read))
            {
                // The number of bytes to be written at a time.
                const int bufferSize = 4096;

                using (var outStream = new MemoryStream())
                {
                    var buffer = new byte[bufferSize];
                    int bytesRead;

                    // Simple copy.
                    while ((bytesRead = dataStream.Read(buffer, 0, bufferSize)) > 0)
                    {
                        outStream.Write(buffer, 0, bytesRead);
                    }

                    //Reset
                    outStream.Seek(0, SeekOrigin.Begin);
                    return outStream.ToArray();
                }
            }
        }
    }
}
