/*
 * Builds service bus connection strings. It maps the standard Server, UserId and Password keys to
 * the keywords "Endpoint", "SharedSecretIssuer" and "SharedSecretValue", and it reports the simple
 * dialog layout.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Creates connection strings for the Windows Azure Service Bus
    /// </summary>
    public class WindowsAzureServiceBusConnectionStringProvider : BaseConnectionStringProvider
    {
        public WindowsAzureServiceBusConnectionStringProvider()
            : base("Windows Azure Service Bus")
        {
            HelpList.Add("http://www.connectionstrings.com/windows-azure/");
            DataProperties.Add(new DataProperty(DataKey.Server, "Endpoint"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "SharedSecretIssuer"));
            DataProperties.Add(new DataProperty(DataKey.Password, "SharedSecretValue"));
            // This is set together with the mappings above, where UserId and Password stand for an
            // issuer and a shared secret rather than a user name and password.
            OverrideUserPasswordLabels = true;

        }

        #region Overrides

        public override DialogType DialogType
        {
            get
            {
                return DialogType.Simple;
            }
        }

        public override void TestConnection()
        {
            throw new NotImplementedException();
        }
        #endregion

    }

}
