/*
 * Registers the keywords for this OLE DB provider, which has no database property: only server,
 * user and password are base properties. Provider and the other settings are advanced entries with
 * fixed default text. Advantage Server Type, which defaults to ADS_REMOTE_SERVER, is also added to
 * AlwaysAdvanced.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Gets the Sybase Advantage OLE DB Provider connection string
    /// </summary>
    public class SybaseAdvantageOleDbConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Initializes a new instance of the SybaseAdvantageOleDbConnectionStringProvider class.
        /// </summary>
        public SybaseAdvantageOleDbConnectionStringProvider() : base("Sybase Advantage OLE DB Provider")
        {
            HelpList.Add("http://www.connectionstrings.com/sybase-advantage/");
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));
            AddAdvanced("Provider", "Advantage OLE DB Provider");
            AddAdvanced("Advantage Server Type", "ADS_REMOTE_SERVER");
            // The string matches the Advantage Server Type entry above exactly, spaces included.
            AlwaysAdvanced.Add("Advantage Server Type");
            AddAdvanced("TableType", "ADS_ADT");
            AddAdvanced("ShowDeleted", "False");
            AddAdvanced("CharType", "ADS_ANSI");
            // All advanced defaults here are single values, with no list of allowed choices.
            AddAdvanced("SecurityMode", "ADS_CHECKRIGHTS");
        }

        /// <summary>
        /// Gets the dialog type of the provider
        /// </summary>
        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }

        public override void TestConnection()
        {
            throw new System.NotImplementedException();
        }
    }
}
