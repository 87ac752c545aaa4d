using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;

namespace TortaliaSoftware.ManagedConnectionDialog
{
    /// <summary>
    /// A dialog with a simple server, database, user name and password
    /// </summary>
    public class Simple : ConnectionForm
    {
        public Simple(BaseConnectionStringProvider provider) : base(provider)
        {
            AddField(DataKey.Server, null);
            AddField(DataKey.Database, null);
            AddField(DataKey.UserId, "User ID");
            AddField(DataKey.Password, "Password");
        }
    }
}
