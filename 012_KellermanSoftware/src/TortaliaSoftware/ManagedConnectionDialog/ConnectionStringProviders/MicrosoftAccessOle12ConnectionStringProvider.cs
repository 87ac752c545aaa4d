/*
 * Describes an .accdb or .mdb file opened through OLE DB, with a file path field, a password field
 * and one option, Persist Security Info. That option's output depends on whether a password is
 * entered. Building and parsing come from the base class.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Microsoft Access 2007
    /// </summary>
    public class MicrosoftAccessOle12ConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public MicrosoftAccessOle12ConnectionStringProvider()
            : base("Microsoft Access 2007-2013")
        {
            DefaultFileExtension = ".accdb";
            HelpList.Add("https://www.connectionstrings.com/access/");
            DataProperties.Add(new DataProperty(DataKey.Database, "Data Source"));
            // The Password field is written under the name Jet OLEDB:Database Password, and
            // ParseConnectionString matches that name in lowercase.
            DataProperties.Add(new DataProperty(DataKey.Password, "Jet OLEDB:Database Password"));

            AddAdvanced("Provider", "Microsoft.ACE.OLEDB.12.0");
            AddAdvanced("Persist Security Info", "False");
            AlwaysAdvanced.Add("Persist Security Info");
            // Maps Password to Persist Security Info for AddAdvancedOptions. While Password is
            // empty, this AlwaysAdvanced option is written whatever its value; once Password is
            // filled, it is written only if its Data differs from its DefaultValue.
            PropertyOverrides.Add(DataKey.Password, "Persist Security Info");
            FileFilter = "MS Access Files (*.mdb, *.accdb)|*.mdb;*.accdb|All Files (*.*)|*.*";
        }

        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }

        public override void TestConnection()
        {
            throw new NotImplementedException();
        }
    }
}
