/*
 * Registers a connection type with the four basic fields plus a long set of advanced settings.
 * Most advanced entries pair a label with a keyword. Three also pass a list of allowed values and
 * a default, and here each default is one of its listed values. One name goes straight into
 * AlwaysAdvanced with no label. DialogType returns the constant Simple, as in the sibling
 * providers.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    /// <summary>
    /// Connection string : http://www.connectionstrings.com/advantage
    /// </summary>
    public class SybaseAdvantageNetProvider : BaseProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SybaseAdvantageNetProvider()
            : base("iAnywhere.Data.AdsClient")
        {
            HelpList.Add("NOTE : Mono is not currently supported");
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Initial Catalog"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            AddAdvanced("Cached Record Size", "CACHED RECORDS");
            AlwaysAdvanced.Add("Guid HexToString");
            AddAdvanced("OEM Translation", "OEM TRANS");
            AddAdvanced("Pessimistic Locking", "PESSIMISTIC LOCKING");
            // This is the three-argument form. For example, "Use Character Types" offers ANSI, OEM
            // or UTF8 and starts at ANSI.
            AddAdvanced("Use Character Types", new[] { "ANSI", "OEM", "UTF8" }, "ANSI");
            AddAdvanced("Use ANSI Types", new[] { "ANSI", "0", "1" }, "1");
            AddAdvanced("Tables Should Lock on Write", "WRITELOCK");
            AddAdvanced("Use Default Module Directory", new[] { "Y", "N" }, "N");
            AddAdvanced("Use Deleted Flag", "DELETED");
            AddAdvanced("Use FoxPro Null", "FOXNULL");
            AddAdvanced("Use Optimization", "OPTIMIZE");
            AddAdvanced("Log File Path", "LogFilePath");
            AddAdvanced("Warning Retry Delay", "Retry Sleep");
            AddAdvanced("Warning Retry Attempts", "Retry Cnt");
        }

        /// <summary>
        /// This dialog is rendered as a simple dialog
        /// </summary>
        public override DialogType DialogType
        {
            get
            {
                return DialogType.Simple;
            }
        }
    }
}
