using System.IO.IsolatedStorage;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This class implements logic common to all storage classes
    /// </summary>
    public abstract class BaseStorageLogic
    {
        /// <summary>
        /// Internal isolated storage file
        /// </summary>
        internal IsolatedStorageFile isolatedStorage;

        /// <summary>
        /// Copies a stream by using a buffer
        /// </summary>
        /// <param name="input">The source</param>
        /// <param name="output">The destination</param>
        public void CopyStream(IStorageStream input, IStorageStream output)
        {
            // The 32 KB buffer is reused for every read, so memory use stays fixed however long
            // the input is.
            byte[] buffer = new byte[32 * 1024];
            int bytesRead;
            // Read may return fewer bytes than asked for, so the loop runs until it returns zero,
            // and only the bytes actually read are written.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}
