/*
 * Holds the outcome of one email validation: the address and its derived parts, MX records, the
 * chosen mail server, options, retries, timings, status and a running log. The setters are
 * internal, so only library code fills it, and validation code such as SmtpValidation writes
 * status, messages and log lines into it as checks run. Domain, User and EmailSentence are worked
 * out from the address on first read and then cached, so the address must be set before they are
 * read. UserMessage and StatusDescription turn the status into display text.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TortaliaSoftware.Common;

#endregion

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    ///     Results of an email validation
    /// </summary>
    public class Result
    {
        #region Private Variables

        /// <summary>
        /// Both times start at construction, so Elapsed is zero until one of them is reassigned.
        /// </summary>
        private DateTime _startTime = DateTime.Now;
        private DateTime _endTime = DateTime.Now;
        /// <summary>
        /// Starts true: an address counts as valid until some check sets this to false.
        /// </summary>
        private bool _isValid = true;
        private string _emailAddress = string.Empty;
        private string _domain = string.Empty;
        private string _user = string.Empty;
        private string _domainNoTld = string.Empty;
        private string _emailSentence = string.Empty;
        private List<string> _mxRecords = new List<string>();
        private string _mailServer = string.Empty;
        private List<ValidationOptions> _options = new List<ValidationOptions>();
        private string _statusMessage = string.Empty;
        private string _contactId = string.Empty;
        /// <summary>
        /// Collects the log text. Log renders whatever builder is current, including one swapped in
        /// through SbLog.
        /// </summary>
        private StringBuilder _sbLog = new StringBuilder();
        /// <summary>
        /// Counts retries across calls on the same result. SmtpValidation.Retry compares it with
        /// its limit, so it also bounds the recursion there.
        /// </summary>
        private int _retries;
        /// <summary>
        /// Until assigned, this holds the enum's zero value.
        /// </summary>
        private ValidationStatus _status;
        #endregion

        /// <summary>
        /// The number of retries needed due to issues
        /// </summary>
        public int Retries
        {
            get { return _retries; }
            internal set { _retries = value; }
        }

        /// <summary>
        /// The start time of the validation process
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            internal set { _startTime = value; }
        }

        /// <summary>
        /// The end time of the validation process
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            internal set { _endTime = value; }
        }

        /// <summary>
        /// The elapsed time of the validation
        /// </summary>
        public TimeSpan Elapsed => EndTime - StartTime;

        /// <summary>
        /// Return a message for display to the user
        /// </summary>
        public string UserMessage
        {
            get
            {
                // The texts are the custom user messages (UserMessageLogic.UserMessages), the defaults unless replaced
                var messages = UserMessageLogic.UserMessages;

                // Each template is filled with the values its placeholders expect: Domain as {0}
                // for most, EmailAddress for ExceptionOccurred, and User as {0} with Domain as {1}
                // for FailedMailboxCheck. A template with more placeholders than its arguments
                // makes string.Format throw.
                switch (_status)
                {
                    case ValidationStatus.BlackListed:
                        return string.Format(messages[UserMessageType.BlackListed], Domain);
                    case ValidationStatus.EmailAddressBlank:
                        return messages[UserMessageType.EmailAddressBlank];
                    case ValidationStatus.ExceptionOccurred:
                        return string.Format(messages[UserMessageType.ExceptionOccurred], EmailAddress);
                    case ValidationStatus.FailedBasicSyntax:
                        return messages[UserMessageType.FailedBasicSyntax];
                    case ValidationStatus.FailedPublicWebsite:
                        return string.Format(messages[UserMessageType.FailedPublicWebsite], Domain);
                    case ValidationStatus.FailedCurseWords:
                        return messages[UserMessageType.FailedCurseWords];
                    case ValidationStatus.FailedDisposableEmail:
                        return messages[UserMessageType.FailedDisposableEmail];
                    case ValidationStatus.FailedFreeEmail:
                        return messages[UserMessageType.FailedFreeEmail];
                    case ValidationStatus.FailedTypo:
                        return string.Format(messages[UserMessageType.FailedTypo], Domain);
                    case ValidationStatus.FailedFakeEmailPatternMatcher:
                        return messages[UserMessageType.FailedFakeEmailPatternMatcher];
                    case ValidationStatus.FailedKnownDomainEnding:
                        return string.Format(messages[UserMessageType.FailedKnownDomainEnding], Domain);
                    case ValidationStatus.FailedMailboxCheck:
                        return string.Format(messages[UserMessageType.FailedMailboxCheck], User, Domain);
                    case ValidationStatus.FailedMailServerExists:
                        return string.Format(messages[UserMessageType.FailedMailServerExists], Domain);
                    case ValidationStatus.FailedSmtpConnect:
                        return string.Format(messages[UserMessageType.FailedSmtpConnect], Domain);
                    case ValidationStatus.Blocked:
                        // Blocked and quota results show the thank-you text while IsValid is still
                        // true, and show their own message only once the address has been marked
                        // invalid.
                        return IsValid ? messages[UserMessageType.ThankYou] :
                                string.Format(messages[UserMessageType.Blocked], Domain);
                    case ValidationStatus.MailboxQuotaExceeded:
                        return IsValid ? messages[UserMessageType.ThankYou] :
                                string.Format(messages[UserMessageType.MailboxQuotaExceeded], Domain);
                    case ValidationStatus.TimeoutExceeded:
                        return string.Format(messages[UserMessageType.TimeoutExceeded], Domain);
                    case ValidationStatus.PassedAllRequestedValidation:
                    // These outcomes are shown as accepted whatever IsValid holds.
                    case ValidationStatus.WhiteListed:
                    case ValidationStatus.Greylisted:
                    case ValidationStatus.ForcibleDisconnection:
                        return messages[UserMessageType.ThankYou];

                    default:
                        // Any other status, including the enum's default, shows StatusDescription:
                        // the status message if one was set, otherwise the enum description.
                        return StatusDescription;
                }
            }
        }

        /// <summary>
        /// The options for this validation
        /// </summary>
        public List<ValidationOptions> Options
        {
            get { return _options; }
            // Replaceable as a whole. SmtpValidation tests it with Contains for MailboxExists and
            // the FailOn options.
            internal set { _options = value; }
        }

        /// <summary>
        /// The TLD removed from the domain name 
        /// </summary>
        internal string DomainNoTld
        {
            get
            {
                // Recomputed on each read from Domain by cutting at the last dot, so
                // "mail.example.com" gives "mail.example". With no dot, or a dot only at position
                // 0, the previous value is returned, which is empty at first.
                if (!string.IsNullOrEmpty(Domain))
                {
                    var lastPos = Domain.LastIndexOf('.');

                    if (lastPos > 0)
                    {
                        _domainNoTld = Domain.Substring(0, lastPos);
                    }
                }

                return _domainNoTld;
            }
        }

        /// <summary>
        /// The email sentence is the email broken into english 
        /// </summary>
        internal string EmailSentence
        {
            get
            {
                // Built once from the address by Util.LowerAlphaNumericSentence and then cached,
                // even if the address changes later.
                if (!string.IsNullOrEmpty(_emailAddress) && string.IsNullOrEmpty(_emailSentence))
                {
                    _emailSentence = Util.LowerAlphaNumericSentence(_emailAddress);
                }
                return _emailSentence;
            }

        }

        /// <summary>
        /// The user part of the email
        /// </summary>
        public string User
        {
            get
            {
                if (!string.IsNullOrEmpty(_emailAddress) && string.IsNullOrEmpty(_user))
                {
                    _user = _emailAddress.Split('@')[0].Trim();
                }
                return _user;
            }
        }

        /// <summary>
        ///     Holds the log file contents.
        /// </summary>
        internal StringBuilder SbLog
        {
            get { return _sbLog; }
            set { _sbLog = value; }
        }

        /// <summary>
        ///     Holds the log file contents.
        /// </summary>
        public string Log => _sbLog.ToString();

        /// <summary>
        ///     A string passed to us that is passed to the log before this email validation runs.
        /// </summary>
        public string ContactId
        {
            get { return _contactId; }
            internal set { _contactId = value; }
        }

        /// <summary>
        ///     Is the email valid or not
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            internal set { _isValid = value; }
        }

        /// <summary>
        ///     The status message contains additional information about pass or fail
        /// </summary>
        internal string StatusMessage
        {
            // When non-empty, this text replaces the enum description in StatusDescription, and so
            // also in UserMessage's default case.
            get { return _statusMessage; }
            set { _statusMessage = value; }
        }


        /// <summary>
        ///     The status enumeration text.
        /// </summary>
        public string StatusDescription => string.IsNullOrEmpty(_statusMessage) ?
            Util.GetEnumDescription(_status) : _statusMessage;

        /// <summary>
        ///     The email address that was checked.
        /// </summary>
        public string EmailAddress
        {
            get { return _emailAddress; }
            internal set
            {
                // Null and empty values are stored unchanged; others are lower-cased with the
                // current culture before storing.
                _emailAddress = value;

                if (!string.IsNullOrEmpty(_emailAddress))
                {
                    _emailAddress = _emailAddress.ToLower();
                }

            }
        }

        /// <summary>
        ///     The domain that was checked.
        /// </summary>
        public string Domain
        {
            get
            {
                // Worked out once through Util.GetDomainForEmail from the lower-cased address and
                // then cached. Setting a new address later refreshes neither this value nor User
                // or EmailSentence.
                if (!string.IsNullOrEmpty(_emailAddress) && string.IsNullOrEmpty(_domain))
                {
                    _domain = Util.GetDomainForEmail(_emailAddress);
                }

                return _domain;
            }

        }

        /// <summary>
        ///     List of MX Records for the domain that was checked.
        /// </summary>
        public List<string> MxRecords
        {
            get { return _mxRecords; }
            internal set { _mxRecords = value; }
        }

        /// <summary>
        ///     Mail server we connected to for a check.
        /// </summary>
        public string MailServer
        {
            // When this is non-empty, SmtpValidation connects straight to it instead of walking
            // MxRecords, and it stores here the first MX host that accepts a connection.
            get { return _mailServer; }
            internal set { _mailServer = value; }
        }

        /// <summary>
        ///     Enum of the status of the validation
        /// </summary>
        public ValidationStatus Status
        {
            get
            {
                return _status;
            }
            internal set { _status = value; }
        }
    }
}
