using System.ComponentModel.DataAnnotations;

namespace Tortalia.NET_Email_Validation
{
    /// <summary>
    ///     Define how in depth to check the email address against rules, type of checking,
    ///     and how much extra resources to use while checking.
    /// </summary>
    /// <remarks>
    ///     Mailbox Check can not distinguish between a mailbox full
    ///     and a non-existent mailbox in many cases.
    /// </remarks>
    public enum ValidationLevel
    {
        /// <summary>
        /// Check only that the email address is not blank.
        /// </summary>
        [Display(Description = "Not Blank")]
        NotBlank,

        /// <summary>
        ///     Check the syntax only with Instant regular expressions
        /// </summary>
        [Display(Description = "Basic Syntax Check")]
        BasicSyntaxCheck,

        /// <summary>
        ///     Check the syntax only with Instant regular expressions and ends in a known top level domain
        /// </summary>                      
        [Display(Description = "Known TLD Check")]
        KnownTldCheck,

        /// <summary>
        ///     Additionally Check the top level domain exists.
        /// </summary>
        [Display(Description = "Domain Check")]
        DomainCheck,

        /// <summary>
        ///     Additionally Check that there is a MX record for the domain
        /// </summary>
        [Display(Description = "MX Record Check")]
        MxRecordCheck,

        /// <summary>
        ///     Additionally Check to see if the mail server will connect.
        /// </summary>
        [Display(Description = "SMTP Connect")]
        SmtpConnect,

        /// <summary>
        ///     Additionally Check to see if the mailbox exists at the mail server.
        /// </summary>
        [Display(Description = "Mailbox Check")]
        MailboxCheck,

        /// <summary>
        ///     Additionally check to see if the mail server conforms to standards. Only very few pass this check.
        ///     Meant for only restricted mail server to mail server sending and not for purposes of
        ///     email validation. Tends to valid all emails including fake ones. Very resource
        ///     intensive check. You can also specify this level to get a lot of technical
        ///     information for the mail server.
        /// </summary>
        [Display(Description = "Restricted Server Check")]
        RestrictedServerCheck
    }
}
