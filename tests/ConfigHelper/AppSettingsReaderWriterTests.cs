/*
 * Checks a JSON settings reader and writer. Each test writes a file into its own temporary folder,
 * points AppSettingsReaderWriter at it through FilePath, and reads app settings, connection
 * strings and custom sections. The write tests open a second instance on the same path, so what
 * they check is what reached the file rather than what the first instance holds in memory.
 * FilePath resolves bare and relative names against the application base directory, reloads on
 * every change, and refuses an empty or missing file.
 */
using System;
using System.IO;
using System.Text.Json;
using KellermanSoftware.ConfigHelper;
using Xunit;

namespace Tests.ConfigHelper
{
    public class AppSettingsReaderWriterTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own GUID-named folder
        /// and tests never share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "confighelper-" + Guid.NewGuid().ToString("N"));

        public AppSettingsReaderWriterTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // An IOException while deleting is ignored, so a file still held open does not turn a
            // passing test into a failure.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private string Write(string name, string json)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, json);
            return path;
        }

        private AppSettingsReaderWriter Open(string path)
        {
            return new AppSettingsReaderWriter { FilePath = path };
        }

        /// <summary>
        /// Covers each kind of lookup: top-level keys, one key with an empty value, the
        /// ConnectionStrings section, and a custom Smtp section whose Port is stored as a string.
        /// </summary>
        private const string Sample = @"{
  ""Title"": ""Demo"",
  ""Empty"": """",
  ""ConnectionStrings"": { ""Main"": ""Data Source=main.db"" },
  ""Smtp"": { ""Host"": ""mail.local"", ""Port"": ""25"" }
}";

        [Fact]
        public void FilePathChoosesTheFileAndReloads()
        {
            string first = Write("first.json", @"{ ""Title"": ""First"" }");
            string second = Write("second.json", @"{ ""Title"": ""Second"" }");
            var config = Open(first);
            Assert.Equal("First", config.ReadAppSetting("Title"));

            // Setting FilePath reloads the file, so the next read gives "Second" and not the value
            // cached from the first file.
            config.FilePath = second;

            Assert.Equal(second, config.FilePath);
            Assert.Equal("Second", config.ReadAppSetting("Title"));
            // An empty path is rejected with ArgumentNullException, not with ArgumentException.
            Assert.Throws<ArgumentNullException>(() => config.FilePath = "");
        }

        [Fact]
        public void BareFileNameIsResolvedAgainstTheBaseDirectory()
        {
            var config = new AppSettingsReaderWriter();
            // With no path given, the instance uses appsettings.json in the application base
            // directory.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json"), config.FilePath);

            // The file is checked when FilePath is assigned, so a missing file throws at this
            // point rather than on the first read.
            Assert.Throws<FileNotFoundException>(() => config.FilePath = "missing-" + Guid.NewGuid().ToString("N") + ".json");

            // so does a relative path with a folder
            string folder = "confighelper-" + Guid.NewGuid().ToString("N");
            string full = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            Directory.CreateDirectory(full);
            try
            {
                File.WriteAllText(Path.Combine(full, "app.json"), @"{ ""Title"": ""Relative"" }");
                // A relative path with a folder is combined with the base directory, and FilePath
                // then reports the full path.
                config.FilePath = Path.Combine(folder, "app.json");
                Assert.Equal(Path.Combine(full, "app.json"), config.FilePath);
                Assert.Equal("Relative", config.ReadAppSetting("Title"));
            }
            finally
            {
                // The folder lives in the shared base directory, so it is removed in finally even
                // when an assert fails.
                Directory.Delete(full, true);
            }
        }

        [Fact]
        public void ReadsAndChecksAppSettings()
        {
            var config = Open(Write("appsettings.json", Sample));

            Assert.Equal("Demo", config.ReadAppSetting("Title"));
            Assert.True(config.AppSettingExists("Title"));
            // A key whose value is empty counts as not existing, the same as a key that is absent.
            Assert.False(config.AppSettingExists("Empty"));
            Assert.False(config.AppSettingExists("Missing"));
            // Reading a missing key gives null rather than throwing.
            Assert.Null(config.ReadAppSetting("Missing"));
        }

        [Fact]
        public void WriteAppSettingRewritesTheFileKeepingTheOtherValues()
        {
            string path = Write("appsettings.json", Sample);
            var config = Open(path);

            // Both writes go through the same instance, so the second write must not drop the
            // first.
            config.WriteAppSetting("Title", "Changed");
            config.WriteAppSetting("NewKey", "Added");

            var reopened = Open(path);
            Assert.Equal("Changed", reopened.ReadAppSetting("Title"));
            Assert.Equal("Added", reopened.ReadAppSetting("NewKey"));
            Assert.Equal("mail.local", reopened.ReadFromCustomSection("Smtp", "Host"));
            Assert.Equal("Data Source=main.db", reopened.ReadConnectionString("Main"));
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                // After rewriting, Smtp is still a nested object and Port is still the JSON string
                // "25", so a write keeps the structure and value kinds of the parts it did not
                // touch.
                Assert.Equal(JsonValueKind.Object, doc.RootElement.GetProperty("Smtp").ValueKind);
                Assert.Equal("25", doc.RootElement.GetProperty("Smtp").GetProperty("Port").GetString());
            }
        }

        [Fact]
        public void ConnectionStringsAreReadCheckedAndWritten()
        {
            string path = Write("appsettings.json", Sample);
            var config = Open(path);

            Assert.Equal("Data Source=main.db", config.ReadConnectionString("Main"));
            Assert.True(config.ConnectionStringExists("Main"));
            Assert.False(config.ConnectionStringExists("Other"));

            // Writing a new name adds it to ConnectionStrings, and the existing Main entry
            // survives.
            config.WriteConnectionString("Other", "Data Source=other.db");

            var reopened = Open(path);
            Assert.Equal("Data Source=other.db", reopened.ReadConnectionString("Other"));
            Assert.Equal("Data Source=main.db", reopened.ReadConnectionString("Main"));
        }

        [Fact]
        public void CustomSectionsAreReadAndWritten()
        {
            string path = Write("appsettings.json", Sample);
            var config = Open(path);

            Assert.Equal("mail.local", config.ReadFromCustomSection("Smtp", "Host"));
            // Reading from a section that does not exist gives null rather than throwing.
            Assert.Null(config.ReadFromCustomSection("Ftp", "Host"));

            // The first write creates the Ftp section; the second replaces Port "25" with "587"
            // inside Smtp and keeps Host.
            config.WriteToCustomSection("Ftp", "Host", "ftp.local");
            config.WriteToCustomSection("Smtp", "Port", "587");

            var reopened = Open(path);
            Assert.Equal("ftp.local", reopened.ReadFromCustomSection("Ftp", "Host"));
            Assert.Equal("587", reopened.ReadFromCustomSection("Smtp", "Port"));
            Assert.Equal("mail.local", reopened.ReadFromCustomSection("Smtp", "Host"));
        }

        [Fact]
        public void CurrentConfigurationGivesTheRawConfiguration()
        {
            var config = Open(Write("appsettings.json", Sample));

            // CurrentConfiguration exposes the loaded configuration, where nested keys are joined
            // with ':'. Smtp has two children, Host and Port.
            Assert.Equal("mail.local", config.CurrentConfiguration["Smtp:Host"]);
            Assert.Equal(2, System.Linq.Enumerable.Count(config.CurrentConfiguration.GetSection("Smtp").GetChildren()));
        }

        [Fact]
        public void AWrongLicenseKeyIsRefused()
        {
            // Any exception type is accepted, because only the refusal itself is checked.
            Assert.ThrowsAny<Exception>(() => new AppSettingsReaderWriter("Some User", "NOT-A-KEY"));
        }
    }
}
