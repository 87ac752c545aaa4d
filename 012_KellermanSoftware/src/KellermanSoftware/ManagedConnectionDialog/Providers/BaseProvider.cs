using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using KellermanSoftware.CommonDialog;
using KellermanSoftware.ManagedConnectionDialog.Controls;

// ReSharper disable InconsistentNaming
namespace KellermanSoftware.ManagedConnectionDialog.Providers
{

    /// <summary>
    /// Base class for all providers
    /// </summary>
    public abstract class BaseProvider
    {
        protected BaseProvider(string name)
        {
            Name = name;            
            DataProperties = new List<DataProperty>();
            Advanced = new Dictionary<string, AdvancedData>();
            AlwaysAdvanced = new List<string>();
            BlankProperties = new List<DataKey>();
            PropertyOverrides = new Dictionary<DataKey, string>();
            HelpList = new List<string>();
            OverrideUserPasswordLabels = false;
        }

        public Dictionary<DataKey, string> PropertyOverrides { get; set; }

        /// <summary>
        /// Name of the Provider
        /// </summary>
        public string Name { get; set; }

       /// <summary>
        /// File filter for a file based dialog
       /// </summary>
        public string FileFilter { get; set; }

        /// <summary>
        /// Tells the dialog to override username/password labels with Server Username and Server Password
        /// </summary>
        public bool OverrideUserPasswordLabels { get; set; }

