/*
 * Decides whether the product may run, either from a user name and license key or, when both are
 * missing, from an encrypted trial-expiry file in the app's local storage folder.
 * CheckLicenseAsync is the entry point. The key path base64-decodes and decrypts the key, then
 * compares it with a string built from product, user and version. The trial path finds or creates
 * a .bin file that holds an encrypted date. All encryption goes through one shared Encryptor,
 * whose salt the static constructor sets, and always uses the same password. Each check writes its
 * outcome text to AdditionalInfo, so that text reflects only the most recent call.
 */
using TortaliaSoftware.SerializationWinRT;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;

namespace TortaliaSoftware.NinjaWinRTDatabase.Licensing
{
    /// <summary>
    /// In charge of license checking and generating license files
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class  LicenseManager
    {
        /// <summary>
        /// Runs once before any member is used, so every encrypt and decrypt call sees the salt
        /// already set on the shared Encryptor.
        /// </summary>
        static LicenseManager()
        {
            _encryptor = new Encryptor();
            _encryptor.Salt = _salt;
        }

        private static readonly Encryptor _encryptor;
        private const string _salt = "YOUR_SALT_HERE";
        private const string _password = "YOUR_PASSWORD_HERE";
        private const string _website = "www.product-vendor.example";
        /// <summary>
        /// Number of days added to today's date when the trial file is first written.
        /// </summary>
        private const int _expirationDays = 31;
        /// <summary>
        /// Used both to write and to parse the expiry date, so the stored text is eight digits:
        /// year, then month, then day.
        /// </summary>
        private const string _dateFormat = "yyyyMMdd";

        /// <summary>
        /// Useful info about checking the license.  Could be used to debug why license checking isn't working
        /// </summary>
        public static string AdditionalInfo { get; private set; }

        /// <summary>
        /// Checks the license.  Returns false if invalid
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> CheckLicenseAsync(string productShortName, string productFullName, int majorVersion, string userName, string licenseKey)
        {
            // The trial path is taken only when both values are null or empty. If just one is
            // supplied, the key path runs, and a missing key fails the comparison.
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(licenseKey))
            {
                bool expired = await CheckTrialIsExpiredAsync(productShortName, majorVersion).ConfigureAwait(false);

                if (expired)
                {
                    AdditionalInfo = $"Your trial of {productFullName} has expired.  Please purchase a full version at {_website}";
                    return false;
                }
                else
                {
                    AdditionalInfo = $"Trial Valid";
                    return true;
                }
            }
            else
            {
                // Stays empty when decryption throws (null or malformed key, or a decrypt error).
                // The empty string never equals the target, because the target always contains
                // "V".
                string decryptedKey = string.Empty;

                try
                {
                    decryptedKey = DecryptString(licenseKey);
                }
                catch
                {
                    //Ignore any decryption errors
                }

                // The decrypted key must match the target exactly, using ordinal, case-sensitive
                // string equality.
                if (GetTarget(productShortName, userName, majorVersion) != decryptedKey)
                {
                    AdditionalInfo = $"Invalid license key for {productFullName}. Please log a support ticket at {_website}.";
                    return false;
                }
                else
                {
                    AdditionalInfo = $"Valid License";
                    return true;
                }
            }
        }

        /// <summary>
        /// Checks if the trial license file has expired
        /// </summary>
        /// <returns></returns>
        private static async Task<bool> CheckTrialIsExpiredAsync(string productShortName, int majorVersion)
        {
            var file = await GetMatchingFileAsync(productShortName, majorVersion).ConfigureAwait(false);

            // No matching file means this is the first run for this product and version, so the
            // trial starts now and is reported as not expired.
            if (file == null)
            {
                //File is not there so generate the file
                //that will expire in 31 days if the file is not edited
                await GenerateTrialExpirationFileAsync(productShortName, majorVersion).ConfigureAwait(false);

                //It will expire in 31 days
                return false;
            }
            else
            {
                //Read expiration from the file
                //If the user changed the date to the future then the file will be bad
                var expireDate = await GetExpirationDateAsync(file).ConfigureAwait(false);

                //If the expiration is still going on then return false other wise return true
                return DateTime.Now > expireDate;
            }
        }

