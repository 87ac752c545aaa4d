/*
 * Adapts a file in the current user's domain-scoped isolated store to IStorageStream. The
 * constructor opens the store and the file stream together and keeps both in a StorageHandle.
 * Every read, write, seek and size query forwards to that one stream, so the object is unusable
 * after Close or Dispose.
 */
namespace Caching
{
	using System;
	using System.IO;
	using System.IO.IsolatedStorage;

	internal sealed class IsolatedStream:TortaliaSoftware.NinjaDatabasePro.IStorageStream, IDisposable{
		
		private TortaliaSoftware.NinjaDatabasePro.TableIndex.StorageHandle handle;
		
		public IsolatedStream(string path,FileMode mode,FileAccess access) {
			this.handle = new TortaliaSoftware.NinjaDatabasePro.TableIndex.StorageHandle();
			// The store is scoped to the user, the application domain and the assembly. This means
			// a different domain does not see the same files.
			IDisposable store = IsolatedStorageFile.GetUserStoreForDomain();
			this.handle.Store = store as IsolatedStorageFile;
			IsolatedStorageFileStream stream = new IsolatedStorageFileStream(path, mode, access, this.handle.Store);
			this.handle.FileStream = stream;
		}
		
		public void Write(byte[] buffer, int offset, int count) {
			this.handle.FileStream.Write(buffer,offset,count);
		}
		
		public int Read(byte[] buffer, int offset, int count) {
			return this.handle.FileStream.Read(buffer,offset,count);
		}
		
		public void Flush() {
			this.handle.FileStream.Flush();
		}
		
		/// <summary>
		/// Flushing before Close pushes any buffered writes out to storage first.
		/// </summary>
		public void Close() {
			this.handle.FileStream.Flush();
			this.handle.FileStream.Close();
		}
		
		public long Seek(long offset, SeekOrigin origin) {
			return this.handle.FileStream.Seek(offset,origin);
		}
		
		public void WriteByte(byte value) {
			this.handle.FileStream.WriteByte(value);
		}
		
		public int ReadByte() {
			return this.handle.FileStream.ReadByte();
		}
		
		public long Position {
			get {
				return this.handle.FileStream.Position;
			}
		}
		
		public long Length {
			get {
				return this.handle.FileStream.Length;
			}
		}
		
		/// <summary>
		/// This disposes the file stream only. The store kept in the handle is left as it is.
		/// </summary>
		public void Dispose() {
			this.handle.FileStream.Dispose();
		}
	}
}
