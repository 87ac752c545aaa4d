namespace KellermanSoftware.NetLoggingLibrary;

/// <summary>
/// A stream that will be attached to an email for sending over smtp
/// </summary>
public class EmailAttachmentStream
{
    /// <summary>
    /// The stream that will be sent as an attachment
    /// </summary>
    public Stream AttachmentStream { get; set; }

    /// <summary>
    /// The filename for the attached stream
    /// </summary>
    public string FileName { get; set; }
}
