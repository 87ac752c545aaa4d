using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;

namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// The object that gets serialized and stored in the database
    /// </summary>
    public class DataResult<T>
    {
        /// <summary>
        /// Gets or sets the Data
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// Gets or sets the database version the object was serialized in. So newer applications can migrate the 
        /// older version of the objects based on this value. We cannot serialize decimal with the built
        /// in serializer, we must serialize string
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Size of the decoded data without our added header
        /// </summary>
        public int PlainSize { get; set; }

        /// <summary>
        /// Modified Date
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Encrypted/compressed size of the file stored on disk
        /// </summary>
        public int StorageSize { get; set; }

        /// <summary>
        /// Percent reduction of encryption/compression
        /// </summary>
        public decimal PercentReduction
        {
            get
            {
                if (PlainSize == 0)
                {
                    return 0;
                }
                else
                {
                    // The result is a fraction, not a percent. A StorageSize of 60 against a
                    // PlainSize of 100 gives 0.4. Formats that grow the data give a negative
                    // result.
                    return 1 - ((decimal)this.StorageSize / (decimal)this.PlainSize);
                }

            }
        }

        /// <summary>
        /// Used if meta data is requested
        /// </summary>
        public Dictionary<string, string> MetaData { get; set; }
    }

    /// <summary>
    /// Constants shared by the on-disk layout. Changing the date format, its size or the version
    /// padding makes existing files unreadable.
    /// </summary>
    public static class NinjaDbStrings
    {
        /// <summary>
        /// Gets the  name for the top level directory in storage (not really needed for Isolated Storage)
        /// </summary>
        public const string DEFAULT_DIRECTORY = "NinjaDatabase";


        /// <summary>
        /// Gets the file name that the Signatures are stored in
        /// </summary>
        public const string REGISTERED_TYPES_FILE = "RegisteredTypes.njdb";

        /// <summary>
        /// Gets the default password for encrypted filed that never gets set
        /// </summary>
        public const string DEFAULT_PASSWORD = "<DEFAULT_PASSWORD>";

        /// <summary>
        /// Gets the error message for when encoding fails due to the user, should set an encryption password
        /// </summary>
        public const string SET_PASSWORD = @"You have specified encryption without specifying a password. Please set the EncryptionPassword property";

        /// <summary>
        /// Gets the default encyption salt. Must be 8 bytes
        /// </summary>
        public const string DEFAULT_SALT = "01230123";

        /// <summary>
        /// Gets the MetaData file tag
        /// </summary>
        public const string METADATA_FILE_TAG = ".meta";

        /// <summary>
        /// Gets the modified date culture
        /// </summary>
        public static IFormatProvider MOD_DATE_CULTURE = new CultureInfo("en-US");

        /// <summary>
        /// Gets the modified date format, which always yields SIZE_OF_MODIFIED_DATE_BYTES characters
        /// </summary>
        public const string MOD_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fffffff";

        /// <summary>
        /// Gets the size in bytes of the modified date
        /// </summary>
        public const int SIZE_OF_MODIFIED_DATE_BYTES = 27;

        /// <summary>
        ///When searching for all directories or files in the Parent Directory 
        /// </summary>
        public const string SEARCH_ALL = "*";

      
       /// <summary>
       /// Product key for verifying product license
       /// </summary>
        public const string PRODUCT_KEY = "pyE0jxXaHNJYLALe1EBYnSwTHPeyoPcd4607tuS1fmHiwfabeuZCFi17IuRjDZn6BX8uOJjTdovQ8r6dk9zdKzOwx8SQYtJnUMgIpFMSIajOGha8611+BQcFtSDmMm3gzHhJug8CAqi3sflZXavNJ94YVTJVcBD/PsVFdu11qFRtsdEbztTQI/0/hvFjMYgBoaCMKGSp1J3RDqyejHFS+j4TITBVwc2LGcj9Fu1BUQp3j/5/WipQOJKN2eMv3qV7iaK2plR7ezRt26rIkR4ixQ==";

        /// <summary>
        /// Seed for verifying product license
        /// </summary>
        public const string SEED = "kkLhJVTh1SdwZK+BE1xiKi9u1t9i/kTCCadl4hAxLoFNIe6PYu3V0k4E0xA2i3CZLb4CWShPYkYOuQeXo3vSxs/+Ar77XI4FQVdbALMWhip3vdeeeJ/8Gg5utZ+NdIFExKg6mkiqFi5iCUV/zhLqwcYdT5v9fT7gssDRHclXLPPQvT03HwIr99N55E2s+lKOKru/M0LHLWiCe9yZW+Rsn+kxU95CKNj+g3wZ2esm5ZwHbJvummlGyc7i/uOjsZxlQom/8yQXconVlwf1g5QD/B5jLZZq5+C0cOpFKuaHCXfnOoDUQeOeIw==";

        /// <summary>
        /// Your user name for verifying product license
        /// </summary>
        public const string USERNAME = "dTMqpvFPof+48tnSv/CMsEx+5fd+DO8HXCmQsqeJ0dCwkrZWLj21iA==";

        /// <summary>
        /// Your license key for verifying product license
        /// </summary>
        public const string LICENSE = "J6XDZGy0UdfLN5wlFP20X7epcPSzcsL6txOQVYy5Bzw=";

        /// <summary>
        /// The name of the directory for the backup function appended with a number from 0 to 99
        /// </summary>
        public const string BACKUP_DIR = "Backup";




    }
}
