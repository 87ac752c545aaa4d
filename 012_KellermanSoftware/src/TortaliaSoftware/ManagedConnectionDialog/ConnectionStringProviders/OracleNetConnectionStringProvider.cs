/*
 * Builds and reads a descriptor-style connection string instead of the base name=value list. Both
 * overrides work through a fixed template with HOST, PORT, PROTOCOL and SERVICE_NAME slots, plus
 * User Id and Password. The four fields and the PORT and PROTOCOL options fill the template, and
 * DialogType returns Oracle instead of Simple.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Oracle Connection String
    /// </summary>
    public class OracleNetConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public OracleNetConnectionStringProvider()
            : base("Oracle .NET Provider")
        {
            HelpList.Add("https://www.connectionstrings.com/oracle/");
            // The Server field carries the service name and the Database field the host;
            // BuildConnectionString and ParseConnectionString both follow this same mapping.
            DataProperties.Add(new DataProperty(DataKey.Server, "SERVICE_NAME"));
            DataProperties.Add(new DataProperty(DataKey.Database, "HOST"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User Id"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            AddAdvanced("PORT", "1521");
            AddAdvanced("PROTOCOL", new [] { "TCP", "IPC", "BEQ", "SSL", "RAW" }, "TCP");
        }

        /// <summary>BuildConnectionString
        /// 
        /// </summary>
        public override string BuildConnectionString()
        {
            // Each %NAME% slot is replaced by one value below, and a field with no value becomes
            // empty, so an unset password leaves "Password=;". Unlike the base builder, the result
            // keeps its trailing semicolon.
            string connection = "Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=%PROTOCOL%)(HOST=%HOST%)(PORT=%PORT%)))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME=%SERVICE_NAME%)));User Id=%User Id%;Password=%Password%;";
            
            connection = connection.Replace("%HOST%", GetValue(DataKey.Database));
            connection = connection.Replace("%SERVICE_NAME%", GetValue(DataKey.Server));
            connection = connection.Replace("%User Id%", GetValue(DataKey.UserId));
            connection = connection.Replace("%Password%", GetValue(DataKey.Password));
            // With Database set to dbhost, PROTOCOL Data to TCP and PORT Data to 1521, the address
            // reads (PROTOCOL=TCP)(HOST=dbhost)(PORT=1521).
            connection = connection.Replace("%PROTOCOL%", Advanced["PROTOCOL"].Data);
            connection = connection.Replace("%PORT%", Advanced["PORT"].Data);

            return connection;
        }

        public override void ParseConnectionString(string connectionString)
        {
            // Each value is the text StringUtil.StringBetween returns between a marker and its
            // closing character. SetValue throws on an absent key, but the constructor adds all
            // four keys used here.
            SetValue(DataKey.Database, StringUtil.StringBetween(connectionString, "(HOST=", ")"));
            SetValue(DataKey.Server, StringUtil.StringBetween(connectionString, "(SERVICE_NAME=", ")"));
            SetValue(DataKey.UserId, StringUtil.StringBetween(connectionString, "User Id=", ";"));
            SetValue(DataKey.Password, StringUtil.StringBetween(connectionString, "Password=", ";"));
            // The options are assigned directly rather than through base name matching, so
            // PROTOCOL and PORT come from inside the address part of the descriptor.
            Advanced["PROTOCOL"].Data = StringUtil.StringBetween(connectionString, "(PROTOCOL=", ")");
            Advanced["PORT"].Data = StringUtil.StringBetween(connectionString, "(PORT=", ")");
        }

        public override DialogType DialogType
        {
            get { return DialogType.Oracle; }
        }

        public override void TestConnection()
        {
            throw new NotSupportedException();
        }
    }
}
