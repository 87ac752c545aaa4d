namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
	#region Using

	using System.Threading.Tasks;
    using Windows.Storage;

	#endregion

	/// <summary>
	/// Interface used to abstract storage away from the .NET Framework
	/// </summary>
	public interface IStorage
	{
        // ReSharper disable UnusedMethodReturnValue.Global

		/// <summary>
		/// Returns an IO stream
		/// </summary>
		/// <param name="filePath">File or directory path</param>
		/// <param name="fileMode">File Mode</param>
		/// <param name="accessMode">Access Mode</param>
		/// <returns></returns>
		Task<IStorageStream> StreamFactoryAsync(string filePath, FileMode fileMode,
			FileAccessMode accessMode);

		/// <summary>
		/// Indicates if a file exists
		/// </summary>
		/// <param name="path">File path</param>
		/// <returns></returns>
		Task<bool> FileExistsAsync(string path);

		/// <summary>
		/// Deletes a file
		/// </summary>
		/// <param name="filePath">File path</param>
		Task DeleteFileAsync(string filePath);

		/// <summary>
		/// Copies one directory to another
		/// </summary>
		/// <param name="sourcePath">The source path.</param>
		/// <param name="destinationPath">The destination path.</param>
		/// <returns></returns>
		Task CopyDirectoryAsync(string sourcePath, string destinationPath);

		/// <summary>
		/// Deletes a directory
		/// </summary>
		/// <param name="directory">Directory to delete</param>
		Task DeleteDirectoryAsync(string directory);

		/// <summary>
		/// Takes an input stream and copies it to an output stream
		/// </summary>
		/// <param name="input">Input stream</param>
		/// <param name="output">Output stream</param>
		/// <returns></returns>
		Task CopyStreamAsync(IStorageStream input, IStorageStream output);
        // ReSharper restore UnusedMethodReturnValue.Global
	}
}
