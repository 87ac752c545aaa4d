using System.Linq;
using System.Resources;

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// Result code telling the caller why an address was accepted or rejected. Members number from
    /// zero in declaration order, so ThankYou is 0. A result field that was never assigned
    /// therefore reads as ThankYou, the success code, not as a failure. Keep ThankYou first and add
    /// new codes at the end, since inserting or reordering shifts the numbers of all later codes.
    /// Some codes describe conditions that may pass on retry rather than a bad address: Greylisted,
    /// OverQuota and TimeoutExceeded, per their own summaries.
    /// </summary>
    public enum UserMessageType
    {
        /// <summary>
        /// No errors occurred
        /// </summary>
        ThankYou,

        /// <summary>
        /// Matched a black listed item
        /// </summary>      
        BlackListed,

        /// <summary>
        /// Blank string supplied
        /// </summary>
        EmailAddressBlank,

        /// <summary>
        /// Framework exception
        /// </summary>
        ExceptionOccurred,

        /// <summary>
        /// Didn't pass the most basic syntax test
        /// </summary>
        FailedBasicSyntax,

        /// <summary>
        /// Failed Public Website Rule
        /// </summary>     
        FailedPublicWebsite,

        /// <summary>
        /// Found a cursing word
        /// </summary>      
        FailedCurseWords,

        /// <summary>
        /// The domain is a known disposable email provider
        /// </summary>      
        FailedDisposableEmail,

        /// <summary>
        /// The domain is a free email domain
        /// </summary>
        FailedFreeEmail,

        /// <summary>
        /// Could not find a valid domain / common top level domain - Did you mean?
        /// </summary>        
        FailedTypo,

        /// <summary>
        /// Fake email pattern matcher failed
        /// </summary>     
        FailedFakeEmailPatternMatcher,

        /// <summary>
        /// Failed known domain ending rule
        /// </summary>        
        FailedKnownDomainEnding,

        /// <summary>
        /// Mailbox test failed
        /// </summary>
        FailedMailboxCheck,

        /// <summary>
        /// Could not find mail server configuration for domain
        /// </summary>
        FailedMailServerExists,

        /// <summary>
        /// Could not connect to the SMTP server
        /// </summary>
        FailedSmtpConnect,

        /// <summary>
        /// The mail server blocked the request
        /// </summary>
        Blocked,

        /// <summary>
        /// Over quota
        /// </summary>
        MailboxQuotaExceeded,

        /// <summary>
        /// The timeout was exceeded
        /// </summary>
        TimeoutExceeded,

        /// <summary>
        /// Could not find any MX records for the supplied server
        /// </summary>
        NoMxRecordsFound,

        /// <summary>
        /// Server is greylisting messages - You may need to retry later
        /// </summary>
        Greylisted,

        /// <summary>
        /// The mail server does not allow email verification
        /// </summary>
        Restricted,

        /// <summary>
        /// The mailserver is unresponsive
        /// </summary>
        Unresponsive,

        /// <summary>
        /// Too many requests were sent to the mailserver - try again later
        /// </summary>
        OverQuota,

        /// <summary>
        /// Catch-all check failed
        /// </summary>        
        FailedCatchAllDomainCheck
    }

#if CATCH_ALL_DOMAIN_CHECK // built once: 031's ValidationOptions (ValidationOptions.cs), whose validation has no catch-all check
    /// <summary>
    /// Selectable checks for an address. Members have no explicit values, so they number from zero
    /// in declaration order: NotBlank is 0 and also the default of an unset field. The enum is not
    /// marked as flags, and values like 1, 2 and 3 overlap bitwise. For example, WhiteList (1)
    /// combined with BlackList (2) gives 3, which is BasicSyntax. So a set of checks has to be held
    /// as a collection of members, not OR-ed into one value. Append new members at the end, because
    /// reordering or inserting renumbers every later member and changes any value already stored or
    /// cast to an integer.
    /// </summary>
    public enum ValidationOptions
    {
        /// <summary>
        /// Cannot be blank
        /// </summary>
        NotBlank,

        /// <summary>
        /// White Listing Enabled
        /// </summary>
        WhiteList,

        /// <summary>
        /// Black Listing Enabled
        /// </summary>
        BlackList,

        /// <summary>
        /// Performs a basic syntax check of the email address
        /// </summary>
        BasicSyntax,

        /// <summary>
        /// Checks the ending of the domain with a list of known ones
        /// </summary>
        KnownDomainEnding,

        /// <summary>
        /// Checks the email address against a list of curse words
        /// </summary>
        DisallowCurseWords,

        /// <summary>
        /// Detects common fake patterns in an email address
        /// </summary>
        FakeEmailPatternMatcher,

        /// <summary>
        /// Checks various misspelled domain endings with the correct one
        /// </summary>
        TypoChecking,

        /// <summary>
        /// Disallows sign ups from known disposable email providers and aliases
        /// </summary>
        DisallowDisposableEmail,

        /// <summary>
        /// Disallows sign ups from free email providers
        /// </summary>
        DisallowFreeEmail,

        /// <summary>
        /// Checks to see if there is a mail server for the domain
        /// </summary>
        MailServerExists,

        /// <summary>
        /// Attempt to make a connection to the SMTP mail server
        /// </summary>
        SmtpConnect,

        /// <summary>
        /// Checks to see if the mailbox exists using the SMTP protocol
        /// </summary>
        MailboxExists,

        /// <summary>
        /// Checks publicly available information on the internet
        /// </summary>
        PublicWebsite,

        /// <summary>
        /// Fail if a block is reported
        /// </summary>
        FailOnBlock,

        /// <summary>
        /// Fail if the SMTP server returns quota exceeded error
        /// </summary>
        FailOnQuotaExceeded,

        /// <summary>
        /// Fail if the SMTP server does not respond to the mailbox check
        /// </summary>
        FailOnUnresponsive,

        /// <summary>
        /// Ignores socket connectivity errors
        /// </summary>
        IgnoreConnectivityErrors,

        /// <summary>
        /// Catch-all check
        /// </summary>
        CatchAllDomainCheck
    }
#endif
}
