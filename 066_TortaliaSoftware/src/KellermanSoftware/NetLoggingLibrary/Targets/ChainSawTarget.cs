using System;
using System.Globalization;
using System.Text;
using KellermanSoftware.Common;
using KellermanSoftware.NetLoggingLibrary.ChainSaw;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
	/// <summary>
	/// Send log messages to the log4j server, default port is 4448
	/// <para>Samples use port 4447 for the server, but it defaults to 4448</para>
	/// </summary>
	[Serializable]
	public sealed class ChainSawTarget : BaseTarget, ICloseConnection
	{
        private ChainSawHelper _chainsaw;

		/// <summary>
		/// IP Address of the computer running ChainSaw
		/// </summary>
		public string Address { get; set; }

		/// <summary>
		/// TCP or UDP
		/// </summary>
		public NetworkType NetworkType { get; set; }

		public ChainSawTarget()
		{
            Name = "ChainSawTarget";
		    MessageFormat =
		        "<log4j:event logger=%Logger% level=%Level% timestamp=%Timestamp% thread=%thread%><log4j:message> %Message% </log4j:message><log4j:properties><log4j:data name=\"log4japp\" value=%AppName% /><log4j:data name=\"log4jmachinename\" value=%MachineName% /></log4j:properties></log4j:event>";
		}
	
        public override bool LogMessage(LogEntry entry)
		{
			// The lock serialises lazy creation and sending on the one helper instance.
			lock (this)
			{
				// The helper is created on first use and recreated after CloseConnection clears
				// it.
				if (_chainsaw == null) _chainsaw = ChainSawHelper.PrepareInstance(Address, NetworkType);
				//If there is an error the ChainSawHelper will attempt to log it
				_chainsaw.Send(FormatMessageForChainsaw(entry));
                return true;
            }
		}

		/// <summary>
		/// Cleanup
		/// </summary>
		public void CloseConnection()
		{
			if (this._chainsaw != null)
			{
				this._chainsaw.Close();
				this._chainsaw = null;
			}
		}

        private string FormatMessageForChainsaw(LogEntry entry)
		{
			StringBuilder newMessage = new StringBuilder(this.MessageFormat.Length*2);
			newMessage.Append(MessageFormat);
			// Placeholders sit in XML attribute positions, so their values are wrapped in quotes.
			// The message text is not quoted because it is element content.
			newMessage.Replace("%Logger%", "\"" + Util.ReplaceXMLCharacters(this.Name) + "\"");
			newMessage.Replace("%Level%", "\"" + entry.Level.ToString() + "\"");
			// This gives milliseconds since the Unix epoch in UTC. For example, 1970-01-02 00:00
			// UTC gives "86400000".
			newMessage.Replace("%Timestamp%", "\"" + Convert.ToString((long) (entry.LogDate.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds, CultureInfo.InvariantCulture) + "\"");
			newMessage.Replace("%thread%", "\"" + Util.ReplaceXMLCharacters(entry.ProcessName) + "\"");
			newMessage.Replace("%Message%", Util.ReplaceXMLCharacters(entry.Message + Environment.NewLine + entry.AdditionalData));
            newMessage.Replace("%CurrentAppDomain%", "\"" + Util.ReplaceXMLCharacters(entry.CurrentAppDomain) + "\"");
            newMessage.Replace("%AppName%", "\"" + Util.ReplaceXMLCharacters(entry.CurrentAppDomain) + "\"");
            newMessage.Replace("%MachineName%", "\"" + Util.ReplaceXMLCharacters(entry.MachineName) + "\"");

            return newMessage.ToString();
		}
	}
}
