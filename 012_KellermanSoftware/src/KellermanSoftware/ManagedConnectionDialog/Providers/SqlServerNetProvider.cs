/*
 * Describes a SQL Server connection for the connection dialog and tests it over SqlClient. The
 * constructor fills the base provider's help list, keyed data properties and advanced options. The
 * connection-string builder and the trusted-connection logic then read those properties.
 * IsTrustedConnection and BuildTrustedConnection both look at the IsTrustedConnection key: the
 * first reads its stored value, and the second appends the trusted setting to a connection string
 * being built.
 */
#region Namespaces

using System;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using KellermanSoftware.Common;
using System.Data.SqlClient;
using System.Data.Common;

#endregion

namespace KellermanSoftware.ManagedConnectionDialog.Providers
{
    /// <summary>
    /// Implements the MS SQL Server .NET provider
    /// </summary>
    public class SqlServerNetProvider : BaseProvider
    {
        #region Construction

        /// <summary>
        /// The Sqlserver connection-string template goes to the base class; every property
        /// registered below is keyed by DataKey, so lookups by key depend on this list.
        /// </summary>
        public SqlServerNetProvider()
            : base(ConnectionStrings.Sqlserver)
        {
            HelpList.Add(Resource.WindowsNtRequired);
            DataProperties.Add(new DataProperty(DataKey.Server, Resource.Server));
            DataProperties.Add(new DataProperty(DataKey.Server, Resource.Server));
            DataProperties.Add(new DataProperty(DataKey.Database, Resource.DbName));
            // Database and IsTrustedConnection each get two entries under the same key, with
            // different descriptions.
            DataProperties.Add(new DataProperty(DataKey.Database, Resource.DbName2));
            DataProperties.Add(new DataProperty(DataKey.UserId, Resource.UseridSqlOnly));
            DataProperties.Add(new DataProperty(DataKey.Password, Resource.PasswordForSqlOnly));
            DataProperties.Add(new DataProperty(DataKey.IsTrustedConnection, Resource.UseTrustedConnectionRequired));
            DataProperties.Add(new DataProperty(DataKey.IsTrustedConnection, Resource.UseTrustedConnectionType));

            AddAdvanced(Resource.PersistSecurityInfo, Resource.PersistSecurityInfoText);
            // An empty second argument registers the advanced option with no explanatory text.
            AddAdvanced(Resource.ConnectionTimeout, "");
            AddAdvanced(Resource.MaximumPoolSize, "");
            AddAdvanced(Resource.NetworkLibrary, Resource.NetworkLibraryText);
            AddAdvanced(Resource.AttachedDbFilename, Resource.AttachedDbFilenameText);
            AddAdvanced(Resource.PoolingEnabled, "");
            AddAdvanced(Resource.WorkstationId, Resource.WorkstationIdText);
        }
        #endregion

        #region Protected, Friend, Public Methods



        public override DialogType DialogType
        {
            // Fixed value, so this provider always uses the trusted-style dialog.
            get { return DialogType.Trusted; }
        }

        /// <summary>
        /// Test connection
        /// </summary>
        public override void TestConnection()
        {
            // The connection string reflects whatever property values the dialog holds at the
            // moment of testing.
            SqlConnection sqlConnection = new SqlConnection(BuildConnectionString());
            // Open failures are reported by the Trusted helper; Close is reached only if this call
            // returns normally.
            Trusted.OpenConnectionWithErrorHtml(sqlConnection);
            sqlConnection.Close();
        }

        #endregion
        #region Properties


        /// <summary>
        /// Is the connection configured to use integrated windows authentication?
        /// </summary>
        public override bool IsTrustedConnection
        {
            get
            {
                // A value that is not a string becomes null through the as casts, so no string
                // comparison can match it.
                object value = GetValue(DataKey.IsTrustedConnection);
                // Either form counts as true: any string ConvertUtil.cBool accepts, or a
                // case-insensitive match of Resource.Yes, so "YES" passes when Resource.Yes is
                // "Yes".
                if (ConvertUtil.cBool(value as string))
                {
                    return true;
                }
                else if (String.Compare(value as string, Resource.Yes, true) == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Append the integrated windows authentication setting to the connection string
        /// </summary>
        public override void BuildTrustedConnection(StringBuilder sb)
        {

            // Returns without appending anything when no property carries this key.
            object propertyKey = GetPropertyByKey(DataKey.IsTrustedConnection);

            if (propertyKey == null)
                return;

            // A property whose description is the "required" text appends nothing; a Value of Yes
            // sets the trusted-connection keyword to the property's Description; No appends
            // nothing.
            if (String.Compare((propertyKey as DataProperty).Description, Resource.UseTrustedConnectionRequired, true) == 0)
            {
            }
            else if (String.Compare((propertyKey as DataProperty).Value, Resource.Yes, true) == 0)
            {
                Trusted.Set(sb, Register.TRUSTED_CONNECTION, (propertyKey as DataProperty).Description);
            }
            else if (String.Compare((propertyKey as DataProperty).Value, Resource.No, true) == 0)
            {
            }
        }


    }//end class
}//end namespace
