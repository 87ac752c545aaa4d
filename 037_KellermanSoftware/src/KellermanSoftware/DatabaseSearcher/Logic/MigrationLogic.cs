/*
 * Converts the older encrypted settings file into the current JSON config. Migrate reads each
 * legacy setting, builds connection entries, saves them through ConfigLogic and then renames the
 * old file, so later calls find nothing to migrate and return null. ConfigLogic.LoadConfig calls
 * it before reading its own file, so a migrated config is already on disk when that load runs.
 */
using System;
using System.IO;
using System.Linq;
using KellermanSoftware.Common;
using KellermanSoftware.ConfigHelper;
using KellermanSoftware.NetDataAccessLayer.Providers;
using KellermanSoftware.DatabaseSearcher.Entities;

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    internal class MigrationLogic
    {
        private ConfigReaderWriter _config =
            new ConfigReaderWriter("YOUR-COMPANY-NAME", "YOUR-CONFIG-HELPER-LICENSE-KEY");

        private RC4Encryption _crypt = new RC4Encryption();
        private const string _password = "YOUR-ENCRYPTION-PASSWORD";

        public Config Migrate()
        {
            string directory = Util.GetAppDataDirectory();
            string configFile = Path.Combine(directory, "DatabaseSearcher.config");
            if (!File.Exists(configFile))
            {
                //no file to migrate
                return null;
            }

            // This points the reader at the legacy file; every ReadString and ReadBool below
            // depends on it being set first.
            _config.FilePath = configFile;

            Config config = new Config();
            config.txtFrom = ReadString("txtFrom");
            config.txtTo = ReadString("txtTo");
            config.txtFromDate = ReadString("txtFromDate");
            config.txtToDate = ReadString("txtToDate");
            config.txtExcludeTableNames = ReadString("txtExcludeTableNames");
            config.txtMatchTableNames = ReadString("txtMatchTableNames");
            config.txtMatchColumnNames = ReadString("txtMatchColumnNames");
            config.txtMaxColumnLength = ReadString("txtMaxColumnLength");
            config.txtIgnoreMaxTableRows = ReadString("txtIgnoreMaxTableRows");
            config.txtTopResult = ReadString("txtTopResult");
            config.chkForceStringSearch = ReadBool("chkForceStringSearch");
            config.chkPrimaryKeySearch = ReadBool("chkPrimaryKeySearch");
            config.chkSchemaSearch = ReadBool("chkSchemaSearch");
            // This must run before the selected connection is resolved, because that lookup
            // searches Connections.
            BuildConnectionEntities(config);

            string selectedText = ReadString("cboConnectionStringText");

            // The legacy file stored the selected connection as its connection string. That string
            // is mapped to the name of the first connection whose string matches it exactly, and
            // the name is left unset otherwise.
            if (!string.IsNullOrEmpty(selectedText) &&
                config.Connections.Any(o => o.ConnectionString == selectedText))
            {
                config.selectedConnectionName = config.Connections
                    .First(o => o.ConnectionString == selectedText).ConnectionName;
            }

            ConfigLogic logic = new ConfigLogic();
            // The JSON file is written before the rename, so if saving throws, the legacy file
            // stays in place and migration runs again on the next load.
            logic.SaveConfig(config);

            File.Move(configFile, Path.Combine(directory, "OldDatabaseSearcher.config"));
            return config;
        }

        private void BuildConnectionEntities(Config config)
        {
            var connectionStrings =
                ReadString("cboConnectionString").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var databases = ReadString("Databases").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string connectionString in connectionStrings)
            {
                SqlServerProvider provider = new SqlServerProvider();
                provider.ConnectionString = connectionString;

                ConnectionEntity connection = new ConnectionEntity();
                connection.ConnectionString = connectionString;
                // Every legacy connection is treated as SQL Server. Its name comes from the server
                // name parsed from the connection string, or is Unknown when none is found.
                connection.ProviderType = "SQL Server";
                connection.ConnectionName = provider.GetServerNameFromConnectionString() ?? "Unknown";
                connection.SelectedDatabases = new System.Collections.Generic.List<string>();

                if (databases.Any())
                {
                    // The single legacy database list is copied to every connection.
                    connection.SelectedDatabases.AddRange(databases);
                }

                config.Connections.Add(connection);
            }
        }

        private string ReadString(string name)
        {
            if (!_config.AppSettingExists(name))
            {
                return string.Empty;
            }

            // String settings are stored encrypted; a missing setting reads as an empty string and
            // is never decrypted.
            return _crypt.Decrypt(_config.ReadAppSetting(name), _password);
        }

        private bool ReadBool(string name)
        {
            if (!_config.AppSettingExists(name))
            {
                return false;
            }

            // Booleans are read as stored, without decryption, and a missing setting reads as
            // false.
            return Convert.ToBoolean(_config.ReadAppSetting(name));
        }
    }
}
