/*
 * Writes a bitmap to a binary stream and reads it back. The format is the pixel width and height
 * as two Int32 values, then the raw pixel data with four bytes per pixel. Read checks the size and
 * the remaining stream length before it allocates anything, and throws SerializerException when
 * the data is invalid or incomplete.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using TortaliaSoftware.Serialization;

namespace BitmapSerialization
{
    /// <summary>
    /// Contains methods to serialize / deserialize a WriteableBitmap
    /// </summary>
    internal static class BitmapSerializer
    {
        internal static byte[] ScratchBuffer;

        /// <summary>
        /// Serizalize a WriteableBitmap
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="image"></param>
        public static void Write(BinaryWriter writer, WriteableBitmap image)
        {
            // Read expects width before height, so the order of these two values and the pixel
            // block must match Read.
            writer.Write(image.PixelWidth);
            writer.Write(image.PixelHeight);

            // Save the raw, uncompressed pixel data.
            int total_bytes = (image as WriteableBitmap).Pixels.Length * 4;
            // Each pixel is one Int32, so a 3×2 image has 6 pixels and writes 24 bytes in memory
            // byte order.
            byte[] result = new byte[total_bytes];
            Buffer.BlockCopy((image as WriteableBitmap).Pixels, 0, result, 0, total_bytes);
            writer.Write(result, 0, (result as byte[]).Length);

        }

        /// <summary>
        /// Deserialize a WriteableBitmap
        /// </summary>
        /// <param name="reader"></param>
        public static WriteableBitmap Read(BinaryReader reader)
        {
            //Read the image size
            int width = reader.ReadInt32();
            int height = reader.ReadInt32();
            // Width and height may each be zero, which gives an empty pixel block.
            if (width < 0 || height < 0)
                throw new SerializerException("Invalid image size in stream");

            // Multiplying as long avoids Int32 overflow, so 50000×50000×4 becomes 10^10 and is
            // rejected here instead of wrapping.
            long expected_bytes = (long)width * height * 4;
            if (expected_bytes > int.MaxValue)
                throw new SerializerException("Image size in stream is too large");

            Stream baseStream = reader.BaseStream;
            // Only seekable streams can be checked up front, and other streams depend on the
            // length check after ReadBytes.
            if (baseStream != null && baseStream.CanSeek && expected_bytes > baseStream.Length - baseStream.Position)
                throw new SerializerException("Image data in stream is incomplete");

            object bmp = new WriteableBitmap(width, height);

            int total_bytes = (bmp as WriteableBitmap).Pixels.Length * 4;
            object byteData = reader.ReadBytes(total_bytes);
            // ReadBytes returns a shorter array when the stream ends early.
            if ((byteData as byte[]).Length != total_bytes)
                throw new SerializerException("Image data in stream is incomplete");

            // Copy the data into the bitmap buffer
            Buffer.BlockCopy((byteData as byte[]), 0, (bmp as WriteableBitmap).Pixels, 0, total_bytes);
            return (bmp as WriteableBitmap);
        }
    }
}