        /// <summary>
        /// True if the trusted connection property is set
        /// </summary>
        public virtual bool IsTrustedConnection
        {
            get 
            {
                var o = GetValue(DataKey.IsTrustedConnection);

                // GetValue returns string.Empty when the property is absent or blank, so
                // ConvertUtil.cBool always receives a non-null string here.
                if (ConvertUtil.cBool(o))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Type of dialog to show for the Provider
        /// </summary>
        public abstract DialogType DialogType { get; }

        /// <summary>
        /// Dialog Properties for this provider
        /// </summary>
        public List<DataProperty> DataProperties { get; set; }

        /// <summary>
        /// Advanced properties for this provider
        /// </summary>
        public Dictionary<string, AdvancedData> Advanced { get; set; }

        /// <summary>
        /// List of advanced properties that are always added to the connection string
        /// </summary>
        public List<string> AlwaysAdvanced { get; set; }

        /// <summary>
        /// List of properties that are added even when blank
        /// </summary>
        public List<DataKey> BlankProperties { get; set; }

        /// <summary>
        /// List of help entries for the provider
        /// </summary>
        public List<string> HelpList { get; set; }

        /// <summary>
        /// Adds an advanced string element
        /// </summary>
        public void AddAdvanced(string key, string data)
        {
            // Dictionary.Add throws on a duplicate key, so each advanced option can be registered
            // only once per provider.
            Advanced.Add(key, new AdvancedData(data));
        }        

        /// <summary>
        /// Adds an advanced list of strings with a default value
        /// </summary>
        public void AddAdvanced(string key, IEnumerable<string> list, string defaultValue)
        {
            Advanced.Add(key, new AdvancedData(list,defaultValue));
        }

        /// <summary>
        /// Tests the connection string
        /// </summary>
        public abstract void TestConnection();

        /// <summary>
        /// Builds a connection string from the object
        /// </summary>
        /// <returns></returns>
        public virtual string BuildConnectionString()           
        {
            var sb = new StringBuilder();

            // A DSN entry replaces server, database and login entirely. Trusted-connection and
            // advanced options are still appended after it.
            if (Advanced.ContainsKey("odbcdsn"))
            {
                sb.AppendFormat("{0};", Advanced["odbcdsn"].Data);
            }
            else
            {                
                AppendProperty(DataKey.Server, sb);
                AppendProperty(DataKey.Database, sb);

                var trustedConnection = GetPropertyByKey(DataKey.IsTrustedConnection);

                if (trustedConnection != null && trustedConnection.Value == FileMakerProODBCProvider.Ⴐ(4L, 2, null, 1738592539))
                {
                    AppendProperty(DataKey.UserId, sb);
                    AppendProperty(DataKey.Password, sb);
                }
            }            

            BuildTrustedConnection(sb);

            AddAdvancedOptions(sb);

            // Every fragment ends with a separator, so the last one is trimmed. If nothing was
            // appended, the result is an empty string.
            var sTmp = sb.ToString().Trim().TrimEnd(';');

            return sTmp;
        }        

        /// <summary>
        /// Adds the trusted connection if a DataProperty of IsTrustedConnection exists and is set
        /// </summary>
        public virtual void BuildTrustedConnection(StringBuilder sb)
        {
            var e = GetPropertyByKey(DataKey.IsTrustedConnection);

            if (e != null)
            {
                if (e.Value == InformixProvider.Ⴐ(11, 2, 1317554232))                
                    sb.AppendFormat(IbmDb2OleDbProvider.Ⴍ(6, 19, null, 1983774641), e.Description, e.Value);
            }
        }

        /// <summary>
        /// Does a data property exist by a given key
        /// </summary>
        public bool ValueExists(DataKey key)
        {
            return DataProperties.Exists(o => o.Key == key);
        }

        /// <summary>
        /// Sets a value in a data property
        /// </summary>
        public void SetValue(DataKey key, string value)
        {
            // With duplicate keys, the matching property whose Value sorts highest wins; null
            // values sort last. GetPropertyByKey uses the same ordering, so both methods pick the
            // same entry.
            var property = DataProperties.OrderByDescending(o => o.Value).FirstOrDefault(o => o.Key == key);

            if (property == null)
            {
                var vm = new object[4];

                vm[0] = InformixProvider.Ⴐ(14, 7, 1317554228);

                vm[1] = key;

                vm[2] = InformixProvider.Ⴐ(10, 7, 1317554191);
                
                vm[3] = GetType().Name;
                
                // An unknown key throws with a message that includes the key and the provider's
                // type name. A missing property is never created here.
                throw new NullReferenceException(string.Concat(vm));
            }

            // The value is stored as given. Null or empty is allowed and is later skipped by
            // GetValue and AppendProperty unless the key is in BlankProperties.
            property.Value = value;
        }

        /// <summary>
        /// Gets a value in a data property
        /// </summary>
        public string GetValue(DataKey key)
        {
            // Unlike GetPropertyByKey, this takes the first property in list order with a
            // non-empty value. A property that exists but is blank reads as string.Empty, the same
            // as a missing one.
            var property = DataProperties.FirstOrDefault(o => o.Key == key && !string.IsNullOrEmpty(o.Value));

            if (property != null)
                return property.Value;

            return string.Empty;            
        }        

        /// <summary>
        /// Gets advanced data by index
        /// </summary>
        public AdvancedData GetAdvancedByIndex(int index)
        {
            // The index follows the dictionary's enumeration order, not the key-sorted order used
            // by AddAdvancedOptions. A negative index or one past the end throws.
            int i = 0;

            foreach (var keyValuePair in Advanced)
            {
                if (i == index)
                    return Advanced[keyValuePair.Key];

                i++;
            }

            throw new Exception(FileMakerProODBCProvider.Ⴐ(7L, 2, null, 1738592531) + index);
        }

        /// <summary>
        /// Gets a data property by key
        /// </summary>
        public DataProperty GetPropertyByKey(DataKey key)
        {
            return DataProperties.OrderByDescending(o => o.Value).FirstOrDefault(o => o.Key == key);
        }

        /// <summary>
        /// Appends a value from a dataproperty to a string
        /// </summary>
        private void AppendProperty(DataKey key, StringBuilder sb)
        {
            var property = GetPropertyByKey(key);

            // A blank value is written only for keys in BlankProperties, which lets a provider
            // emit "Key=" entries it requires.
            if (property != null && (!string.IsNullOrEmpty(property.Value) || BlankProperties.Contains(property.Key)))
                sb.AppendFormat(IbmDb2OleDbProvider.Ⴍ(2, 12, null, 1983774645), property.Description, property.Value);
        }

        /// <summary>
        /// Adds advanced options to a string builder for a connection string
        /// </summary>
        public void AddAdvancedOptions(StringBuilder sb)
        {            
            // Options are written in key order, so the same settings always produce the same
            // string.
            foreach (var keyValuePair in Advanced.OrderBy(o => o.Key))
            {
                if (keyValuePair.Key == FileMakerProODBCProvider.Ⴐ(13L, 6, null, 1738592514))
                    continue;

                {
                    // An advanced option that a data property overrides is skipped when that
                    // property already has a value, so the setting is not written twice.
                    var p = PropertyOverrides.FirstOrDefault(o => o.Value == keyValuePair.Key);

                    var value = GetValue(p.Key);

                    if (!string.IsNullOrEmpty(value))
                        continue;
                }

                // An option is written only when it is forced or differs from its default. For
                // example, Data "30" with DefaultValue "30" is omitted unless the key is in
                // AlwaysAdvanced.
                if (AlwaysAdvanced.Contains(keyValuePair.Key) || keyValuePair.Value.Data != keyValuePair.Value.DefaultValue)
                    sb.AppendFormat(IbmDb2OleDbProvider.Ⴍ(1, 1, null, 1983774646), keyValuePair.Key, keyValuePair.Value.Data);
            }
        }

        /// <summary>
        /// Parses out a string for use in the dialog
        /// </summary>
        public virtual void ParseConnectionString(string connectionString)
        {
            // A null connection string throws here. Callers must pass at least an empty string.
            connectionString = connectionString.Trim();

            // Splitting on ';' ignores quoting, so a value that itself contains ';' is cut into
            // separate entries.
            var splitConnectString = connectionString.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string property in splitConnectString)
            {
                string value = string.Empty;
                string key;

                // Only the first '=' separates key from value, so "a=b=c" gives key "a" and value
                // "b=c".
                int x = property.IndexOf('=');

                if (x > -1)
                {
                    key = property.Substring(0, x).Trim().ToLower();

                    // "Key=" with nothing after it, and an entry with no '=' at all, both set the
                    // field to string.Empty.
                    if (x < property.Length - 1)
                        value = property.Substring(x + 1).Trim();
                }
                else
                {
                    key = property.Trim().ToLower();
                }

                foreach (var dataProperty in DataProperties)
                {
                    // Matching is case-insensitive on Description. Every data property with that
                    // description is set, not just the first.
                    if (dataProperty.Description.ToLower() == key)
                        dataProperty.Value = value;
                }

                foreach (var a in Advanced.ToList())
                {
                    // Keys unknown to both DataProperties and Advanced are ignored, so unsupported
                    // options in the input are dropped rather than kept.
                    if (a.Key.ToLower() == key)
                        Advanced[a.Key].Data = value;
                }
            }
        }
    }
}
