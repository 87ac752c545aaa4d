/*
 * Copies one storage stream into another in 32 KB chunks, writing each chunk as it is read until
 * the input's Read returns zero.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    public abstract class BaseStorageLogic
    {
        /// <summary>
        /// Copies the input to the output stream
        /// </summary>
        public void CopyStream(IStorageStream input, IStorageStream output)
        {
            var buffer = new byte[32768];
            int read;

            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);                
            }

        }
    }
}
