using System;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Reflection;
using TortaliaSoftware.Serialization;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Strongly type methods for internal use only
    /// </summary>
    internal static class NinjaDBUtility
    {
		/// <summary>
		/// Creates a directory
		/// </summary>
		internal static void CreateDirectory(string dir)
		{
			Directory.CreateDirectory(dir);
		}

		/// <summary>
		/// Used for strongly typed getCustomAttributes
		/// </summary>
		internal static bool HasCustomAttribute(this PropertyInfo info, Type type, bool inherits)
		{
			return info.IsDefined(type, inherits); 
		}

        /// <summary>
        /// Used for strongly typed GetCustomAttribute 
        /// </summary>
		internal static Attribute GetCustomAttribute(this PropertyInfo info, Type type, bool inherits)
		{
			return Attribute.GetCustomAttribute(info, type, inherits);
		}

        /// <summary>
        /// Used for strongly typed GetCustomAttribute
        /// </summary>
		internal static Attribute GetCustomAttribute(this Type type, Type attributetype, bool inherits)
		{
			return Attribute.GetCustomAttribute(type, attributetype);
		}

#if NINJADB_STREAM_CODECS // uncalled; written for a Compression enum (GZip/None) and an Encryption with EncryptionEnabled, which this build does not have (README)
        /// <summary>
        /// Saves a file in unencrypted BSON format to the storage object. Encrypts the stream if requested.
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="relativePath"></param>
        /// <param name="data"></param>
        /// <param name="encryption"></param>
        /// <param name="compression"></param>
        internal static void SaveFile(IStorage storage, string relativePath, byte[] data,
            Encryption encryption, Compression compression)
        {
            // Order on save is compress first, then encrypt. GetBytesFromFile must undo it in
            // reverse order, decrypting and then decompressing.
            if (encryption.EncryptionEnabled)
            {
                MemoryStream outputFile = new MemoryStream();

                SymmetricAlgorithm cryptoProvider = encryption.StreamingCryptoServiceProvider();

                GZipStream decompressionStream;
                CryptoStream cryptoStream;
                switch (compression)
                {
                    case Compression.GZip:
                        cryptoStream = new CryptoStream(outputFile, cryptoProvider.CreateEncryptor(),
                            CryptoStreamMode.Write);
                        decompressionStream = new GZipStream(cryptoStream, CompressionMode.Compress, false);
                        decompressionStream.Write(data, 0, data.Length);
                        // The gzip stream is closed before the crypto stream so the gzip trailer
                        // is written and then the final padded cipher block is flushed. Reversing
                        // the order would truncate the output.
                        decompressionStream.Close();
                        cryptoStream.Close();
                        outputFile.Close();
                        break;
                    case Compression.None:
                        cryptoStream = new CryptoStream(outputFile, cryptoProvider.CreateEncryptor(),
                            CryptoStreamMode.Write);
                        cryptoStream.Write(data, 0, data.Length);
                        cryptoStream.Close();
                        outputFile.Close();
                        break;
                    default:
                        throw new SerializationException("Unknown compression type " + compression.ToString());
                }

                // ToArray remains valid on a closed MemoryStream, which is why the buffer is read
                // after Close.
                storage.SaveFileBytes(outputFile.ToArray(), relativePath);
            }
            else
            {
                switch (compression)
                {
                    case Compression.GZip:
                        MemoryStream outputFile = new MemoryStream();
                        // The final false argument means the inner stream is closed along with the
                        // gzip stream.
                        GZipStream decompressionStream = new GZipStream(outputFile, CompressionMode.Compress, false);
                        decompressionStream.Write(data, 0, data.Length);
                        decompressionStream.Close();
                        outputFile.Close();
                        storage.SaveFileBytes(outputFile.ToArray(), relativePath);
                        break;
                    case Compression.None:
                        // Uncompressed, unencrypted data is handed to storage as is, with no copy.
                        storage.SaveFileBytes(data, relativePath);
                        break;
                    default:
                        throw new SerializationException("Unknown compression type " + compression.ToString());

                }
            }
        }

        /// <summary>
        /// Gets the bytes from a file that was serialized with BSON, optionally decrypting the data.
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="filePath"></param>
        /// <param name="encryption"></param>
        /// <param name="compression"></param>
        /// <returns></returns>
        internal static byte[] GetBytesFromFile(IStorage storage, string filePath, Encryption encryption, Compression compression)
        {
            MemoryStream bson;

            // Encryption and Compression must match the values used when saving, or decryption or
            // decompression will fail or produce garbage.
            if (encryption.EncryptionEnabled)
            {
                MemoryStream stream = new MemoryStream(storage.GetFileBytes(filePath));
                SymmetricAlgorithm cryptoProvider = encryption.StreamingCryptoServiceProvider();

                switch (compression)
                {
                    case Compression.GZip:
                        bson = new MemoryStream();
                        CryptoStream cryptoStream = new CryptoStream(stream, cryptoProvider.CreateDecryptor(),
                            CryptoStreamMode.Read);
                        GZipStream decompressionStream = new GZipStream(cryptoStream, CompressionMode.Decompress, false);
                        // Reads in 1024 byte chunks until Read returns zero. The last pass writes
                        // a zero count, which has no effect.
                        byte[] buffer = new byte[1024];
                        int count;
                        do
                        {
                            count = decompressionStream.Read(buffer, 0, 1024);
                            bson.Write(buffer, 0, count);
                        } while (count > 0);

                        decompressionStream.Close();
                        cryptoStream.Close();
                        break;
                    case Compression.None:
                        bson = new MemoryStream();
                        cryptoStream = new CryptoStream(stream, cryptoProvider.CreateDecryptor(),
                            CryptoStreamMode.Read);
                        buffer = new byte[1024];

                        do
                        {
                            count = cryptoStream.Read(buffer, 0, 1024);
                            bson.Write(buffer, 0, count);
                        } while (count > 0);

                        cryptoStream.Close();
                        break;
                    default:
                        throw new SerializationException("Unknown compression type " + compression.ToString());

                }

                stream.Close();
            }
            else
            {
                switch (compression)
                {
                    case Compression.GZip:
                        // The using block disposes the source stream, but bson is created inside
                        // it and survives, so it can be read once the block ends.
                        using (MemoryStream stream = new MemoryStream(storage.GetFileBytes(filePath)))
                        {
                            bson = new MemoryStream();
                            GZipStream decompressionStream = new GZipStream(stream, CompressionMode.Decompress, false);
                            byte[] buffer = new byte[1024];
                            int count;
                            do
                            {
                                count = decompressionStream.Read(buffer, 0, 1024);
                                bson.Write(buffer, 0, count);
                            } while (count > 0);
                            break;
                        }
                    case Compression.None:
                        // In the plain case the storage result is returned directly. On
                        // SilverlightStorage a missing file therefore yields null here.
                        return storage.GetFileBytes(filePath);
                    default:
                        throw new SerializationException("Unknown compression type " + compression.ToString());
                }
            }

            return bson.ToArray();
        }
#endif
    }
}
