/*
 * Copies one storage stream into another in 32 KB chunks, reading until a read returns zero and
 * writing only the bytes each read returned.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    public abstract class BaseStorageLogic
    {
        public void CopyStream(IStorageStream input, IStorageStream output)
        {
            byte[] buffer = new byte[32768];
            int read;

            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }
    }
}
