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

        private DateTime _startTime = DateTime.Now;
        private DateTime _endTime = DateTime.Now;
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
        private StringBuilder _sbLog = new StringBuilder();
        private int _retries;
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
                switch (_status)
                {
                    case ValidationStatus.BlackListed:
                        return $"Please enter a different email address. The domain \"{Domain}\" or email is on our black list.";
                    case ValidationStatus.EmailAddressBlank:
                        return "Email address blank.  Please enter an email address.";
                    case ValidationStatus.ExceptionOccurred:
                        return $"An exception occurred while validating the email address \"{EmailAddress}\" please notify the system administrator.";
                    case ValidationStatus.FailedBasicSyntax:
                        return "The format of the email address is invalid. Please check @ and periods.";
                    case ValidationStatus.FailedPublicWebsite:
                        return $"The domain \"{Domain}\" does not have an associated public website. Please enter a different email address.";
                    case ValidationStatus.FailedCurseWords:
                        return "Curse words have been detected in your email address. This is not allowed on our system.";
                    case ValidationStatus.FailedDisposableEmail:
                        return "Disposable email addresses are not allowed on this system. Please enter a different email address.";
                    case ValidationStatus.FailedFreeEmail:
                        return "Our security policies prohibit the use of free email addresses. Please enter a different email address.";
                    case ValidationStatus.FailedTypo:
                        return $"The domain \"{Domain}\" is invalid.  Please check for typos.";
                    case ValidationStatus.FailedFakeEmailPatternMatcher:
                        return "Fake email detected. Please enter a real email address. Fake Email Pattern Checker Rev 1.23.";
                    case ValidationStatus.FailedKnownDomainEnding:
                        return $"The domain \"{Domain}\" is not a known domain. Please enter a valid email address.";
                    case ValidationStatus.FailedMailboxCheck:
                        return $"The user \"{User}\" does not have a valid mailbox on \"{Domain}\". Please enter a valid email address.";
                    case ValidationStatus.FailedMailServerExists:
                        return $"Could not find an email server for the domain \"{Domain}\". Please enter a valid email address.";
                    case ValidationStatus.FailedSmtpConnect:
                        return $"Could not connect to the mail server for the domain \"{Domain}\". Please enter a different email address.";
                    case ValidationStatus.Blocked:
                        return IsValid ? "Thank you for entering a valid email address." :
                                $"The domain \"{Domain}\" is actively blocking email from our server. Please enter a different email address.";
                    case ValidationStatus.MailboxQuotaExceeded:
                        return IsValid ? "Thank you for entering a valid email address." :
                                $"The email address \"{Domain}\" currently cannot receive email.  Please enter a different email address.";
                    case ValidationStatus.TimeoutExceeded:
                        return $"The mail server \"{Domain}\" did not respond in a timely manner.";
                    case ValidationStatus.PassedAllRequestedValidation:
                    case ValidationStatus.WhiteListed:
                    case ValidationStatus.Greylisted:
                    case ValidationStatus.ForcibleDisconnection:
                        return "Thank you for entering a valid email address.";

                    default:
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
            internal set { _options = value; }
        }

        /// <summary>
        /// The TLD removed from the domain name 
        /// </summary>
        internal string DomainNoTld
        {
            get
            {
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
