using System.IO;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Use when adding attachments to an email from a Stream
    /// </summary>
    public class EmailAttachmentStream
    {
        /// <summary>
        /// A stream to attach to the email
        /// </summary>
        public Stream AttachmentStream { get; set; }

        /// <summary>
        /// A file name to associate with the stream
        /// </summary>
        public string FileName { get; set; }
    }
}
