using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;

namespace TortaliaSoftware.ManagedConnectionDialog
{
    /// <summary>
    /// The Oracle dialog: the Oracle provider keeps the host under the database key and the
    /// service name under the server key; port and protocol are among its advanced options
    /// </summary>
    public class Oracle : ConnectionForm
    {
        public Oracle(BaseConnectionStringProvider provider) : base(provider)
        {
            AddField(DataKey.Database, null);
            AddField(DataKey.Server, null);
            AddField(DataKey.UserId, "User ID");
            AddField(DataKey.Password, "Password");
        }
    }
}
