/*
 * Sends one email over SMTP from an EmailParameters object. SendEmail first validates the
 * parameters, then configures an SmtpClient, builds the MailMessage (addresses, subject, body) and
 * adds file and stream attachments before sending. File attachments are recorded in a list that
 * the instance shares across calls, and they are disposed in a finally block whether or not
 * sending succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace KellermanSoftware.NetLoggingLibrary
{
    internal class EmailHelper
    {
        private readonly char[] _delimiters = { ';', ',' };
        /// <summary>
        /// Holds only the attachments built from file paths, so DisposeAttachments can release
        /// their file handles after sending.
        /// </summary>
        private readonly List<Attachment> _attachmentsToDispose = new List<Attachment>();

        /// <summary>
        /// Throws before any SMTP work starts, so a bad configuration fails fast. Password, Subject
        /// and Body are not checked.
        /// </summary>
        private void ValidateParameters(EmailParameters parameters)
        {
            if (parameters.SmtpPort == 0)
            {
                throw new ArgumentOutOfRangeException("parameters", "SmtpPort is zero");
            }

            if (string.IsNullOrEmpty(parameters.FromEmail))
            {
                throw new ArgumentNullException("parameters", "FromEmail blank");
            }

            if (string.IsNullOrEmpty(parameters.ToEmail))
            {
                throw new ArgumentNullException("parameters", "ToEmail blank");
            }

            if (string.IsNullOrEmpty(parameters.SmtpServer))
            {
                throw new ArgumentNullException("parameters", "SmtpServer blank");
            }

            // A user name is required only when explicit credentials will be built; with default
            // credentials it may be blank.
            if (!parameters.UseDefaultCredentials && string.IsNullOrEmpty(parameters.UserName))
            {
                throw new ArgumentNullException("parameters", "UserName blank");
            }
        }

        public void SendEmail(EmailParameters parameters)
        {
            ValidateParameters(parameters);

            // The timeout is in milliseconds, so a send that takes longer than 10 seconds throws.
            SmtpClient smtpClient = new SmtpClient(parameters.SmtpServer, parameters.SmtpPort)
            {
                EnableSsl = parameters.UseSsl,
                Timeout = 10000,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                UseDefaultCredentials = parameters.UseDefaultCredentials
            };

            if (parameters.UseDefaultCredentials == false)
            {
                smtpClient.Credentials = new NetworkCredential(parameters.UserName, parameters.Password);
            }

            // Both building steps run inside the try, so file attachments added before a later
            // failure, such as a missing file, are still disposed.
            try
            {
                MailMessage mailMessage = BuildMailMessage(parameters);
                BuildAttachments(mailMessage, parameters);
                smtpClient.Send(mailMessage);
            }
            finally
            {
                DisposeAttachments();
            }
        }

        private void DisposeAttachments()
        {
            foreach (Attachment attachment in _attachmentsToDispose)
            {
                attachment.Dispose();
            }
        }

        private void BuildAttachments(MailMessage mailMessage, EmailParameters parameters)
        {
            if (parameters.Attachments != null)
            {
                foreach (string file in parameters.Attachments)
                {
                    // Any missing file aborts the whole send. Files listed before it have already
                    // been attached and are released by the finally block.
                    if (!File.Exists(file))
                    {
                        throw new FileNotFoundException("File does not exist: " + file);
                    }

                    Attachment file1 = new Attachment(file);
                    mailMessage.Attachments.Add(file1);
                    _attachmentsToDispose.Add(file1);

                }
            }

            if (parameters.AttachmentStreams != null)
            {
                foreach (EmailAttachmentStream fileStream in parameters.AttachmentStreams)
                {
                    // These attachments are not added to the dispose list, so the caller's stream
                    // is not closed here.
                    var attachmentStream = new Attachment(fileStream.AttachmentStream, fileStream.FileName);
                    mailMessage.Attachments.Add(attachmentStream);
                }
            }
        }

        private MailMessage BuildMailMessage(EmailParameters parameters)
        {
            var mailMessage = new MailMessage { From = new MailAddress(parameters.FromEmail.Trim()) };

            mailMessage.BodyEncoding = Encoding.UTF8;
            mailMessage.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;

            // We can handle an array of email addresses separated by ; or ,
            string[] toAddressArray = parameters.ToEmail.Split(_delimiters);

            foreach (string toAddress in toAddressArray)
            {
                if (toAddress.Trim().Length != 0)
                    mailMessage.To.Add(new MailAddress(toAddress.Trim()));
            }

            // Cc and Bcc are optional, so they are split only when non-empty, unlike To, which
            // validation has already required.
            if (!string.IsNullOrEmpty(parameters.Cc))
            {
                // We can handle an array of email addresses separated by ; or ,
                string[] ccAddressArray = parameters.Cc.Split(_delimiters);

                foreach (string ccAddress in ccAddressArray)
                {
                    if (ccAddress.Trim().Length != 0)
                        mailMessage.CC.Add(new MailAddress(ccAddress.Trim()));
                }
            }

            if (!string.IsNullOrEmpty(parameters.Bcc))
            {
                string[] bccAddressArray = parameters.Bcc.Split(_delimiters);

                foreach (string bccAddress in bccAddressArray)
                {
                    if (bccAddress.Trim().Length != 0)
                        mailMessage.Bcc.Add(new MailAddress(bccAddress.Trim()));
                }
            }

            mailMessage.Subject = parameters.Subject;
            mailMessage.Body = parameters.Body;
            mailMessage.IsBodyHtml = parameters.IsBodyHtml;

            return mailMessage;
        }
    }
}