        /// <summary>
        /// Looks for a file with the product name and version as the start of its name
        /// </summary>
        /// <param name="productShortName"></param>
        /// <param name="majorVersion"></param>
        /// <returns></returns>
        private static async Task<StorageFile> GetMatchingFileAsync(string productShortName, int majorVersion)
        {
            StorageFolder localFolder = ApplicationData.Current.LocalFolder;
            // Lists every file in the app's local folder. The filter below keeps names that start
            // with the short name, a dash and the major version and end in .bin, such as
            // "Ninja-2-5.bin".
            var localFiles = await localFolder.GetFilesAsync().AsTask().ConfigureAwait(false);

            //Remove any file that doesn't start with the expected prefix
            IEnumerable<StorageFile> fileQuery = localFiles.Where(file => file.Name.StartsWith($"{productShortName}-{majorVersion}") && file.Name.EndsWith(".bin"));

            //Return first matching file or null
            return fileQuery.FirstOrDefault();
        }

        /// <summary>
        /// Generate the expiration trial file
        /// </summary>
        /// <returns></returns>
        private static async Task GenerateTrialExpirationFileAsync(string productShortName, int majorVersion)
        {
            // Today is midnight of the current day, so the expiry is midnight 31 days later.
            // CheckTrialIsExpiredAsync treats the trial as expired from that moment.
            DateTime expires = DateTime.Today.AddDays(_expirationDays);
            byte[] textBytes = Encoding.UTF8.GetBytes(expires.ToString(_dateFormat));

            //Use the password and salt to encrypt the expiration date before generating the file
            byte[] encryptedBytes = _encryptor.EncryptBytes(textBytes, _password);

            var random = new Random();
            // random.Next(0, 9) yields 0 through 8, giving names like "Ninja-2-4.bin". The prefix
            // lookup finds the file whatever the suffix is.
            string fileName = $"{productShortName}-{majorVersion}-{random.Next(0, 9)}.bin";

            StorageFolder localFolder = ApplicationData.Current.LocalFolder;
            // ReplaceExisting overwrites a file with the same name instead of failing.
            var licenseFile = await localFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting).AsTask().ConfigureAwait(false);

            await FileIO.WriteBytesAsync(licenseFile, encryptedBytes).AsTask().ConfigureAwait(false);
        }


        /// <summary>
        /// Gets the expiration date from the file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private static async Task<DateTime> GetExpirationDateAsync(StorageFile file)
        {
            // Reads the whole file and decrypts it with the same password and salt that were used
            // to write it.
            var buff = await FileIO.ReadBufferAsync(file).AsTask().ConfigureAwait(false);
            var bytes = buff.ToArray();
            var decrypted = _encryptor.DecryptBytes(bytes, _password);
            string expires = Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
            // If the text is not an eight-digit date in the expected format, MinValue is returned.
            // DateTime.Now is always later than MinValue, so the trial is reported as expired.
            return DateTime.TryParseExact(expires, _dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt) ? dt : DateTime.MinValue;
        }


        /// <summary>
        /// Decrypts the a string with a password
        /// </summary>
        /// <param name="encryptedString"></param>
        /// <returns></returns>
        private static string DecryptString(string encryptedString)
        {
            // Keys are expected as base64 text. Malformed input throws FormatException here, which
            // CheckLicenseAsync swallows.
            var bytes = Convert.FromBase64String(encryptedString);

            //Use the password and salt to decrypt the string
            var decrypted = _encryptor.DecryptBytes(bytes, _password);

            return Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
        }

        /// <summary>
        /// Generate the key target
        /// </summary>
        /// <returns></returns>
        private static string GetTarget(string productShortName, string userName, int majorVersion)
        {
            // Joins the parts with no separator between product and user name; for example,
            // "Ninja", "user1" and 2 give "Ninjauser1V2".
            return $"{productShortName}{userName}V{majorVersion}";
        }

    }
}
