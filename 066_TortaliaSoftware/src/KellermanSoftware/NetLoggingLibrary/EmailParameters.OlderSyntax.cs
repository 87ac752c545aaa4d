using System.Collections.Generic;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// A class to pass into the email logger.  More information than simply calling Logger.Email(address, etc.)
    /// </summary>
    public class EmailParameters
    {
        /// <summary>
        /// Who is the email message from
        /// </summary>
        public string FromEmail { get; set; }

        /// <summary>
        /// Who is the email message to
        /// </summary>
        public string ToEmail { get; set; }

        /// <summary>
        /// Who to BCC (optional)
        /// </summary>
        public string Bcc { get; set; }

        /// <summary>
        /// Who to CC (optional)
        /// </summary>
        public string Cc { get; set; }

        /// <summary>
        /// The subject of the email
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The body of the email
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// True if the body of the email is HTML
        /// </summary>
        public bool IsBodyHtml { get; set; }

        /// <summary>
        /// The name of the SMTP server
        /// </summary>
        public string SmtpServer { get; set; }

        /// <summary>
        /// The port to send the email over
        /// </summary>
        public int SmtpPort { get; set; }

        /// <summary>
        /// The user name for your SMTP server
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// The password for your SMTP server
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// If true will use SSL when sending the message
        /// </summary>
        public bool UseSsl { get; set; }

        /// <summary>
        /// Other files to send as attachments with an email
        /// </summary>
        public List<string> Attachments { get; set; }
        
        /// <summary>
        /// Other streams to send as attachments with an email
        /// </summary>
        public List<EmailAttachmentStream> AttachmentStreams { get; set; }

        /// <summary>
        /// If true uses default credentials
        /// </summary>
        public bool UseDefaultCredentials { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public EmailParameters()
        {
            //Standard
            SmtpPort = 25;

            //Initialize
            AttachmentStreams = new List<EmailAttachmentStream>();
            
            //Initialize
            Attachments = new List<string>();
        }
    }
}
