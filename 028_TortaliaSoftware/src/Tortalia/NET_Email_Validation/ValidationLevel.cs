namespace Tortalia.NET_Email_Validation
{
    using System.ComponentModel;

    /// <summary>
    /// Specifies the level of an email or email domain validation
    /// </summary>
    public enum ValidationLevel
    {
        /// <summary>
        /// The email was blank or invalid
        /// </summary>
        [Description("Not Blank")]
        NotBlank = 0,

        /// <summary>
        /// Email has the @ sign and can be split
        /// </summary>
        [Description("Basic Syntax Check")]
        BasicSyntaxCheck = 1,

        /// <summary>
        /// The TLD (Top level domain ex: myname@domain.com (com is the top level domain)) matched 
        /// a known value
        /// </summary>
        [Description("Known TLD Check")]
        KnownTldCheck = 2,

        /// <summary>
        /// The domain is valid
        /// </summary>
        [Description("Domain Check")]
        DomainCheck = 3,

        /// <summary>
        /// The MX (mail exchange) record has been checked for possible SMTP servers
        /// </summary>
        [Description("MX Record Check")]
        MxRecordCheck = 4,

        /// <summary>
        /// Connected to all possible SMTP servers but did not have enough information to check the mailbox
        /// </summary>
        [Description("SMTP Connect")]
        SmtpConnect = 5,

        /// <summary>
        /// Email was fully validated
        /// </summary>
        [Description("Mailbox Check")]
        MailboxCheck = 6,

        /// <summary>
        /// The server has restricted verification access
        /// </summary>
        [Description("Restricted Server Check")]
        RestrictedServerCheck = 7,
    }
}
