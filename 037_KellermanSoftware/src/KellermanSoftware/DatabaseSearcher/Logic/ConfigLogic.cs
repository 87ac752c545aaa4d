/*
 * Keeps the application's settings in a JSON file in the app data directory, with every connection
 * string encrypted on disk and plain in memory. LoadConfig first runs the legacy migration, which
 * may itself write the JSON file through SaveConfig, and then reads the file back and decrypts it.
 * SaveConfig encrypts the caller's entities in place, writes them, and decrypts them again, so the
 * caller's Config ends up as it started.
 */
using KellermanSoftware.Common;
using KellermanSoftware.DatabaseSearcher.Entities;
using Newtonsoft.Json;
using System.IO;

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    class ConfigLogic
    {
        private string _directory;
        private string _configFile;
        private RC4Encryption _crypt = new RC4Encryption();
        /// <summary>
        /// Encrypt and Decrypt both use this key, so changing it means strings already saved no
        /// longer decrypt to their original text.
        /// </summary>
        private const string _password = "YOUR-ENCRYPTION-PASSWORD";

        public ConfigLogic()
        {
            _directory = Util.GetAppDataDirectory();
            _configFile = Path.Combine(_directory, "DatabaseSearcher.json");
        }

        public Config LoadConfig()
        {
            MigrationLogic logic = new MigrationLogic();
            // This must run before the existence check, because a legacy file found here is
            // converted and written as the JSON file, so the first load after migration still
            // finds the settings.
            logic.Migrate();

            if (!File.Exists(_configFile))
            {
                // A missing file gives a fresh Config with its defaults rather than an error.
                return new Config();
            }

            var config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(_configFile));
            foreach (ConnectionEntity connectionEntity in config.Connections)
            {
                connectionEntity.ConnectionString = _crypt.Decrypt(connectionEntity.ConnectionString, _password);
            }

            return config;
        }

        public void SaveConfig(Config config)
        {

            foreach (ConnectionEntity connectionEntity in config.Connections)
            {
                connectionEntity.ConnectionString = _crypt.Encrypt(connectionEntity.ConnectionString, _password);
            }

            string json = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(_configFile, json);

            //Decrypt connection strings back to their original state
            foreach (ConnectionEntity connectionEntity in config.Connections)
            {
                connectionEntity.ConnectionString = _crypt.Decrypt(connectionEntity.ConnectionString, _password);
            }

        }
    }
}
