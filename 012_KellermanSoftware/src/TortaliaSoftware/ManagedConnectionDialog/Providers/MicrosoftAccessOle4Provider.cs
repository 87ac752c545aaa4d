/*
 * Describes the Jet 4.0 OLE DB provider for Access .mdb files: core fields map to the Database,
 * Password and User ID keywords, with User ID defaulting to Admin and Password to empty.
 */
using System.Windows.Forms;

namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    public class MicrosoftAccessOle4Provider : BaseProvider
    {
        public MicrosoftAccessOle4Provider()
            : base("Microsoft.Jet.OLEDB.4.0")
        {
            base.HelpList.Add("https://vendor.example/Help/ConnectionStringManager/SQLServer");
            base.DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            base.DataProperties.Add(new DataProperty(DataKey.Password, "Password", string.Empty));
            base.DataProperties.Add(new DataProperty(DataKey.UserId, "User ID", "Admin"));
            // Listing Password here marks it as a field that may stay blank, in line with its
            // empty default.
            base.BlankProperties.Add(DataKey.Password);
            base.AddAdvanced("Password", "Database Password");
            base.FileFilter = "Access Files (*.mdb)|*.mdb";
        }

        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }

    }
}
