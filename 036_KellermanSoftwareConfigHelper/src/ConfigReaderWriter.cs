using System;
using System.IO;
using System.Xml;

namespace KellermanSoftware.ConfigHelper
{
    /// <summary>
    /// Reads the appSettings of an XML .config file (the sibling of AppSettingsReaderWriter, which
    /// reads appsettings.json). The licence is checked, as there, before the first file is read.
    /// </summary>
    public class ConfigReaderWriter
    {
        private readonly string _userName;
        private readonly string _licenseKey;
        private bool _licenseChecked;
        private string _filePath;

        public ConfigReaderWriter(string userName, string licenseKey)
        {
            _userName = userName;
            _licenseKey = licenseKey;
        }

        /// <summary>
        /// The .config file; by default the application's own.
        /// </summary>
        public string FilePath
        {
            get { return _filePath ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile; }
            set { _filePath = value; }
        }

        /// <summary>
        /// The value of an appSettings key, or null when the key is absent.
        /// </summary>
        public string ReadAppSetting(string name)
        {
            XmlElement node = FindAppSetting(name);
            return node == null ? null : node.GetAttribute("value");
        }

        public bool AppSettingExists(string name)
        {
            return FindAppSetting(name) != null;
        }

        private XmlElement FindAppSetting(string name)
        {
            if (!_licenseChecked)
                _licenseChecked = LicenseChecker.CheckLicense(_userName, _licenseKey);

            XmlDocument doc = new XmlDocument();
            if (!File.Exists(FilePath))
                return null;
            doc.Load(FilePath);

            foreach (XmlElement add in doc.SelectNodes("/configuration/appSettings/add"))
            {
                if (add.GetAttribute("key") == name)
                    return add;
            }
            return null;
        }
    }
}
