/*
 * Carries everything EmailHelper needs to send one message: addresses, subject, body, SMTP server,
 * credentials and attachments.
 */
namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// ToEmail, Cc and Bcc may each hold several addresses separated by semicolons or commas, which
/// EmailHelper splits and trims.
/// </summary>
public class EmailParameters
{
    /// <summary>
    /// Port 25 is the default, so ValidateParameters' zero-port check passes when no port is set.
    /// </summary>
    public EmailParameters()
    {
        SmtpPort = 25;
        // Both attachment lists start empty rather than null so callers can add to them directly;
        // EmailHelper also checks for null, so assigning null simply skips that kind of
        // attachment.
        AttachmentStreams = new List<EmailAttachmentStream>();
        Attachments = new List<string>();
    }

    /// <summary>
    /// The address of the sender
    /// </summary>
    public string FromEmail { get; set; }

    /// <summary>
    /// THe recipient/s of the email
    /// </summary>
    public string ToEmail { get; set; }

    /// <summary>
    /// Bcc for the email
    /// </summary>
    public string Bcc { get; set; }

    /// <summary>
    /// Cc for the email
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
    /// Are we sending an HTML email
    /// </summary>
    public bool IsBodyHtml { get; set; }

    /// <summary>
    /// The SMTP server
    /// </summary>
    public string SmtpServer { get; set; }

    /// <summary>
    /// The SMTP port
    /// </summary>
    public int SmtpPort { get; set; }

    /// <summary>
    /// The SMTP username
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// The SMTP password
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Should we use default network credentials
    /// </summary>
    public bool UseDefaultCredentials { get; set; }

    /// <summary>
    /// Should we use SSL over STMP
    /// </summary>
    public bool UseSsl { get; set; }

    /// <summary>
    /// The list of files to attach to the email
    /// </summary>
    public List<string> Attachments { get; set; }

    /// <summary>
    /// The list of streams to attach to the email
    /// </summary>
    public List<EmailAttachmentStream> AttachmentStreams { get; set; }
}
