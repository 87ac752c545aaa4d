using System.ComponentModel.DataAnnotations;

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// Options to use to validate email addresses
    /// </summary>
    public enum ValidationOptions
    {
        /// <summary>
        /// Checks the email address against a an application defined not blank test
        /// </summary>
        NotBlank,

        /// <summary>
        /// Checks the email address against a user defined white list
        /// </summary>                                                              
        WhiteList,

        /// <summary>
        /// Checks the email address against a user defined black list
        /// </summary>     
        BlackList,

        /// <summary>
        /// Checks the email address against a series of regular expressions and known good top level domains
        /// </summary>
        BasicSyntax,

        /// <summary>
        /// Checks the email address against a known good list of domain endings
        /// </summary>
        KnownDomainEnding,

        /// <summary>
        /// Checks the email address and makes sure there are no curse words
        /// </summary>
        DisallowCurseWords,

        /// <summary>
        /// Checks the email address to see if it may be a test account using regularl expressions
        /// </summary>
        FakeEmailPatternMatcher,

        /// <summary>
        /// Checks the email address to see if it has a spelling mistake in the domain
        /// </summary>
        TypoChecking,

        /// <summary>
        /// Checks the email address to see if is contains a disposable email address
        /// </summary>
        DisallowDisposableEmail,

        /// <summary>
        /// Checks the email address to see if is contains a free (web based) email address
        /// </summary>
        DisallowFreeEmail,

        /// <summary>
        /// Checks to see if the mail server exists
        /// </summary>
        MailServerExists,

        /// <summary>
        /// Checks to see if the mail server allows the SMTP protocol
        /// </summary>
        SmtpConnect,

        /// <summary>
        /// Attempts to validate the mailbox exists at the mail server.
        /// </summary>
        /// <remarks>
        ///This method may not be accurate at all times if mailbox is full
        ///or the mail server always returns that the mailbox exists
        /// </remarks>
        MailboxExists,

        /// <summary>
        /// Make sure the email corresponds to a website at the domain. Not commonly used do to website redirects
        /// </summary>
        PublicWebsite,

        /// <summary>
        /// Make email invalid if it is blacklisted
        /// </summary>
        FailOnBlock,

        /// <summary>
        /// Make email invalid if the mailbox is full.
        /// </summary>
        FailOnQuotaExceeded,

        /// <summary>
        /// Make email invalid if the mail server is unresponsive past the configured
        /// timeout and number of retries
        /// </summary>
        FailOnUnresponsive,

        /// <summary>
        /// Conectivity errors are assumed good. This is almost always the right choice
        /// since many mail servers will not allow connections from anything but another mail server
        /// </summary>
        IgnoreConnectivityErrors
    }

    /// <summary>
    /// The current status of the email validation job
    /// </summary>
    /// <remarks>
    /// Typically when Valid = false, ValidationStatus will give more insight into why validation failed
    /// </remarks>
    public enum ValidationStatus
    {
        /// <summary>
        /// The email has passed everything that was requested
        /// </summary>
        [Display(Description = "Passed all requested validation")]
        PassedAllRequestedValidation,

        /// <summary>
        /// The email is on the white list
        /// </summary>
        [Display(Description = "White Listed")]
        WhiteListed,

        /// <summary>
        /// The email is on the black list
        /// </summary>
        [Display(Description = "Black Listed")]
        BlackListed,

        /// <summary>
        /// The email address is blank
        /// </summary>
        [Display(Description = "Email Address Blank")]
        EmailAddressBlank,

        /// <summary>
        /// The email address fails basic syntax
        /// </summary>
        [Display(Description = "Basic Syntax Check")]
        FailedBasicSyntax,

        /// <summary>
        /// The email has an unknown domain ending
        /// </summary>
        [Display(Description = "Known Domain Ending")]
        FailedKnownDomainEnding,

        /// <summary>
        /// The domain does not contain a public website
        /// </summary>
        [Display(Description = "Public Website Exists")]
        FailedPublicWebsite,

        /// <summary>
        /// The email does not have a mail server
        /// </summary>
        [Display(Description = "Mail Server Exists")]
        FailedMailServerExists,

        /// <summary>
        /// The email contains curse words
        /// </summary>
        [Display(Description = "Curse Words Check")]
        FailedCurseWords,

        /// <summary>
        /// The email may be fake
        /// </summary>
        [Display(Description = "Fake Email Pattern Match")]
        FailedFakeEmailPatternMatcher,

        /// <summary>
        /// The email has a possible spelling mistake in the domain
        /// </summary>
        [Display(Description = "Typo Checking")]
        FailedTypo,

        /// <summary>
        /// The email is a disposable email
        /// </summary>
        [Display(Description = "Disposable Email")]
        FailedDisposableEmail,

        /// <summary>
        /// The email is a free email
        /// </summary>
        [Display(Description = "Free Email")]
        FailedFreeEmail,

        /// <summary>
        /// The email valid does not allow the SMTP protocol
        /// </summary>
        [Display(Description = "SMTP Connect")]
        FailedSmtpConnect,

        /// <summary>
        /// The mailbox does not exist at the mail server
        /// </summary>
        [Display(Description = "Mailbox Check")]
        FailedMailboxCheck,

        /// <summary>
        /// The mail server puts email on delay until the sender is verified.
        /// </summary>
        /// <remarks>
        /// This result may also indiciate that the email is good and to try again
        /// </remarks>
        [Display(Description = "Greylisted")]
        Greylisted,

        /// <summary>
        /// The mail server blocked the connection. This can indicate a blacklisted IP address
        /// or some other form of security to keep spammers out
        /// </summary>
        [Display(Description = "Blocked")]
        Blocked,

        /// <summary>
        /// An exception occured on the mail server side.
        /// </summary>
        [Display(Description = "An Exception Occurred")]
        ExceptionOccurred,

        /// <summary>
        /// The mail server forcibly disconnected for an unspecified reason. This should
        /// be considered that the email is bad.
        /// </summary>
        [Display(Description = "The mail server forcibly disconnected for an unknown reason")]
        ForcibleDisconnection,

        /// <summary>
        /// The mail server is not responding within the settings of the email job.
        /// </summary>
        [Display(Description = "Connection Timeout Exceeded")]
        TimeoutExceeded,

        /// <summary>
        /// The mailbox is over quota
        /// </summary>
        /// <remarks>
        /// This result may also indiciate that the email is good and to try again
        /// </remarks>
        [Display(Description = "Mailbox Quota Exceeded")]
        MailboxQuotaExceeded,

        /// <summary>
        /// The maximum number of email validation has been reached.
        /// </summary>
        [Display(Description = "Maximum Emails Validated for Trial")]
        MaximumEmailsValidated,

        /// <summary>
        /// The email validation started but the mail server did not respond
        /// </summary>
        [Display(Description = "Mail Server Did Not Respond")]
        MailServerDidNotRespond
    }
}
