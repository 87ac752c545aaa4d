/*
 * Decides whether a database may still be used, either by matching a master registration or by an
 * expiry date kept in per-user isolated storage. Validate is the entry point. With a master
 * password or registration, it decrypts the Base64 registration and compares it with a string
 * built from path, password and duration. Otherwise IsExpired finds the matching storage file,
 * creating one that expires 31 days out if none exists, and compares its decrypted date with now.
 * Encrypt and Decrypt share ConfigureAlgorithm, so WriteCache output reads back only under the
 * same password, and StatusMessage holds the last Validate outcome.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Collections.Generic;
using KellermanSoftware.NinjaDatabasePro;
using System.IO.IsolatedStorage;

namespace App.Indexing
{
	internal sealed class EncryptedFileCache
	{
		public string StatusMessage = "";
		/// <summary>
		/// ConfigureAlgorithm takes the first BlockSize/8 characters of this array as the IV, which
		/// is 16 for a 128-bit block, so it must hold at least that many.
		/// </summary>
		private char[] ivChars = new char[] { '~', '#', '!', '?', '@', '%', '.', '^', 'f', 'A', '7', '9', '&', '|', ';', 'Z' };

		/// <summary>
		/// Encrypt the plain text
		/// </summary>
		/// <param name="plainText"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public byte[] Encrypt(byte[] plainText, string password)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (Rijndael rijndael = new RijndaelManaged())
				{
					// Must be set before ConfigureAlgorithm, which sizes both the key and the IV
					// from the block size.
					rijndael.BlockSize = 128; 

					ConfigureAlgorithm(rijndael, password);

					using (CryptoStream cryptoStream = new CryptoStream(memoryStream,
						rijndael.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cryptoStream.Write(plainText, 0, plainText.Length);
						// Writes the final padded block; without it the returned array would lack
						// the last block of ciphertext.
						cryptoStream.FlushFinalBlock();
						return memoryStream.ToArray();
					}
				}
			}
		}


		/// <summary>
		/// Formats path, password and duration into the text a matching master registration must
		/// decrypt to.
		/// </summary>
		private string BuildRegistration(string databasePath, string password, int duration)
		{
			return String.Format(EntryInfo.DecodeName(24, null, 7, 325549870), databasePath, password, duration);
		}


		public bool Validate(string databasePath, string databaseName, int duration, string masterPassword, string masterRegistration)
		{
			if (!IsStorageAvailable())
			{
				StatusMessage = KellermanSoftware.NinjaDatabasePro.Field.DecodeFieldValue(989636296, 7, 9);
				return true;
			}

			// Either master value being present selects registration matching instead of the
			// expiry check, even when the other is empty.
			if (!String.IsNullOrEmpty(masterPassword) || !String.IsNullOrEmpty(masterRegistration))
			{
				IEnumerable<char> utf8Registration = "";
				// Registrations that are not Base64 or fail to decrypt are swallowed here, leaving
				// the empty string for the comparison below.
				try
				{
					utf8Registration =  DecryptString(masterRegistration, EntryInfo.DecodeName(24, null, 0, 325550042));
				}
				catch(Exception){}

				if (BuildRegistration(databasePath, masterPassword, duration) ==  (string)utf8Registration)
				{
					StatusMessage = KellermanSoftware.NinjaDatabasePro.Constraint.CaptionAttribute.DecodeCaption(8, null, 3, 923122363);
					return true;
				}
				else
				{
					StatusMessage = KellermanSoftware.NinjaDatabasePro.Table.DecodeString(typeof(KellermanSoftware.NinjaDatabasePro.IStorage), 26171772, 4) + databaseName + KellermanSoftware.NinjaDatabasePro.Field.DecodeFieldValue(989636332, 1, 1); 
					return false;
				}
			}
			else
			{
				//Duration
				if (IsExpired(databasePath, duration))
				{
					StatusMessage = IndexManager.DecodeString(1, 9, 1792405351) + databaseName + KellermanSoftware.NinjaDatabasePro.Constraint.CaptionAttribute.DecodeCaption(11, null, 4, 923122419);
					return false;
				}
				else
				{
					StatusMessage = KellermanSoftware.NinjaDatabasePro.Constraint.DefaultValueAttribute.ResolveString(1181089766, null, 3); 
					return true;
				}
			}
		}

		/// <summary>
		/// Return true if filename is expired
		/// </summary>
		/// <param name="databasePath"></param>
		/// <param name="duration"></param>
		private bool IsExpired(string databasePath, int duration)
		{
			// No matching file means first use: a file expiring 31 days from now is written and
			// the database counts as not expired.
			string writeFileName = FindFileName(databasePath, duration);

			if (writeFileName == null)
			{
				WriteCache(databasePath, duration, 31);
				return false;
			}

			DateTime registrationDate = ReadExpiration(writeFileName);

			// The stored date is the expiry itself, so the database is expired only once local
			// time passes it.
			if (DateTime.Now > registrationDate)
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Gets the key from isolated storage
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		private DateTime ReadExpiration(string fileName)
		{
			byte[] keyBytes;

			using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Open,
						FileAccess.Read, FileShare.Read, GetUserStore()))
			{
				keyBytes = ReadAllBytes(stream);

			}

			// Reverses WriteCache: the decrypted bytes are UTF-8 date text, parsed in the
			// invariant culture with an exact format, and text that doesn't match throws
			// FormatException.
			var de = Decrypt(keyBytes, EntryInfo.DecodeName(7, null, 1, 325550043)); 

			string key = System.Text.Encoding.UTF8.GetString((byte[]) de, 0, ((byte[]) de).Length);

			DateTime start = DateTime.ParseExact(key, KellermanSoftware.NinjaDatabasePro.Table.DecodeString(typeof(KellermanSoftware.NinjaDatabasePro.Field), 26171654, 5), System.Globalization.CultureInfo.InvariantCulture);

			return start;
		}

		private byte[] ReadAllBytes(IsolatedStorageFileStream input)
		{
			using (MemoryStream result = new MemoryStream())
			{
				var buffer = new byte[4096];
				int bytesRead;
				
				// Copies in 4096-byte chunks until Read returns zero, so a file of any length is
				// read whole.
				while ((bytesRead = input.Read(buffer, 0, 4096)) > 0)
				{
					result.Write(buffer, 0, bytesRead);
				}

				result.Seek(0, SeekOrigin.Begin);
				
				var b =  result.ToArray(); 
				
				var d = (byte[]) b;
				
				return d;
			}
		}

		/// <summary>
		/// Look for a file name that starts with the database path and the duration
		/// </summary>
		/// <param name="databasePath"></param>
		/// <param name="duration"></param>
		/// <returns></returns>
		public string FindFileName(string databasePath, int duration)
		{
			var iso = GetUserStore();
			// Only names matching this pattern are scanned, and the first one starting with the
			// path-and-duration prefix is returned, so multiple files for the same pair are not
			// told apart.
			string [] files = iso.GetFileNames(KellermanSoftware.NinjaDatabasePro.Table.DecodeString(typeof(KellermanSoftware.NinjaDatabasePro.Table), 26171669, 3)); 
			string shortRegistation = String.Format(EntryInfo.DecodeName(14, null, 5, 325550077), databasePath, duration);
			
			foreach (string fileName in files)
			{
				if (fileName.StartsWith(shortRegistation))
					return fileName;
			}

			return null;
		}


		/// <summary>
		/// Save a file to isolated storage
		/// </summary>
		/// <param name="databasePath"></param>
		/// <param name="duration"></param>
		/// <param name="extraDays"></param>
		public void WriteCache(string databasePath, int duration, int extraDays)
		{
			
			// Rejects extensions beyond 62 days; IsExpired passes 31.
			if (extraDays > 62)
				throw new Exception(KellermanSoftware.NinjaDatabasePro.Constraint.CaptionAttribute.DecodeCaption(10, databasePath, 8, 923122336)); 
			
			var iso = GetUserStore();

			var random = new Random();
			// Random.Next(0, 9) yields a digit from 0 to 8, which goes into the name alongside the
			// path and duration.
			string writeFileName = String.Format(IndexManager.DecodeString(6, 25, 1792405361), databasePath, duration, random.Next(0, 9)); 

			// The value written is the expiry date, now plus extraDays, formatted as text, turned
			// to UTF-8 and then encrypted.
			byte[] key = System.Text.Encoding.UTF8.GetBytes((DateTime.Now.AddDays(extraDays).ToString(KellermanSoftware.NinjaDatabasePro.Table.DecodeString(typeof(KellermanSoftware.NinjaDatabasePro.Field), 26171652, 7)))); 

			var en = this.Encrypt(key, EntryInfo.DecodeName(22, null, 2, 325550040)); 

			// FileMode.Create overwrites any existing file with the same name.
			using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(writeFileName, FileMode.Create, FileAccess.Write, FileShare.None, iso as IsolatedStorageFile))
			{
				stream.Write((byte[])en, 0, ((byte[])en).Length);
			}

		}

		/// <summary>
		/// Returns true if the isolated storage can be opened
		/// </summary>
		/// <returns></returns>
		private bool IsStorageAvailable()
		{
			// Any exception from opening the store is reported as false rather than thrown.
			try
			{
				GetUserStore();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public IsolatedStorageFile GetUserStore()
		{
			// Scopes files to the current user and application domain, so each user keeps separate
			// expiry files.
			return IsolatedStorageFile.GetUserStoreForDomain();
		}

		/// <summary>
		/// Decrypt the encrypted base64 data
		/// </summary>
		/// <param name="base64Data"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public string DecryptString(string base64Data, string password)
		{

			// Expects Base64 text; invalid input throws FormatException before any decryption is
			// tried.
			var inputBytes = Convert.FromBase64String(base64Data);

			var clear = Decrypt((byte[]) inputBytes, password);

			string clearText = System.Text.Encoding.UTF8.GetString((byte[]) clear, 0, ((byte[]) clear).Length);

			return clearText;
		}


		/// <summary>
		/// Decrypt the encrypted cipher text
		/// </summary>
		/// <param name="cipherText"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public byte[] Decrypt(byte[] cipherText, string password)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (Rijndael rijndael = new RijndaelManaged())
				{
					rijndael.BlockSize = 128; 

					ConfigureAlgorithm(rijndael, password);

					using (CryptoStream cryptoStream = new CryptoStream(memoryStream,
						rijndael.CreateDecryptor(), CryptoStreamMode.Write))
					{
						// FlushFinalBlock strips the padding; a wrong password or corrupted data
						// typically throws CryptographicException here.
						cryptoStream.Write(cipherText, 0, cipherText.Length);
						cryptoStream.FlushFinalBlock();
						return memoryStream.ToArray();
					}
				}
			}
		}

		/// <summary>
		/// Setup the encyrption options
		/// </summary>
		/// <param name="rijndaelManaged"></param>
		/// <param name="password"></param>
		private void ConfigureAlgorithm(Rijndael rijndaelManaged, string password)
		{
			// Derives the key with PBKDF2 from the password and a salt whose decoding also
			// receives the password, so Encrypt and Decrypt get the same key for the same
			// password.
			var key = new Rfc2898DeriveBytes(password, System.Text.Encoding.UTF8.GetBytes(KellermanSoftware.NinjaDatabasePro.Constraint.CaptionAttribute.DecodeCaption(13, password, 6, 923122015))); 
			
			// 128 / 8 gives a 16-byte key, so with the 128-bit block this is AES-128 Rijndael.
			rijndaelManaged.Key = key.GetBytes(rijndaelManaged.BlockSize / 8);
			
			// The IV comes from ivChars and the block size alone, so encryption and decryption
			// agree on it without storing it alongside the data.
			rijndaelManaged.IV = System.Text.Encoding.UTF8.GetBytes(ivChars, 0, rijndaelManaged.BlockSize/8);
		}

		/// <summary>
		/// Auto layout lets the runtime order Start and End in memory, so this struct cannot be
		/// marshalled to unmanaged code.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct Extent
		{
			internal long Start;
			internal long End;
		}
	}
}
