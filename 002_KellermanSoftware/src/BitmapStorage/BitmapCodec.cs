/*
 * Stores a WriteableBitmap in a binary stream as pixel width, pixel height and then every pixel's
 * raw bytes, and rebuilds one from that layout. ReadBitmap reads the fields in the order
 * WriteBitmap writes them, and no marker ends the pixel block.
 */
using System;
using System.IO;

namespace BitmapStorage
{
    /// <summary>
    /// Writes and reads bitmaps as their size followed by the raw pixel data
    /// </summary>
    internal static class BitmapCodec
    {
        public static void WriteBitmap(System.IO.BinaryWriter writer, System.Windows.Media.Imaging.WriteableBitmap bitmap)
        {
            writer.Write(bitmap.PixelWidth);
            writer.Write(bitmap.PixelHeight);

            // Each pixel is a four-byte int, so a 10 by 5 bitmap gives 50 pixels and 200 bytes.
            int byteCount = bitmap.Pixels.Length * 4;

            byte[] bytes = new byte[byteCount];

            Buffer.BlockCopy(bitmap.Pixels, 0, bytes, 0, byteCount);

            writer.Write(bytes, 0, bytes.Length);
        }

        public static System.Windows.Media.Imaging.WriteableBitmap ReadBitmap(System.IO.BinaryReader reader)
        {
            int width = reader.ReadInt32();
            int height = reader.ReadInt32();

            System.Windows.Media.Imaging.WriteableBitmap bitmap = new System.Windows.Media.Imaging.WriteableBitmap(width, height);

            int byteCount = bitmap.Pixels.Length * 4;

            // ReadBytes returns fewer bytes at the end of the stream, and the copy below then
            // throws.
            byte[] bytes = reader.ReadBytes(byteCount);

            Buffer.BlockCopy(bytes, 0, bitmap.Pixels, 0, byteCount);

            return bitmap;
        }

        internal sealed class TypedValue
        {
            internal object Value;
            internal Type ValueType;
        }
    }
}
