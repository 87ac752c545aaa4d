using System;
using System.Net.Mail;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Sends a mail through an SMTP server (used by CyreVan's crash report window).
	/// </summary>
	public class EmailEngine
	{
		/// <summary>
		/// Host name of the SMTP server, optionally with ":port" (default port 25)
		/// </summary>
		public string SmtpServer { get; set; }

		/// <summary>
		/// Sends a text mail; attachments is a comma separated list of file paths (empty entries are skipped)
		/// </summary>
		public void SendEmail(string from, string to, string subject, string body, string attachments)
		{
			using (MailMessage message = new MailMessage(from, to, subject, body))
			{
				foreach (string path in (attachments ?? string.Empty).Split(','))
				{
					if (path.Trim().Length > 0)
						message.Attachments.Add(new Attachment(path.Trim()));
				}

				string host = SmtpServer;
				int port = 25;
				int colon = host.LastIndexOf(':');
				if (colon > 0)
				{
					port = int.Parse(host.Substring(colon + 1));
					host = host.Substring(0, colon);
				}

				using (SmtpClient client = new SmtpClient(host, port))
				{
					client.Send(message);
				}
			}
		}
	}
}
