using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;

namespace KellermanSoftware.ConfigHelper
{
    public class AppSettingsReaderWriter
    {
        private IConfigurationRoot _config;
        private string _path;
        private string _fileName = "appsettings.json";


        public AppSettingsReaderWriter()
        {
            LicenseChecker.CheckLicense(string.Empty, string.Empty);
        }

        public AppSettingsReaderWriter(string userName, string licenseKey)
        {
            LicenseChecker.CheckLicense(userName, licenseKey);
        }

        public string FilePath
        {
            get
            {
                if (_path == null)
                {
                    _path = AppDomain.CurrentDomain.BaseDirectory;
                }

                return Path.Combine(_path, _fileName);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("FilePath value cannot be null or string.empty");
                }

                var dirName = Path.GetDirectoryName(value);
                // A bare file name such as "custom.json" has no directory part, so it is resolved
                // against the application base directory.
                if (string.IsNullOrEmpty(dirName))
                {
                    _path = AppDomain.CurrentDomain.BaseDirectory;
                    _fileName = value;
                }
                else
                {
                    _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirName);
                    _fileName = Path.GetFileName(value);
                }

                // Reloading at once keeps reads and writes pointed at the newly chosen file
                // instead of the previously loaded one.
                CurrentConfiguration = GetConfiguration();
            }
        }

        public IConfigurationRoot CurrentConfiguration
        {
            // The file is loaded lazily on first access, so a wrong path only fails at the first
            // read or write.
            get { return _config ?? (_config = GetConfiguration()); }
            set { _config = value; }
        }

        /// <summary>
        /// Reads an app setting from the configuration file that was just opened.
        /// </summary>
        public string ReadAppSetting(string name)
        {
            return CurrentConfiguration[name];
        }


        /// <summary>
        /// Writes an app setting from the configuration file that was just opened.
        /// </summary>
        public void WriteAppSetting(string name, string value)
        {
            // Setting a key on the root updates the in-memory providers only; the save that
            // follows is what persists the change.
            CurrentConfiguration[name] = value;
            SaveConfiguration();
        }

        /// <summary>
        /// Reads a connection string from the configuration file that is currently opened.
        /// </summary>
        public string ReadConnectionString(string name)
        {
            return CurrentConfiguration.GetConnectionString(name);
        }

        public bool AppSettingExists(string name)
        {
            // An empty value counts as missing, the same as an absent key.
            return !string.IsNullOrEmpty(ReadAppSetting(name));
        }

        public bool ConnectionStringExists(string name)
        {
            return !string.IsNullOrEmpty(ReadConnectionString(name));
        }

        /// <summary>
        /// Writes a connection string from the configuration file that is currently opened.
        /// </summary>
        public void WriteConnectionString(string name, string value)
        {
            // Connection strings live under the "ConnectionStrings" section, which is where
            // GetConnectionString looks them up.
            CurrentConfiguration.GetSection("ConnectionStrings")[name] = value;
            SaveConfiguration();
        }

        /// <summary>
        /// When using .NET core it is very easy to store any JSON content in the
        /// configuration section of the JSON file. This method can be used
        /// to pull out that custom content
        /// </summary>
        /// <param name="sectionName">The parent custom section that a setting lives in, examples are "Ftp", Smtp" etc. </param>
        /// <param name="settingName">The setting within that section, examples are "Host", "UserName" etc</param>
        public string ReadFromCustomSection(string sectionName, string settingName)
        {
            return CurrentConfiguration.GetSection(sectionName)[settingName];
        }

        public void WriteToCustomSection(string sectionName, string settingName, string value)
        {
            CurrentConfiguration.GetSection(sectionName)[settingName] = value;
            SaveConfiguration();
        }

        /// <summary>
        /// Returns the current configuration. If none is opened opens appsettings.json by default
        /// </summary>
        private IConfigurationRoot GetConfiguration()
        {
            // FilePath may never have been read or set, so the base directory is the default
            // location.
            if (string.IsNullOrEmpty(_path))
            {
                _path = AppDomain.CurrentDomain.BaseDirectory;
            }

            return new ConfigurationBuilder()
                .SetBasePath(_path)
                .AddJsonFile(_fileName, optional: false, reloadOnChange: true)
                .Build();
        }


        /// <summary>
        /// Writes the current configuration to the FilePath. This will erase any comments!
        /// </summary>
        private void SaveConfiguration()
        {
            var dict = new Dictionary<string, object>();

            foreach (var item in CurrentConfiguration.AsEnumerable())
            {
                // Section nodes have null values and are rebuilt from their children's
                // colon-separated keys, so only leaf values are written.
                if (item.Value == null) continue;

                if (item.Key.Contains(":"))
                {
                    PopulateChildren(dict, item);
                }
                else
                {
                    dict.Add(item.Key, item.Value);
                }
            }

            var options = new JsonSerializerOptions { WriteIndented = true };
            options.Converters.Add(new JsonStringEnumConverter());

            var json = JsonSerializer.Serialize(dict, options);
          
            // The whole file is replaced with the serialized dictionary, so anything not present
            // as a leaf value in the configuration is dropped.
            File.WriteAllText(FilePath, json);
        }

        /// <summary>
        /// Build nested dictionary
        /// </summary>
        private void PopulateChildren(Dictionary<string, object> dict, KeyValuePair<string, string> item)
        {
            if (!item.Key.Contains(":"))
            {
                dict.Add(item.Key, item.Value);
            }
            else
            {
                // Only the first segment becomes a key here, so "Smtp:Host" yields "Smtp" with the
                // remainder "Host" handled by the recursive call; deeper paths nest one level per
                // call.
                var sectionName = item.Key.Substring(0, item.Key.IndexOf(':'));
                Dictionary<string, object> child;

                if (dict.ContainsKey(sectionName))
                {
                    // The cast assumes this key already holds a nested section; if a plain value
                    // was stored under the same name first, the cast throws.
                    child = (Dictionary<string, object>)dict[sectionName];
                }
                else
                {
                    child = new Dictionary<string, object>();
                    dict.Add(sectionName, child);
                }

                var childKey = item.Key.Substring(sectionName.Length + 1);
                PopulateChildren(child, new KeyValuePair<string, string>(childKey, item.Value));
            }
        }
    }
}
