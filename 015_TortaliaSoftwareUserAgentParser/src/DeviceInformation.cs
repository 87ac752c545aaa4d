using TalbeLor.AutoUpdateFileLogic;
using System;
using System.Collections.Generic;
using System.Text;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Results for the device
    /// </summary>
    public class DeviceInformation
    {
        private long _userAgentId;
        readonly Resource _resource;
        private List<BrowserProperty> _browserProperties;
        private List<ModelProperty> _modelProperties;

        /// <summary>
        /// Create a new instance
        /// </summary>
        public DeviceInformation()
        {
            // Resources are fetched once when the object is built; GetAndroidFriendlyName depends
            // on them later.
            _resource = Factory.GetResource();
            ModelPropertyDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Raw user agent String
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// User Agent is converted to Lower in the Detect Device method
        /// </summary>
        internal string UserAgentLower { get; set; }

        /// <summary>
        /// The user agent separated by spaces making it easy to search
        /// </summary>
        internal HashSet<string> UserAgentWords { get; set; }

        internal HashSet<string> ModelWordsWithSpaces { get; set; }

        internal HashSet<string> BrowserWordsWithSpaces { get; set; }

        /// <summary>
        /// Internal store for device properties
        /// </summary>
        internal Dictionary<string, string> ModelPropertyDictionary { get; set; }

        /// <summary>
        /// The type of device - browser, smart TV, mobile device, etc
        /// </summary>
        public BrowserType BrowserType { get; set; }

        /// <summary>
        /// Is the device a touch enabled device?  This requires additional data, not 100% accurate
        /// </summary>
        public bool IsTouch { get; set; }

        /// <summary>
        /// The browser name such as Chrome
        /// </summary>
        public string BrowserName { get; set; }

        /// <summary>
        /// The browser version such as 48.0.2564.82
        /// </summary>
        public string BrowserVersion { get; set; }

        /// <summary>
        /// The brand such as Apple
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// A unique id for that model
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The model such as iPhone 5s
        /// </summary>
        public string ModelNumber { get; set; }

        /// <summary>
        /// The friendly model name Galaxy Nexus
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// The operating system such as Android
        /// </summary>
        public string OperatingSystem { get; set; }

        /// <summary>
        /// The operating system version such as 4.4.4
        /// </summary>
        public string OperatingSystemVersion { get; set; }

        /// <summary>
        /// The device processor type such as x86
        /// </summary>
        public string ProcessorType { get; set; }

        /// <summary>
        /// The culture of the device such as en-J
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// The client rendering enging such as WebKit
        /// </summary>
        public string LayoutEngine { get; set; }

        /// <summary>
        /// The client rendering engine version such as 537.36
        /// </summary>
        public string LayoutEngineVersion { get; set; }

        /// <summary>
        /// The security level. Most browsers are weak security which is good since they can change their user agent at will.
        /// </summary>
        public SecurityLevel SecurityLevel { get; set; }

        /// <summary>
        /// Properties of the model
        /// </summary>
        public List<ModelProperty> ModelProperties
        {
            get
            {
                // The list is built from ModelPropertyDictionary on first read and then kept, so
                // changes made to the dictionary after that are not reflected.
                if (_modelProperties == null)
                {
                    _modelProperties = new List<ModelProperty>();
                    foreach (var deviceProperty in ModelPropertyDictionary)
                    {
                        _modelProperties.Add(new ModelProperty
                        {
                            Property = deviceProperty.Key,
                            PropertyValue = deviceProperty.Value
                        });
                    }
                }

                return _modelProperties;
            }
            set { _modelProperties = value; }
        }

        /// <summary>
        /// Properties of the browser
        /// </summary>
        public List<BrowserProperty> BrowserProperties
        {
            get
            {
                // An empty list counts as not loaded too, so when the browser has no properties
                // the lookup runs again on every read.
                if (_browserProperties == null || _browserProperties.Count == 0)
                {
                   // SetBrowserProperties has to assign BrowserProperties on this object; if it
                   // does not, the getter returns null and ToString throws.
                   Factory.GetBrowserLogic().SetBrowserProperties(this);
                }

                return _browserProperties;
            }
            set { _browserProperties = value; }
        }

        /// <summary>
        /// Status information for the database auto update
        /// </summary>
        public AutoUpdateStatus AutoUpdateStatus { get; set; }

        /// <summary>
        /// Exception information for the database auto update
        /// </summary>
        public string AutoUpdateException { get; set; }

        /// <summary>
        /// Is the user agent a bot
        /// </summary>
        public bool IsBot
        {
            get
            {
                return BrowserType == BrowserType.Crawler ||
                       BrowserType == BrowserType.EmailCollector ||
                       BrowserType == BrowserType.FeedReader ||
                       BrowserType == BrowserType.Library ||
                       BrowserType == BrowserType.Offline ||
                       BrowserType == BrowserType.LinkChecker ||
                       BrowserType == BrowserType.SiteMonitor ||
                       BrowserType == BrowserType.Validator ||
                       BrowserType == BrowserType.VulnerabilityScanner;
            }
        }

        /// <summary>
        /// An easy to read value for the platform
        /// </summary>
        public string EasyPlatform
        {
            get
            {
                string easy;
                switch (BrowserType)
                {
                    case BrowserType.GameConsole:
                    case BrowserType.MediaPlayer:
                    case BrowserType.Phone:
                    case BrowserType.Tablet:
                    case BrowserType.SmartTv:
                        // A type name such as SmartTv becomes "Smart Tv". Device types get brand
                        // and model in front of the type.
                        string insertedSpaces = Common.InsertSpaces(BrowserType.ToString());
                        
                        if (string.IsNullOrEmpty(ModelName))
                        {
                            // When ModelName is empty, ModelNumber is used in its place; a missing
                            // brand or model leaves a double space, which is collapsed below.
                            easy = $"{BrandName} {ModelNumber} {insertedSpaces}";
                        }
                        else
                        {
                            easy = $"{BrandName} {ModelName} {insertedSpaces}";
                        }
                        easy = easy.Replace("  ", " ").Trim();
                        break;
                    default:
                        easy = Common.InsertSpaces(BrowserType.ToString());
                        break;
                }

                return easy;
            }
        }

        /// <summary>
        /// an easy to read value for the browser
        /// </summary>
        public string EasyBrowser
        {
            get
            {
                string easy;

                // With no operating system only the browser part is shown. Android gets a friendly
                // release name and any other system gets its major.minor version.
                if (string.IsNullOrEmpty(OperatingSystem))
                {
                    easy = $"{BrowserName} {BrowserMajorVersion}";
                }
                else if (OperatingSystem == "Android")
                {
                    // There is no space before the helper's result, because the helper returns its
                    // own leading ", ".
                    easy = $"{BrowserName} {BrowserMajorVersion} on {OperatingSystem}{GetAndroidFriendlyName()}";
                }
                else if (string.IsNullOrEmpty(OperatingSystemMinorVersion))
                {
                    easy = $"{BrowserName} {BrowserMajorVersion} on {OperatingSystem} {OperatingSystemVersion}";
                }
                else
                {
                    easy = $"{BrowserName} {BrowserMajorVersion} on {OperatingSystem} {OperatingSystemMajorVersion}.{OperatingSystemMinorVersion}";
                }

                easy = easy.Replace("  ", " ").Trim();
                return easy;
            }
        }

        private string GetAndroidFriendlyName()
        {
            if (OperatingSystem != "Android")
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(OperatingSystemVersion))
            {
                return string.Empty;
            }

            string version = OperatingSystemVersion;

            // The first key that is a prefix of the version wins, so the order of the keys matters
            // when one key is a prefix of another.
            foreach (var s in _resource.AndroidVersions.Keys)
            {
                if (version.StartsWith(s))
                {
                    return $", {_resource.AndroidVersions[s]}";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Just the major version of ths BrowserVersion
        /// </summary>
        public string BrowserMajorVersion
        {
            get
            {
                if (string.IsNullOrEmpty(BrowserVersion))
                {
                    return string.Empty;
                }

                // Empty pieces are dropped, so ".5" gives "5" as the major version.
                string[] ver = BrowserVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (ver.Length == 0)
                {
                    return string.Empty;
                }

                return ver[0];
            }
        }

        /// <summary>
        /// Just the major version of ths OperatingSystem Version
        /// </summary>
        public string OperatingSystemMajorVersion
        {
            get
            {
                if (string.IsNullOrEmpty(OperatingSystemVersion))
                {
                    return string.Empty;
                }

                string[] ver = OperatingSystemVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (ver.Length == 0)
                {
                    return string.Empty;
                }

                return ver[0];
            }

        }

        /// <summary>
        /// Just the minor version of ths OperatingSystem Version
        /// </summary>
        public string OperatingSystemMinorVersion
        {
            get
            {
                if (string.IsNullOrEmpty(OperatingSystemVersion))
                {
                    return string.Empty;
                }

                string[] ver = OperatingSystemVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                // For "4.4.4" this returns "4"; for a version with a single part it returns empty.
                if (ver.Length <= 1)
                {
                    return string.Empty;
                }

                return ver[1];
            }
        }

        /// <summary>
        /// The Int64 hash of the user agent - useful for servers and databases
        /// </summary>
        public long UserAgentId
        {
            get
            {
                // Zero means the hash has not been computed yet; an empty agent hashes to 0, so it
                // is worked out again on every read.
                if (_userAgentId == 0)
                {
                    _userAgentId = Common.GetInt64HashCode(UserAgent);
                }

                return _userAgentId;
            }
        }

        /// <summary>
        /// Returns a console friendly formatted string of key properties
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("UserAgent: {0}{1}", UserAgent, Environment.NewLine);
            sb.AppendFormat("UserAgentId: {0}{1}", UserAgentId, Environment.NewLine);
            sb.AppendFormat("EasyBrowser: {0}{1}", EasyBrowser, Environment.NewLine);
            sb.AppendFormat("EasyPlatform: {0}{1}", EasyPlatform, Environment.NewLine);
            sb.AppendFormat("BrowserType: {0}{1}", BrowserType, Environment.NewLine);
            sb.AppendFormat("IsTouch: {0}{1}", IsTouch, Environment.NewLine);
            sb.AppendFormat("BrowserName: {0}{1}", BrowserName, Environment.NewLine);
            sb.AppendFormat("BrowserVersion: {0}{1}", BrowserVersion, Environment.NewLine);
            sb.AppendFormat("BrandName: {0}{1}", BrandName, Environment.NewLine);
            sb.AppendFormat("Identifier: {0}{1}", Identifier, Environment.NewLine);
            sb.AppendFormat("ModelNumber: {0}{1}", ModelNumber, Environment.NewLine);
            sb.AppendFormat("ModelName: {0}{1}", ModelName, Environment.NewLine);
            sb.AppendFormat("OperatingSystem: {0}{1}", OperatingSystem, Environment.NewLine);
            sb.AppendFormat("OperatingSystemVersion: {0}{1}", OperatingSystemVersion, Environment.NewLine);
            sb.AppendFormat("ProcessorType: {0}{1}", ProcessorType, Environment.NewLine);
            sb.AppendFormat("Culture: {0}{1}", Culture, Environment.NewLine);
            sb.AppendFormat("LayoutEngine: {0}{1}", LayoutEngine, Environment.NewLine);
            sb.AppendFormat("LayoutEngineVersion: {0}{1}", LayoutEngineVersion, Environment.NewLine);
            sb.AppendFormat("SecurityLevel: {0}{1}", SecurityLevel, Environment.NewLine);

            // Reading BrowserProperties can trigger a lookup, so ToString has side effects.
            if (BrowserProperties.Count > 0)
            {
                foreach (var capability in BrowserProperties)
                {
                    sb.AppendFormat("{0} {1} {2}: {3}{4}", capability.Category, capability.CategoryVersion, capability.Capability, capability.HasCapability, Environment.NewLine);
                }
            }

            if (ModelProperties.Count > 0)
            {
                foreach (var deviceProperty in ModelProperties)
                {
                    sb.AppendFormat("Model Property {0}: {1}{2}", deviceProperty.Property, deviceProperty.PropertyValue, Environment.NewLine);
                }
            }

            return sb.ToString();
        }

    }
}
