/*
 * Builds storage connection strings. UserId and Password map to "AccountName" and "AccountKey".
 * Five advanced options are registered with defaults, and only the list-valued protocol option is
 * also added to AlwaysAdvanced.
 */
using System;
using System.Collections.Generic;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Creates connection strings for Windows Azure Storage
    /// </summary>
    public class WindowsAzureStorageConnectionStringProvider : BaseConnectionStringProvider
    {
        public WindowsAzureStorageConnectionStringProvider()
            : base("Windows Azure Storage Client Library")
        {
            HelpList.Add("http://www.connectionstrings.com/windows-azure/");
            DataProperties.Add(new DataProperty(DataKey.UserId, "AccountName"));
            DataProperties.Add(new DataProperty(DataKey.Password, "AccountKey"));
            OverrideUserPasswordLabels = true;
           


            AddAdvanced("DefaultEndpointsProtocol", new List<string>() { "http", "https" }, "http");
            // UseDevelopmentStorage defaults to the text "false" rather than a boolean value.
            AddAdvanced("UseDevelopmentStorage", "false");
            // The three endpoint options start with string.Empty as their default.
            AddAdvanced("BlobEndpoint", string.Empty);
            AddAdvanced("TableEndpoint", string.Empty);
            AddAdvanced("QueueEndpoint", string.Empty);
            // This must match the name given to AddAdvanced above exactly, because the option is
            // identified by this string.
            AlwaysAdvanced.Add("DefaultEndpointsProtocol");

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
