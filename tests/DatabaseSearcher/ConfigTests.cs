using System;
using System.IO;
using KellermanSoftware.DatabaseSearcher.Logic;
using TortaliaSoftware.DatabaseSearcher.Entities;
using Xunit;

namespace Tests.DatabaseSearcher
{
    /// <summary>
    /// The saved connections file and the old XML config in the program's data folder; a file
    /// that was there before the test is put back afterwards.
    /// </summary>
    [Collection("DatabaseSearcher")]
    public class ConfigTests : IDisposable
    {
        private readonly string _directory = TortaliaSoftware.DatabaseSearcher.Logic.Util.GetAppDataDirectory();
        private readonly string _json;
        private readonly string _oldConfig;
        private readonly string _backup = Path.Combine(Path.GetTempPath(), "dbsearchconfig" + Guid.NewGuid().ToString("N"));

        public ConfigTests()
        {
            _json = Path.Combine(_directory, "DatabaseSearcher.json");
            _oldConfig = Path.Combine(_directory, "DatabaseSearcher.config");
            if (File.Exists(_json))
                File.Move(_json, _backup);
        }

        public void Dispose()
        {
            File.Delete(_json);
            File.Delete(_oldConfig);
            if (File.Exists(_backup))
                File.Move(_backup, _json);
        }

        // Job 1: saved connections are kept as JSON with their connection strings encrypted
        [Fact]
        public void ConnectionsAreSavedEncryptedAndLoadedBack()
        {
            Config config = new Config();
            config.Connections.Add(new ConnectionEntity { ConnectionName = "Local", ProviderType = "SqLite", ConnectionString = "Data Source=/tmp/secret.db" });
            config.selectedConnectionName = "Local";
            new ConfigLogic().SaveConfig(config);

            Assert.Equal("Data Source=/tmp/secret.db", config.Connections[0].ConnectionString);
            string json = File.ReadAllText(_json);
            Assert.DoesNotContain("secret", json);
            Assert.Contains(new RC4Encryption().Encrypt("Data Source=/tmp/secret.db", "YOUR-ENCRYPTION-PASSWORD"), json);

            Config loaded = new ConfigLogic().LoadConfig();
            Assert.Equal("Local", loaded.selectedConnectionName);
            Assert.Equal("Data Source=/tmp/secret.db", loaded.Connections[0].ConnectionString);
            Assert.Equal("SqLite", loaded.Connections[0].ProviderType);
        }

        // Job 8: an old XML config is read through the Config Helper, whose licence refuses the
        // placeholder key the program passes; the old file stays
        [Fact]
        public void MigratingTheOldConfigIsRefusedByTheConfigHelperLicence()
        {
            File.WriteAllText(_oldConfig, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"chkSchemaSearch\" value=\"True\" /></appSettings></configuration>");

            Exception ex = Assert.ThrowsAny<Exception>(() => new ConfigLogic().LoadConfig());
            Assert.Contains("Config Helper", ex.Message);
            Assert.True(File.Exists(_oldConfig));
            Assert.False(File.Exists(_json));
        }
    }
}
