namespace MemberMapping
{
	using System;
	using System.IO;

	/// <summary>
	/// Writes and reads writeable bitmaps as their dimensions followed by the raw pixel data
	/// </summary>
	internal static class BitmapSerializer
	{
		#region Methods

		/// <summary>
		/// Writes the writable bitmap to the binary writer.
		/// </summary>
		public static void WriteBitmap(BinaryWriter writer, System.Windows.Media.Imaging.WriteableBitmap bmp)
		{
			//Write the height and width
            writer.Write(bmp.PixelWidth);
			writer.Write(bmp.PixelHeight);
			// Each pixel is one int, so a 10 x 20 bitmap writes 200 * 4 = 800 bytes after the two
			// dimensions.
			int size = bmp.Pixels.Length * sizeof(int);
			byte[] bytes = new byte[size];

			//The pixels array is an array of integers, 4 bytes long per pixel
			System.Buffer.BlockCopy(bmp.Pixels, 0, bytes, 0, size);
			writer.Write(bytes as byte[], 0, (bytes as byte[]).Length);
		}

		public static System.Windows.Media.Imaging.WriteableBitmap ReadBitmap(BinaryReader reader)
		{
			// The first value read is the one WriteBitmap wrote first and is passed as the first
			// constructor argument, so this order must match the writer.
			int height = reader.ReadInt32();
			int width = reader.ReadInt32();

			if (height < 0 || width < 0)
				throw new KellermanSoftware.Serialization.SerializerException("Invalid bitmap dimensions: " + height + " x " + width);

			//The buffer is an array of integers, 4 bytes long per pixel
			long expectedSize = (long)height * (long)width * sizeof(int);
			// Computed in long so that large dimensions cannot overflow before the check; the byte
			// count must fit in an int for ReadBytes and BlockCopy.
			if (expectedSize > int.MaxValue)
				throw new KellermanSoftware.Serialization.SerializerException("Bitmap dimensions are too large: " + height + " x " + width);

			Stream stream = reader.BaseStream;
			// On seekable streams, short input is rejected before the bitmap is allocated.
			if (stream != null && stream.CanSeek && expectedSize > stream.Length - stream.Position)
				throw new KellermanSoftware.Serialization.SerializerException("Bitmap data is shorter than its dimensions require");

			System.Windows.Media.Imaging.WriteableBitmap bmp = new System.Windows.Media.Imaging.WriteableBitmap(height, width);
			int size = bmp.Pixels.Length * 4;
			// Guards BlockCopy against a pixel buffer whose size differs from the stored
			// dimensions.
			if (size != expectedSize)
				throw new KellermanSoftware.Serialization.SerializerException("Bitmap pixel buffer does not match its dimensions");

			Array bytes = reader.ReadBytes(size);
			// ReadBytes returns fewer bytes at end of stream instead of throwing.
			if (bytes.Length != size)
				throw new KellermanSoftware.Serialization.SerializerException("Bitmap data is shorter than its dimensions require");

			System.Buffer.BlockCopy(bytes as byte[], 0, bmp.Pixels, 0, size);
			return bmp as System.Windows.Media.Imaging.WriteableBitmap;
		}

		#endregion

		/// <summary>
		/// Generic storage struct
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct TypedValue
		{
			internal object Value;
			internal Type ValueType;
		}
	}
}
