using System;
namespace KellermanSoftware.NetLoggingLibrary.Targets
{
	/// <summary>
	/// Sends an email message for any exception
	/// </summary>
	[Serializable]
	public class EmailTarget : BaseTarget
	{
        /// <summary>
        /// Explicit Constructor
        /// </summary>
        public EmailTarget()
		{
			Name = "EmailTarget";
			IsBodyHtml = false;
			// Port 25 without SSL is the default until configured.
			SmtpPort = 25;
			UseSsl = false;
			Subject = "Tortalia Logger";
			UseDefaultCredentials = false;
		}

		/// <summary>
		/// The email address to send the messages from
		/// </summary>
		public string FromEmail { get; set; }

		/// <summary>
		/// The email address to send the exception to
		/// </summary>
		public string ToEmail { get; set; }

		/// <summary>
		/// Emails to blind copy
		/// </summary>
		public string Bcc { get; set; }

		/// <summary>
		/// Emails to send a copy
		/// </summary>
		public string Cc { get; set; }

		/// <summary>
		/// The subject to send in the email
		/// </summary>
		public string Subject { get; set; }

		/// <summary>
		/// Set to true to use HTML formatting in the body
		/// </summary>
		public bool IsBodyHtml { get; set; }

		/// <summary>
		/// The name of the SMTP server
		/// </summary>
		public string SmtpServer { get; set; }

		/// <summary>
		/// The port number of the SMTP server
		/// </summary>
		public int SmtpPort { get; set; }

        /// <summary>
        /// The username for servers that require authentication
        /// </summary>
		public String UserName { get; set; }

        /// <summary>
        /// The password for servers that require authentication
        /// </summary>
		public String Password { get; set; }

        /// <summary>
        /// Set to true if the server uses SSL
        /// </summary>
		public bool UseSsl { get; set; }

        /// <summary>
        /// Set to true to authenticate with the default credentials
        /// </summary>
		public bool UseDefaultCredentials { get; set; }

        /// <summary>
        /// Send a special message to the email address provided
        /// </summary>
        /// <param name="entry"></param>
		public override bool LogMessage(LogEntry entry)
		{
            // Every entry sends its own e-mail with the current settings. Nothing is batched here.
            EmailParameters ep = new EmailParameters();
            ep.FromEmail = FromEmail;
            ep.ToEmail = ToEmail;
            ep.Bcc = Bcc;
            ep.Cc = Cc;
            ep.IsBodyHtml = IsBodyHtml;
            ep.SmtpServer = SmtpServer;
            ep.SmtpPort = SmtpPort;
            ep.UserName = UserName;
            ep.Password = Password;
            ep.UseSsl = UseSsl;
            ep.Subject = Subject;
            ep.Body = FormatMessage(entry);
            ep.UseDefaultCredentials = UseDefaultCredentials;

            //Send the email
            var emailHelper = new EmailHelper();
            emailHelper.SendEmail(ep);

            return true;
		}
	}
}
