/*
 * Builds and parses provider connection strings from two stores: DataProperties, the keyed fields
 * shown on the dialog, and Advanced, named options that each carry a current Data value and a
 * DefaultValue. A subclass constructor fills these collections after the base constructor has
 * created them empty. BuildConnectionString then writes Provider, server, database, credentials,
 * the trusted flag and the sorted options as "name=value; " pairs. ParseConnectionString works the
 * other way, splitting a string and copying each value into the field or option whose name
 * matches. AlwaysAdvanced, BlankProperties and PropertyOverrides change which pairs get written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// A connection string provider
    /// </summary>
    public abstract class BaseConnectionStringProvider
    {
        /// <summary>
        /// Dialog type
        /// </summary>
        public abstract DialogType DialogType { get; }

        /// <summary>
        /// Test the connection on the properties
        /// </summary>
        public abstract void TestConnection();

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name">Name of this provider</param>
        protected BaseConnectionStringProvider(string name)
        {
            Name = name;
            // Every collection is created here, before the derived constructor body runs, so a
            // subclass constructor can add to them straight away.
            DataProperties = new List<DataProperty>();
            Advanced = new Dictionary<string, AdvancedData>();
            AlwaysAdvanced = new List<string>();
            BlankProperties  = new List<DataKey>();
            PropertyOverrides = new Dictionary<DataKey, string>();
            HelpList = new List<string>();
            OverrideUserPasswordLabels = false;
            CreateDatabaseMode = false;
        }

        /// <summary>
        /// Use this mode when creating a database using this provider
        /// via some code outside of ADO.NET
        /// </summary>
        public bool CreateDatabaseMode { get; set; }

        /// <summary>
        /// Provides the default extension for a given provider
        /// </summary>
        public string DefaultFileExtension { get; set; }

        /// <summary>
        /// The connection string
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Maps a data key to the advanced key that belongs to it
        /// </summary>
        public Dictionary<DataKey, string> PropertyOverrides { get; set; }

        /// <summary>
        /// The name of the connection string ex: Microsoft SQL Server
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A file filter for browsing for files using the Browse button. Used to 
        /// build the OpenFileDialog.Filter
        /// </summary>
        public string FileFilter { get; set; }

        /// <summary>
        /// If True the labels will be overriden by User ID and Password
        /// </summary>
        public bool OverrideUserPasswordLabels { get; set; }

        /// <summary>
        /// Is this a trusted connections
        /// </summary>
        public virtual bool IsTrustedConnection
        {
            get
            {
                // GetValue gives the first non-empty IsTrustedConnection value, or an empty string
                // when the provider has no such field; ConvertUtil.cBool decides the result from
                // that text.
                if (ConvertUtil.cBool(GetValue(DataKey.IsTrustedConnection)))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// DataProperty's to use on the screen
        /// </summary>
        public List<DataProperty> DataProperties { get; set; }

        /// <summary>
        /// Show connection string values with Advanced on the form
        /// </summary>
        public Dictionary<string, AdvancedData> Advanced { get; set; }

        /// <summary>
        /// The properties that should always be included in the connection string
        /// even if the default is entered in the UI
        /// </summary>
        public List<string> AlwaysAdvanced { get; set; }

        /// <summary>
        /// The properties that should always be included in the connection string
        /// even if the value is blank
        /// </summary>
        public List<DataKey> BlankProperties { get; set; }
        
        /// <summary>
        /// Shows help links on the screen
        /// </summary>
        public List<string> HelpList { get; set; }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so each option name can be
        /// registered only once per provider; the AdvancedData built here holds the Data and
        /// DefaultValue that AddAdvancedOptions compares.
        /// </summary>
        public void AddAdvanced(string key, string data)
        {
            Advanced.Add(key, new AdvancedData(data));
        }

        /// <summary>
        /// Overload for options picked from a fixed list; the list and defaultValue are handed to
        /// AdvancedData together.
        /// </summary>
        public void AddAdvanced(string key, IEnumerable<string> list, string defaultValue)
        {
            Advanced.Add(key, new AdvancedData(list, defaultValue));
        }

        /// <summary>
        /// The connection string with values parsed in
        /// </summary>
        public virtual string BuildConnectionString()
        {
            StringBuilder result = new StringBuilder();

            // Provider is always written first and only here; AddAdvancedOptions skips it so it
            // never appears twice.
            if (Advanced.ContainsKey("Provider"))
                result.AppendFormat("Provider={0}; ", Advanced["Provider"].Data);

            // Server then Database, in this fixed order whatever order a subclass added them to
            // DataProperties; AppendProperty writes nothing for a key the provider never added.
            AppendProperty(DataKey.Server, result);
            AppendProperty(DataKey.Database, result);

            var isTrusted = GetPropertyByKey(DataKey.IsTrustedConnection);

            // Credentials are written when the provider has no IsTrustedConnection field at all,
            // or has one that IsTrustedConnection reads as false.
            if (isTrusted == null || !IsTrustedConnection)
            {
                AppendProperty(DataKey.UserId, result);
                AppendProperty(DataKey.Password, result);
            }

            // Virtual, so a subclass can replace how the trusted pair is written.
            BuildTrustedConnection(result);
            
            AddAdvancedOptions(result);
            // Each pair ends in "; ", so Trim removes the last space and TrimEnd the last
            // semicolon: fields Server=srv and Database=db give "Server=srv; Database=db". An
            // empty builder yields an empty string.
            return result.ToString().Trim().TrimEnd(';');
        }

        public virtual void BuildTrustedConnection(StringBuilder sb)
        {
            // Uses GetPropertyByKey, which prefers the greatest Value among duplicate keys, and
            // writes the field's Description as the name.
            var isTrusted = GetPropertyByKey(DataKey.IsTrustedConnection);

            if (isTrusted != null && ConvertUtil.cBool(isTrusted.Value))
                sb.AppendFormat("{0}={1}; ", isTrusted.Description, isTrusted.Value);
        }

        /// <summary>
        /// Does the value exist
        /// </summary>
        public bool ValueExists(DataKey key)
        {
            // True when a field with this key exists, whether or not it holds a value.
            return DataProperties.Exists(o => o.Key == key);
        }

        /// <summary>
        /// Set the value based upon the data key
        /// </summary>
        public void SetValue(DataKey key, string value)
        {
            // Sorting by Value in descending order before matching the key means that if
            // DataProperties holds the key twice, the copy with the greatest Value string is the
            // one updated. OrderBy is stable, so copies with equal values keep their list order.
            DataProperty dataProp = DataProperties.OrderByDescending(o => o.Value).FirstOrDefault(o => o.Key == key);
            // A key the provider never added throws here instead of being ignored; the message
            // names the key and the concrete provider type.
            if (dataProp == null) throw new System.NullReferenceException("Key " + key.ToString() + " not found for type " + GetType().Name);
            dataProp.Value = value;
        }

        /// <summary>
        /// Get the value based upon the data key or return an empty string
        /// </summary>
        public string GetValue(DataKey key)
        {
            // Unlike GetPropertyByKey, this skips entries whose Value is null or empty, so a later
            // non-empty duplicate wins over an earlier blank one.
            DataProperty dataProp = DataProperties.FirstOrDefault(o => o.Key == key && !string.IsNullOrEmpty(o.Value));

            if (dataProp == null)
                return string.Empty;

            return dataProp.Value;
        }

        /// <summary>
        /// Counts through Advanced in the dictionary's enumeration order, not the sorted key order
        /// that AddAdvancedOptions uses; index 0 is the first entry enumerated. A negative or
        /// too-large index falls through to the exception.
        /// </summary>
        public AdvancedData GetAdvancedByIndex(int index)
        {
            int count = 0;

            foreach (KeyValuePair<string, AdvancedData> pair in Advanced)
            {
                if (count == index)
                    return Advanced[pair.Key];

                count++;
            }

            throw new System.Exception("No such index for Advanced " + index);
        }

        /// <summary>
        /// Get a data property by key
        /// </summary>
        public DataProperty GetPropertyByKey(DataKey key)
        {
            // Returns null when no field has the key. With duplicates, the descending sort by
            // Value puts the greatest Value first, so a filled entry is chosen over an empty or
            // null one.
            DataProperty match = DataProperties.OrderByDescending(o => o.Value).FirstOrDefault(o => o.Key == key);
            return match;
        }

        private void AppendProperty(DataKey key, StringBuilder sb)
        {
            DataProperty prop = GetPropertyByKey(key);

            // Writes nothing for a missing field. An empty value is written, for example as
            // "Password=; ", only when its key is in BlankProperties.
            if (prop != null && (!string.IsNullOrEmpty(prop.Value) || BlankProperties.Contains(prop.Key)))
                sb.AppendFormat("{0}={1}; ", prop.Description, prop.Value);
        }

        public void AddAdvancedOptions(StringBuilder sb)
        {
            // Options come out sorted by key, so their output order doesn't depend on the order in
            // which they were added.
            foreach (var advanced in Advanced.OrderBy(o => o.Key))
            {
                // Provider was already written at the front by BuildConnectionString.
                if (advanced.Key == "Provider")
                    continue;

                //See if there is a field count for this advanced item
                var fieldMatch = PropertyOverrides.FirstOrDefault(o => o.Value == advanced.Key);

                //Is there value for this key?
                bool isFieldEmpty = string.IsNullOrEmpty(GetValue(fieldMatch.Key));

                //Always include if the field is empty and this advanced key is required
                if (isFieldEmpty && AlwaysAdvanced.Contains(advanced.Key))
                {
                    
                }
                //Include this advanced key and value if it doesn't equal the default
                else
                {
                    // Every option not in AlwaysAdvanced reaches this point, and so does an
                    // AlwaysAdvanced option whose checked field has a value; such an option is
                    // dropped while its Data still equals its DefaultValue. isFieldEmpty checks
                    // the DataKey that PropertyOverrides maps to this option. When no mapping
                    // names the option, FirstOrDefault yields a default pair, and that pair's Key
                    // is what GetValue is asked for.
                    if (advanced.Value.Data == Advanced[advanced.Key].DefaultValue)
                        continue;
                }

                // Options are written under their Advanced key name, not under a field
                // Description.
                sb.AppendFormat("{0}={1}; ", advanced.Key, advanced.Value.Data);
            }
        }

        public virtual void ParseConnectionString(string connectionString)
        {
            // A null string throws here. An empty or whitespace string yields no pieces, so
            // nothing changes.
            connectionString = connectionString.Trim();

            // Empty pieces from doubled or trailing semicolons are dropped; fields and options the
            // string doesn't name keep their current values.
            string[] keyvalues = connectionString.Split(new []{";"}, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (var keyvalue in keyvalues)
            {
                // Only the first '=' splits the piece, so a value may itself contain '=':
                // "Pwd=a=b" gives key pwd and value a=b.
                int pos = keyvalue.IndexOf('=');
                string key;
                string value = string.Empty;

                if (pos > -1)
                {
                    key = keyvalue.Substring(0, pos).Trim().ToLower();
                    // An '=' at the very end, as in "Password=", leaves the value empty.
                    if (pos < keyvalue.Length - 1)
                    {
                        value = keyvalue.Substring(pos + 1).Trim();
                    }
                }
                else
                {
                    // A piece with no '=' is taken as a key with an empty value, which clears the
                    // matching field or option.
                    key = keyvalue.Trim().ToLower();
                }

                foreach (var p in DataProperties)
                {
                    // Names are compared in lowercase, so "SERVER" matches a Description of
                    // Server; only the first matching field is set.
                    if (p.Description.ToLower() == key)
                    {
                        p.Value = value;
                        break;
                    }
                }

                // Every option whose name matches is set, and one name can match both a field and
                // an option; ToList iterates over a copy of the entries.
                foreach (var item in Advanced.ToList())
                {
                    if (item.Key.ToLower() == key)
                    {
                        Advanced[item.Key].Data = value;
                    }
                }
            }

        }
    }
}
