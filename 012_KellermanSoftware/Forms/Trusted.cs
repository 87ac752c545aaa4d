/*
 * Adds the server, database, trusted check box, user and password rows in that order. The check
 * box disables the user and password boxes while it is checked. ScreenToProvider writes the check
 * box's state as an extra value after the base values.
 */
using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;
using System.Windows.Forms;

namespace TortaliaSoftware.ManagedConnectionDialog
{
    /// <summary>
    /// A dialog for providers that support trusted connections: a trusted connection needs no user
    /// name and password
    /// </summary>
    public class Trusted : ConnectionForm
    {
        private readonly CheckBox _trusted;
        /// <summary>
        /// The user and password boxes stay null when the provider lacks those keys, so every use
        /// checks for null first.
        /// </summary>
        private readonly TextBox _user;
        private readonly TextBox _password;

        public Trusted(BaseConnectionStringProvider provider) : base(provider)
        {
            AddField(DataKey.Server, null);
            AddField(DataKey.Database, null);
            _trusted = AddCheckBox("Trusted connection", provider.IsTrustedConnection);
            _trusted.Name = "chkTrusted";
            _user = AddField(DataKey.UserId, "User ID");
            _password = AddField(DataKey.Password, "Password");
            // The handler is wired after both boxes exist. EnableUser then runs once so the
            // initial check state takes effect.
            _trusted.CheckedChanged += (s, e) => EnableUser();
            EnableUser();
        }

        /// <summary>
        /// Whether the connection is trusted
        /// </summary>
        public bool IsTrusted
        {
            get { return _trusted.Checked; }
            set { _trusted.Checked = value; }
        }

        private void EnableUser()
        {
            if (_user != null) _user.Enabled = !_trusted.Checked;
            if (_password != null) _password.Enabled = !_trusted.Checked;
        }

        protected override void ScreenToProvider()
        {
            base.ScreenToProvider();
            // Writes "True" or "False" after the base copy. The base still copies the disabled
            // user and password text too.
            Provider.SetValue(DataKey.IsTrustedConnection, _trusted.Checked ? "True" : "False");
        }
    }
}
