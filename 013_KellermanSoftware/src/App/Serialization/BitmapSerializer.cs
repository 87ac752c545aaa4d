/*
 * Stores a WriteableBitmap as its pixel width and height, then four bytes per pixel entry, and
 * reads that layout back in the same order. Bad sizes or short data raise SerializerException.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using KellermanSoftware.Serialization;

namespace App.Serialization
{
    internal static class BitmapSerializer
    {
        /// <summary>
        /// Writes the bitmap to the specified writer.
        /// </summary>
        public static void WriteBitmap(BinaryWriter writer, WriteableBitmap bitmap)
        {
            writer.Write(bitmap.PixelWidth);
            writer.Write(bitmap.PixelHeight);
            // Four bytes per pixel entry: a 10x2 bitmap gives 80 bytes.
            var byteCount = bitmap.Pixels.Length * 4;
            var bytes = new byte[byteCount];
            Buffer.BlockCopy(bitmap.Pixels, 0, bytes, 0, byteCount);
            writer.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads a bitmap from the specified reader.
        /// </summary>
        public static WriteableBitmap ReadBitmap(BinaryReader reader)
        {
            var width = reader.ReadInt32();
            var height = reader.ReadInt32();
            if (width < 0 || height < 0 || (long)width * height * 4 > int.MaxValue)
                throw new SerializerException("Invalid bitmap dimensions: " + width + "x" + height);
            var byteCount = width * height * 4;
            var stream = reader.BaseStream;
            // On seekable streams, short data fails before the bitmap is allocated.
            if (stream != null && stream.CanSeek && stream.Length - stream.Position < byteCount)
                throw new SerializerException("Bitmap pixel data is truncated");
            var bmp = new WriteableBitmap(width, height);
            var bytes = reader.ReadBytes(byteCount);
            // ReadBytes returns fewer bytes at stream end, which covers non-seekable streams.
            if (bytes.Length < byteCount)
                throw new SerializerException("Bitmap pixel data is truncated");
            Buffer.BlockCopy(bytes, 0, bmp.Pixels, 0, byteCount);
            return bmp;
        }
    }
}
