/*
 * Registers a connection type whose basic fields are only server, user and password. No
 * DataKey.Database entry is added, so its field set is smaller than the sibling providers'. Six
 * advanced settings follow as label and keyword pairs, "TAG" is added to AlwaysAdvanced by name
 * alone, and DialogType returns Simple.
 */
using System;
using System.Data.OleDb;

namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    /// <summary>
    /// Connectin strings: http://www.connectionstrings.com/sybase-adaptive-server
    /// </summary>
    public class SybaseAdvantageOleDbProvider : BaseProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SybaseAdvantageOleDbProvider() : base("Sybase.AdsOLEDBConnection Provider")
        {
            HelpList.Add("NOTE : Mono is not currently supported");
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            AddAdvanced("Advantage chonedash ( CTREE )", "CTREE CHARTYPE");
            AddAdvanced("Advantage chonedash DBF CDX", "Advantage DBF CDX");
            AlwaysAdvanced.Add("TAG");
            AddAdvanced("Advantage Index Production Flag", "Advantage Index Production");
            AddAdvanced("Advantage Read Only", "Advantage Read Only");
            AddAdvanced("Advantage Shared", "Advantage Shared");
            // The same "Cached Record Size" label that the AdsClient provider maps to "CACHED
            // RECORDS" maps here to the short keyword "CS".
            AddAdvanced("Cached Record Size", "CS");
        }

        /// <summary>
        /// This provider is rendered as a simple dialog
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
