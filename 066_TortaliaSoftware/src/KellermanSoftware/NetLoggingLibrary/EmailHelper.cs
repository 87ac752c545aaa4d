/*
 * Builds and sends one SMTP message from an EmailParameters object. SendEmail validates the
 * parameters, configures an SmtpClient, builds the message with its recipients, and adds file and
 * stream attachments before sending. File attachments are tracked in a shared list so that a
 * finally block disposes them whether or not sending succeeds.
 */
using System.Net;
using System.Net.Mail;
using System.Text;

namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// Helper for logging email functions
/// </summary>
internal class EmailHelper
{
    /// <summary>
    /// Recipient lists may separate addresses with semicolons or commas.
    /// </summary>
    private readonly char[] _delimiters = new char[] { ';', ',' };
    private readonly List<Attachment> _attachmentsToDispose = new();
        
    /// <summary>
    /// The checks run in order and the first failure throws, so only one problem is reported per
    /// call; a user name is required only when default credentials are off.
    /// </summary>
    private void ValidateParameters(EmailParameters parameters)
    {
        if (parameters.SmtpPort == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(parameters), "SmtpPort is zero");
        }

        if (string.IsNullOrEmpty(parameters.FromEmail))
        {
            throw new ArgumentNullException(nameof(parameters), "FromEmail blank");
        }

        if (string.IsNullOrEmpty(parameters.ToEmail))
        {
            throw new ArgumentNullException(nameof(parameters), "ToEmail blank");
        }

        if (string.IsNullOrEmpty(parameters.SmtpServer))
        {
            throw new ArgumentNullException(nameof(parameters), "SmtpServer blank");
        }

        if (!parameters.UseDefaultCredentials && string.IsNullOrEmpty(parameters.UserName))
        {
            throw new ArgumentNullException(nameof(parameters), "UserName blank");
        }
    }

    /// <summary>
    /// Send an email with the parameters
    /// </summary>
    /// <param name="parameters"></param>
    public void SendEmail(EmailParameters parameters)
    {
        ValidateParameters(parameters);

        SmtpClient oSmtp = new(parameters.SmtpServer, parameters.SmtpPort);
        oSmtp.EnableSsl = parameters.UseSsl;
        // 10000 milliseconds gives the send call ten seconds.
        oSmtp.Timeout = 10000;
        oSmtp.DeliveryMethod = SmtpDeliveryMethod.Network;
        oSmtp.UseDefaultCredentials = parameters.UseDefaultCredentials;

        if (!parameters.UseDefaultCredentials)
        {
            oSmtp.Credentials = new NetworkCredential(parameters.UserName, parameters.Password);
        }

        // Message building sits inside the try because a missing attachment file throws partway
        // through, and any attachments created before that still need disposing.
        try
        {
            MailMessage msg = BuildMailMessage(parameters);
            BuildAttachments(msg, parameters);

            oSmtp.Send(msg);
        }

        finally
        {
            DisposeAttachments();
        }
    }

    private void DisposeAttachments()
    {
        foreach (Attachment a in _attachmentsToDispose)
        {
            a.Dispose();
        }
    }

    private void BuildAttachments(MailMessage mailMessage, EmailParameters parameters)
    {
        if (parameters.Attachments != null)
        {
            foreach (string s in parameters.Attachments)
            {
                // A missing file aborts the whole send; attachments already added are disposed by
                // SendEmail's finally block.
                if (!File.Exists(s))
                {
                    throw new FileNotFoundException("File does not exist: " + s);
                }

                Attachment att = new(s);
                mailMessage.Attachments.Add(att);
                _attachmentsToDispose.Add(att);
            }
        }

        if (parameters.AttachmentStreams != null)
        {
            foreach (EmailAttachmentStream loop in parameters.AttachmentStreams)
            {
                // Stream attachments are not added to the disposal list, so the caller keeps
                // ownership of each stream.
                Attachment att = new(loop.AttachmentStream, loop.FileName);
                mailMessage.Attachments.Add(att);
            }
        }
    }

    private MailMessage BuildMailMessage(EmailParameters parameters)
    {
        var mailMessage = new MailMessage()
        {
            From = new MailAddress(parameters.FromEmail.Trim())
        };

        mailMessage.BodyEncoding = Encoding.UTF8;
        mailMessage.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;

        // Example: "A; B," splits into "A", " B" and "". After trimming, only A and B are added,
        // and the empty piece is skipped.
        foreach (string email in parameters.ToEmail.Split(_delimiters))
        {
            if (email.Trim().Length > 0)
            {
                mailMessage.To.Add(new MailAddress(email.Trim()));
            }
        }

        // Cc and Bcc are optional and are skipped entirely when null or empty, unlike ToEmail,
        // which ValidateParameters requires.
        if (!string.IsNullOrEmpty(parameters.Cc))
        {
            foreach (string email in parameters.Cc.Split(_delimiters))
            {
                if (email.Trim().Length > 0)
                {
                    mailMessage.CC.Add(new MailAddress(email.Trim()));
                }
            }
        }

        if (!string.IsNullOrEmpty(parameters.Bcc))
        {
            foreach (string email in parameters.Bcc.Split(_delimiters))
            {
                if (email.Trim().Length > 0)
                {
                    mailMessage.Bcc.Add(new MailAddress(email.Trim()));
                }
            }
        }

        mailMessage.Subject = parameters.Subject;
        mailMessage.Body = parameters.Body;
        mailMessage.IsBodyHtml = parameters.IsBodyHtml;

        return mailMessage;
    }
}
