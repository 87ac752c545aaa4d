/*
 * Decides whether the caller may proceed, either by matching a key against an expected value or by
 * enforcing a 31-day trial whose expiry date is kept encrypted in a file in the app's local
 * folder. UpdateCacheAsync picks the mode: with no format and no suffix it runs the trial path
 * through IsExpiredAsync, which finds or creates the file via FindFileAsync, WriteFileAsync and
 * ReadTimestampAsync; otherwise it decrypts the suffix and compares it with FormatKey. Every path
 * shares one Encryptor set up in the static constructor, and each call records its outcome in
 * CachedText.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using TortaliaSoftware.NinjaWinRTDatabase;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;
using TortaliaSoftware.SerializationWinRT;

namespace TortaliaSoftware.Indexing
{
    /// <summary>
    /// Validates a key or a trial period stored as an encrypted file in the local folder
    /// </summary>
    internal static class FileOperations
    {
        /// <summary>
        /// Shared by every encrypt and decrypt call; the static constructor configures it before
        /// any member of the class can run.
        /// </summary>
        private static readonly Encryptor Encryptor;

        private static string _cachedText;

        /// <summary>
        /// Message describing the result of the last check
        /// </summary>
        public static string CachedText
        {
            // Overwritten by every UpdateCacheAsync call, so it describes only the most recent
            // check.
            get { return _cachedText; }
            private set { _cachedText = value; }
        }

        static FileOperations()
        {
            Encryptor = new Encryptor();
            // The salt is applied once here because every later EncryptData and DecryptPayload
            // call relies on this same configured instance.
            TimeWindow.ApplySalt(Encryptor, AsyncStreamReader.DecodePooledString(4L, 4, 1365082342), 'ø', 144);
        }

        public static async Task<bool> UpdateCacheAsync(string filePath, string key, int retries, string format, string suffix)
        {
            // The trial path runs only when both format and suffix are empty; if either is
            // supplied, the key comparison below runs instead.
            if (string.IsNullOrEmpty(format) && string.IsNullOrEmpty(suffix))
            {
                bool expired = await IsExpiredAsync(filePath, retries).ConfigureAwait(false);

                if (expired)
                {
                    CachedText = string.Format(Field.DecodeString(null, 4, 111254864), key, MemoryStorage.DecodeString(716981858, 6, 28, null));
                    return false;
                }

                CachedText = StringDecoder.DecodeString(20, 6, 1794408295);
                return true;
            }

            // Stays empty when decryption throws, so a suffix that cannot be decrypted reaches the
            // comparison below instead of escaping as an exception.
            string content = string.Empty;

            try
            {
                // Convert.FromBase64String throws FormatException on malformed input and
                // ArgumentNullException on null; the empty catch swallows both.
                content = DecryptText(suffix);
            }
            catch
            {
            }

            // Passes only on an exact ordinal string match between the text built from filePath,
            // format and retries and the decrypted suffix.
            if (FormatKey(filePath, format, retries) != content)
            {
                CachedText = string.Format(AsyncStreamReader.DecodePooledString(7L, 4, 1365082921), key, MemoryStorage.DecodeString(716981858, 6, 18, null));
                return false;
            }

            CachedText = ExpiringCache.ReadTableString(5, null, 100415856, null);
            return true;
        }

        private static async Task<bool> IsExpiredAsync(string fileName, int number)
        {
            StorageFile file = await FindFileAsync(fileName, number).ConfigureAwait(false);

            // No matching file means a first run: a file with an expiry 31 days ahead is written
            // and the trial counts as not expired.
            if (file == null)
            {
                await WriteFileAsync(fileName, number);
                return false;
            }

            DateTime expires = await ReadTimestampAsync(file).ConfigureAwait(false);
            // An unreadable file yields DateTime.MinValue, so any later value from
            // Field.GetDateValue is greater and the trial counts as expired.
            return Field.GetDateValue('ƈ', 439) > expires;
        }

        private static async Task<StorageFile> FindFileAsync(string prefix, int number)
        {
            StorageFolder folder = ApplicationData.Current.LocalFolder;
            // Lists every file in the local folder and keeps the first whose name has both the
            // formatted prefix and the fixed ending, or null if none does.
            var files = await folder.GetFilesAsync().AsTask().ConfigureAwait(false);
            return files.Where(n => n.Name.EndsWith(SchemaClass.DecodeString(1, null, 1978445900))
                && n.Name.StartsWith(string.Format(AsyncStreamReader.DecodePooledString(1L, 1, 1365082345), prefix, number))).FirstOrDefault();
        }

        private static async Task WriteFileAsync(string fileName, int number)
        {
            DateTime expires = Field.GetDateValue('ͻ', 827).AddDays(31d);
            byte[] data = Encoding.UTF8.GetBytes(expires.ToString(ExpiringCache.ReadPooledString(5L, null, 7, 1904298603)));
            byte[] encrypted = NodeEntry.EncryptData(Encryptor, data, Field.DecodeString(null, 5, 111254937), 897, 938);

            Random random = new Random();
            // Random.Next(0, 9) excludes its upper bound, so the appended digit is 0 to 8;
            // FindFileAsync matches only the prefix and ending, so any of these names is found
            // later.
            string uniqueName = string.Format(ExpiringCache.ReadInternedString(6, 8L, 1039201617, '\u0082'), fileName, number, random.Next(0, 9));

            StorageFolder folder = ApplicationData.Current.LocalFolder;
            // ReplaceExisting overwrites a file with the same generated name instead of failing.
            StorageFile file = await folder.CreateFileAsync(uniqueName, CreationCollisionOption.ReplaceExisting).AsTask().ConfigureAwait(false);
            await FileIO.WriteBytesAsync(file, encrypted).AsTask().ConfigureAwait(false);
        }

        private static async Task<DateTime> ReadTimestampAsync(StorageFile file)
        {
            IBuffer buffer = await FileIO.ReadBufferAsync(file).AsTask().ConfigureAwait(false);
            byte[] data = buffer.ToArray();
            byte[] bytes = RecordIndex2.DecryptPayload(Encryptor, data, Field.DecodeString(null, 0, 111254940), 364, 353);
            string text = Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            DateTime parsed;
            // Parsing uses the exact format and culture given here; on failure MinValue is
            // returned rather than an exception.
            if (DateTime.TryParseExact(text, ExpiringCache.ReadPooledString(5L, null, 1, 1904298605), PrimaryKeyAttribute.GetCulture(1009, 949), DateTimeStyles.None, out parsed))
                return parsed;

            return DateTime.MinValue;
        }

        private static string DecryptText(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] bytes = RecordIndex2.DecryptPayload(Encryptor, data, Field.DecodeString(null, 6, 111254938), 982, 987);
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        private static string FormatKey(string name, string format, int number)
        {
            // The name, format and number fill the template's placeholders, and the result is the
            // text the decrypted suffix must equal.
            return string.Format(IgnoreColumnAttribute.DecodeString(2, 856558773, '\u00A0'), name, format, number);
        }
    }
}
