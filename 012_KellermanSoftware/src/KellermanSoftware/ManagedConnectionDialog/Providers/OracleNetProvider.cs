namespace KellermanSoftware.ManagedConnectionDialog.Providers
{
    /// <summary>
    /// This provider can be used to connect to an Oracle database
    /// http://www.oracle.com
    /// </summary>
    public class OracleNetProvider : BaseProvider
    {
        /// <summary>
        /// Create a provider
        /// </summary>
        public OracleNetProvider()
            : base(@"Oracle")
        {
			HelpList.Add(@"https://www.connectionstrings.com/oracle/");
			DataProperties.Add(new DataProperty(DataKey.Server, @"Data Source=MyOracleDB;"));
            DataProperties.Add(new DataProperty(DataKey.Database, @"Integrated Security=yes;"));
            DataProperties.Add(new DataProperty(DataKey.UserId, @"User ID=;"));
            DataProperties.Add(new DataProperty(DataKey.Password, @"Password=;"));
            AddAdvanced(@"Preserve Security Info", @"Persist Security Info=True;");
            AddAdvanced(@"Other Options", new[] { @"Unicode=True;", @"Omit Oracle Connection Name=True;", @"Pooling=true;", @"Min Pool Size=1;", @"Max Pool Size=10;" }, @"Pooling=true;Min Pool Size=1;Max Pool Size=10;");
        }

        /// <summary>
        /// Testing a connection is not supported by this provider
        /// </summary>
        public override void TestConnection()
        {
            // The dialog gets this exception whenever it asks to test an Oracle connection.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Build the current connection string from all properties
        /// </summary>
        /// <returns></returns>
        public override string BuildConnectionString()
        {
            // Each field ends the segment after its own key, so the output has the same key order
            // that ParseConnectionString reads back. The Database value goes in after "Integrated
            // Security=", so Database carries the security mode, not a database name.
            var connectionString = @"Data Source={Server};Integrated Security={Database};User ID={UserId};Password={Password};Persist Security Info={PreserveSecurityInfo};{OtherOptions}";
            connectionString = connectionString.Replace(@"{Database}", GetValue(DataKey.Database));
            connectionString = connectionString.Replace(@"{Server}", GetValue(DataKey.Server));
            connectionString = connectionString.Replace(@"{UserId}", GetValue(DataKey.UserId));
            connectionString = connectionString.Replace(@"{Password}", GetValue(DataKey.Password));
            connectionString = connectionString.Replace(@"{PreserveSecurityInfo}", Advanced[@"Preserve Security Info"].Data);
            // Other Options is appended as its own keys after Persist Security Info, e.g.
            // "Pooling=true;Min Pool Size=1;Max Pool Size=10;".
            connectionString = connectionString.Replace(@"{OtherOptions}", Advanced[@"Other Options"].Data);

            return connectionString;
        }


        /// <summary>
        /// Verify if this connection string is supported for parsing
        /// If yes, disect this connection string and reconstruct the UI to this settings
        /// </summary>
        /// <param name="connectionString"></param>
        public override void ParseConnectionString(string connectionString)
        {			
			// Each field but Other Options takes only the text between its key and the next ";". A value that itself
			// contains ";" comes back cut short.
			SetValue(DataKey.Server, connectionString.StringBetween(@"Data Source=", @";"));
            SetValue(DataKey.Database, connectionString.StringBetween(@"Integrated Security=", @";"));
			SetValue(DataKey.UserId, connectionString.StringBetween(@"User ID=", @";"));
			SetValue(DataKey.Password, connectionString.StringBetween(@"Password=", @";"));
			Advanced[@"Preserve Security Info"].Data = connectionString.StringBetween(@"Persist Security Info=", @";");
			// Other Options is everything after the Persist Security Info segment, so a
			// multi-option value built above comes back whole.
			var securityStart = connectionString.IndexOf(@"Persist Security Info=");
			var optionsStart = securityStart < 0 ? -1 : connectionString.IndexOf(';', securityStart);
			Advanced[@"Other Options"].Data = optionsStart < 0 ? string.Empty : connectionString.Substring(optionsStart + 1);
        }

        /// <summary>
        /// The dialog type
        /// </summary>
        public override DialogType DialogType
        {
            get
            {
                return DialogType.Oracle;
            }
        }
    }
}
