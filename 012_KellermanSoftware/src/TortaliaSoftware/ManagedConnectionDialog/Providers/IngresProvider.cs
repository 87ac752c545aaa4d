/*
 * Describes one connection type for the connection dialog. The constructor fills inherited lists
 * with a help note and four basic fields, each pairing a DataKey with the keyword text used for
 * it, such as "Host" for the server. The DialogType property fixes the dialog layout as Simple.
 */
namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    /// <summary>
    /// Connection string information: http://www.connectionstrings.com/ingres
    /// </summary>
    public class IngresProvider : BaseProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IngresProvider() : base("Requires .Net Framework 3.5 with SP1 or .Net Framework 4.0")
        {
            HelpList.Add("NOTE : Mono is not currently supported");
            DataProperties.Add(new DataProperty(DataKey.Server, "Host"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));
        }

        /// <summary>
        /// This provider is rendered as simple
        /// </summary>
        public override DialogType DialogType
        {
            get
            {
                // A constant, so the layout does not depend on which fields are filled in.
                return DialogType.Simple;
            }
        }
    }
}
