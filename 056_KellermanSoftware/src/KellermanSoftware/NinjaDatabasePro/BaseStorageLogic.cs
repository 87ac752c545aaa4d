using System.IO.IsolatedStorage;
namespace KellermanSoftware.NinjaDatabasePro {
    /// <summary>
    /// A base class for storage logic. Inherit from this class to create serializers.
    /// </summary>
    public abstract class BaseStorageLogic {
        // ReSharper disable InconsistentNaming
        // ReSharper restore InconsistentNaming
        internal IsolatedStorageFile storageFile;
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Copies the stream.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="output">The output.</param>
        public  void CopyStream(IStorageStream input, IStorageStream output) {
            // Copies in 32 KB chunks so the whole stream is never held in memory. It reads until
            // Read returns 0, so an empty input writes nothing.
            byte[] buffer = new byte[32768];
            int read;

            while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
                // Writes only the bytes actually read, because the last chunk is usually shorter
                // than the buffer.
                output.Write(buffer, 0, read);
            }
        }
    }
}
