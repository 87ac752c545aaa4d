namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
	#region Using

	using System;
	using System.Threading.Tasks;

	#endregion

	/// <summary>
	/// Stream used to read and write storage files
	/// </summary>
	public interface IStorageStream : IDisposable
	{
		/// <summary>
		/// Writes a block of bytes to the stream
		/// </summary>
		/// <param name="buffer">Source buffer</param>
		/// <param name="offset">Offset in the buffer</param>
		/// <param name="count">Number of bytes to write</param>
		Task WriteAsync(byte[] buffer, int offset, int count);

		/// <summary>
		/// Reads a block of bytes from the stream
		/// </summary>
		/// <param name="buffer">Destination buffer</param>
		/// <param name="offset">Offset in the buffer</param>
		/// <param name="count">Maximum number of bytes to read</param>
		/// <returns>Number of bytes read</returns>
		Task<int> ReadAsync(byte[] buffer, int offset, int count);

		/// <summary>
		/// Flushes buffered data to storage
		/// </summary>
		Task FlushAsync();

		/// <summary>
		/// Moves to the specified position in the stream
		/// </summary>
		/// <param name="position">Position to move to</param>
		void Seek(long position);

		/// <summary>
		/// Writes a single byte to the stream
		/// </summary>
		/// <param name="value">Byte to write</param>
		Task WriteByteAsync(byte value);

		/// <summary>
		/// Reads a single byte from the stream
		/// </summary>
		/// <returns>The byte read</returns>
		Task<byte> ReadByteAsync();

		/// <summary>
		/// Reads all bytes of the stream
		/// </summary>
		/// <returns>The bytes read</returns>
		Task<byte[]> ReadAllBytesAsync();

		/// <summary>
		/// Current position in the stream
		/// </summary>
		long Position
		{
			get;
		}

		/// <summary>
		/// Length of the stream
		/// </summary>
		long Length
		{
			get;
		}
	}
}
