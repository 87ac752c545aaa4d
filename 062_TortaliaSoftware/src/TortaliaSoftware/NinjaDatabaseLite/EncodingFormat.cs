/*
 * Names four encodings for stored data: plain, AES, LZO, or both.
 */
namespace TortaliaSoftware.NinjaDatabaseLite
{
    public enum EncodingFormat
    {
        Plain,
        AesEncryptedAndLzoCompressed,
        AesEncrypted,
        LzoCompressed
    }
}
