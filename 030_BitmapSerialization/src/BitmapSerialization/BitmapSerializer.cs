/*
 * Writes a WriteableBitmap to a binary stream as its width and height followed by its raw pixel
 * bytes, and reads that layout back into a new bitmap. ReadBitmap expects the exact order
 * WriteBitmap writes and rejects negative, oversized or short data with a SerializerException.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using KellermanSoftware.Serialization;

namespace BitmapSerialization
{
    internal static class BitmapSerializer
    {
        public static void WriteBitmap(BinaryWriter writer, WriteableBitmap bitmap)
        {
            writer.Write(bitmap.PixelWidth);
            writer.Write(bitmap.PixelHeight);
            // Each pixel is one Int32, so a 10x20 bitmap has 200 pixels and needs 800 bytes.
            Int32 byteCount = bitmap.Pixels.Length * 4;
            Byte[] buffer = new Byte[byteCount];
            Buffer.BlockCopy(bitmap.Pixels, 0, buffer, 0, byteCount);
            writer.Write(buffer, 0, buffer.Length);
        }

        public static WriteableBitmap ReadBitmap(BinaryReader reader)
        {
            Int32 width = reader.ReadInt32();
            Int32 height = reader.ReadInt32();
            if (width < 0 || height < 0)
                throw new SerializerException("Invalid bitmap dimensions: " + width + "x" + height);
            // Computed in Int64 so the product cannot overflow: 50000x50000 gives 10,000,000,000
            // bytes, which is rejected.
            Int64 expectedBytes = (Int64)width * height * 4;
            if (expectedBytes > Int32.MaxValue)
                throw new SerializerException("Bitmap dimensions too large: " + width + "x" + height);
            Stream stream = reader.BaseStream;
            // This check runs before the bitmap is allocated, and only when the stream can report
            // its remaining length.
            if (stream != null && stream.CanSeek && expectedBytes > stream.Length - stream.Position)
                throw new SerializerException("Bitmap data is shorter than its dimensions require");
            var bitmap = new WriteableBitmap(width, height);
            Int32 byteCount = bitmap.Pixels.Length * 4;
            Byte[] buffer = reader.ReadBytes(byteCount);
            // ReadBytes returns fewer bytes when the stream ends early.
            if (buffer.Length != byteCount)
                throw new SerializerException("Bitmap data is shorter than its dimensions require");
            Buffer.BlockCopy(buffer, 0, bitmap.Pixels, 0, byteCount);
            return bitmap;
        }

    }
}
