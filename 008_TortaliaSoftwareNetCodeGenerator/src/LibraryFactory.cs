/*
 * Builds fresh instances of the encryption, CSV and data-access library classes. Each one is
 * constructed with its own registration name and license key, so callers never repeat those
 * values.
 */
using TortaliaSoftware.CsvReports;
using TortaliaSoftware.NetDataAccessLayer;
using TortaliaSoftware.NetEncryptionLibrary;

namespace TortaliaSoftware.NetCodeGenerator.Logic
{
	internal static class LibraryFactory
	{


		public static Encryption GetEncryption()
		{
			var encryption = new Encryption("Code Generator 10101",
											"ENCRYPTION_LICENSE_KEY_PLACEHOLDER");

			return encryption;
		}

		public static CsvReader GetCsvReader()
		{
			var reader = new CsvReader("Net Code Generator 10101", "CSV_LICENSE_KEY_PLACEHOLDER");
			return reader;
		}

		public static CsvWriter GetCsvWriter()
		{
			var writer = new CsvWriter("Net Code Generator 10101", "CSV_LICENSE_KEY_PLACEHOLDER");
			return writer;
		}

		public static DataHelper GetDataHelper(BaseDatabaseProvider provider)
		{
			// The helper wraps the given provider, and its credentials are set as properties
			// rather than passed to the constructor.
			var dataHelper = new DataHelper(provider)
			{
				UserName = "Tortalia Software 10101",
				LicenseKey = "DATA_ACCESS_LICENSE_KEY_PLACEHOLDER"
			};

			return dataHelper;
		}
	}
}
