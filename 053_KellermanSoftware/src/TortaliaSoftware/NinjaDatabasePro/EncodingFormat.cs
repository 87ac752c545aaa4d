/*
 * Four encodings for stored data: plain, encrypted, compressed, or both.
 */
namespace TortaliaSoftware.NinjaDatabasePro
{
  public enum EncodingFormat
  {
    Plain,
    EncryptedAndCompressed,
    Encrypted,
    Compressed,
  }
}
