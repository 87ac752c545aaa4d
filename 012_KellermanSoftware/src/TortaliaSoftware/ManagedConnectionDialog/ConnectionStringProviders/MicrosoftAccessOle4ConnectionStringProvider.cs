/*
 * Describes an .mdb file opened through OLE DB, with file path, password and user fields and a
 * Provider entry. The password pair is kept in the string even when empty.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Microsoft Access 2003
    /// </summary>
    public class MicrosoftAccessOle4ConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public MicrosoftAccessOle4ConnectionStringProvider()
            : base("Microsoft Access 1997-2003")
        {
            HelpList.Add("https://www.connectionstrings.com/access/");
            DataProperties.Add(new DataProperty(DataKey.Database, "Data Source"));
            // Password and User Id take a third constructor argument. UserId is listed after
            // Password, but BuildConnectionString writes UserId first.
            DataProperties.Add(new DataProperty(DataKey.Password, "Password", string.Empty));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User Id", "admin"));

            AddAdvanced("Provider", "Microsoft.ACE.OLEDB.4.0");
            // With Password in BlankProperties, "Password=; " is written even when no password is
            // entered.
            BlankProperties.Add(DataKey.Password);
            FileFilter = "MS Access Files (*.mdb)|*.mdb|All Files (*.*)|*.*";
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
