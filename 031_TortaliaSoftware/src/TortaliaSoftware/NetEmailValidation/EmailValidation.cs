/*
 * Validates email addresses, singly or in lists, by running offline checks (syntax, domain ending,
 * word and domain lists, fake-pattern heuristics, black and white lists) and then network checks
 * (website lookup, MX lookup and an SMTP stage handed to SmtpValidation). Public entry points
 * reset run state with Setup and probe connectivity once per instance with TestConnection, which
 * can remove network options from the caller's own list. List calls feed a producer loop in
 * QueueList that hands each address to the thread pool, where ThreadProc calls ProcessEmail; each
 * Result is reported through ResponseReceivedEvent and, for synchronous list calls, collected in
 * _syncList until workers clear IsBusy. Counters and the busy and cancel flags share _locker,
 * while reference lists, MX caches and per-domain server records each lock themselves and mostly
 * persist for the instance's life.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using Heijden.DNS;
using TortaliaSoftware.NetEmailValidation.Properties;
using TortaliaSoftware.Common;
using TortaliaSoftware.Licensing;

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// An email validation class to make sure email is valid and will not bounce
    /// </summary> 
    public class EmailValidation
    {
        #region Locker Objects
        /// <summary>
        /// Guards the run-state scalars (busy, cancel, complete, queue and processed counters) and
        /// the proxy and end point; the collections below are locked on themselves instead.
        /// </summary>
        private object _locker = new object();
        private bool _initNeeded = true;
        /// <summary>
        /// Starts true and is cleared by Setup; ThreadProc sets it back when the processed count
        /// reaches the total or when the first worker notices a cancel.
        /// </summary>
        private bool _complete = true;
        #endregion

        #region Regular Expressions

        private Regex _regexStartsSpaces = new Regex(@"^\S+", RegexOptions.Compiled);
        private Regex _regexEndsSpaces = new Regex(@"\S+$", RegexOptions.Compiled);
        private string _domainEndingMask = string.Empty;
        private List<ValidationOptions> _defaultOptions = new List<ValidationOptions>();
        private List<ValidationOptions> _noConnectOptions = new List<ValidationOptions>();
        private Regex _regexIPAddressContain = new Regex(@"((0|1[0-9]{0,2}|2[0-9]{0,1}|2[0-4][0-9]|25[0-5]|[3-9][0-9]{0,1})\.){3}(0|1[0-9]{0,2}|2[0-9]{0,1}|2[0-4][0-9]|25[0-5]|[3-9][0-9]{0,1})", RegexOptions.Compiled);
        /// <summary>
        /// This and the next pattern match only a whole value made of letters from one group in
        /// either case, e.g. 'sadf' or 'ASDFA' here; FakeEmailPatternChecker applies them to the
        /// user part and the domain without its ending.
        /// </summary>
        private Regex _regexAsdf = new Regex(@"^[asdfASDF]+$", RegexOptions.Compiled);
        private Regex _regexGhjkl = new Regex(@"^[ghjklGHJKL]+$", RegexOptions.Compiled);
        #endregion
       
        #region Events

        /// <summary>
        /// Event fired when a validation response is received
        /// </summary>
        public event ResponseReceivedEventHandler ResponseReceivedEvent;

        /// <summary>
        /// Fired when all threads have been started
        /// </summary>
        public event ProgressChangedEventHandler ProgressEvent;

        #endregion

        #region Delegates

        /// <summary>
        /// Delegate to call during a response from the validation
        /// </summary>
        /// <param name="sender">sender of the method</param>
        /// <param name="returnResult">class representing result</param>
        public delegate void ResponseReceivedEventHandler(object sender, Result returnResult);

        /// <summary>
        /// Delegate to call when threads have been all initialized
        /// </summary>
        /// <param name="sender">sender of the method</param>
        /// <param name="e">class representing results so far</param>
        public delegate void ProgressChangedEventHandler(object sender, ProgressEventArgs e);

        /// <summary>
        /// Both list producers are called through these delegates with Invoke, which runs QueueList
        /// synchronously on the calling thread; only the per-address work goes to the thread pool.
        /// </summary>
        internal delegate void QueueContactIdListDelegate(Dictionary<string, string> contactIdAndEmail, List<ValidationOptions> options);
        internal delegate void QueueListDelegate(List<string> emailAddresses, List<ValidationOptions> options);

        #endregion

        #region Properties

        /// <summary>
        /// Caller-supplied lists keyed by a value whose CompareMethod tells FindInList how to match
        /// it; CheckBlackListed and CheckWhiteListed lock the dictionary while searching.
        /// </summary>
        private Dictionary<string, CompareMethod> _blackList = new Dictionary<string, CompareMethod>();
        private Dictionary<string, CompareMethod> _whiteList = new Dictionary<string, CompareMethod>();
        private Dictionary<string, CompareMethod> _fakeList = new Dictionary<string, CompareMethod>();
        private Dictionary<string, CompareMethod> _notFakeList = new Dictionary<string, CompareMethod>();
        /// <summary>
        /// The following lists start empty and are filled from embedded resources by the Load
        /// methods the first time a check needs them, then kept for the life of the instance.
        /// </summary>
        private Dictionary<string, CompareMethod> _typoList = new Dictionary<string, CompareMethod>();
        private Dictionary<string, CompareMethod> _freeEmailList = new Dictionary<string, CompareMethod>();
        private Dictionary<string, CompareMethod> _disposableList = new Dictionary<string, CompareMethod>();
        private Dictionary<string, CompareMethod> _curseWordsList = new Dictionary<string, CompareMethod>();
        private Dictionary<string, CompareMethod> _greyKeywordList = new Dictionary<string, CompareMethod>();
        private Dictionary<string, CompareMethod> _blockKeywordList = new Dictionary<string, CompareMethod>();
        private Dictionary<string, CompareMethod> _quotaKeywordList = new Dictionary<string, CompareMethod>();
        /// <summary>
        /// Per-domain outcomes of the website check in ValidDomain, consulted before any network
        /// call so a domain already decided is not probed again.
        /// </summary>
        private List<string> _invalidDomains = new List<string>();
        private List<string> _goodDomains = new List<string>();
        /// <summary>
        /// Domains whose MX lookup returned nothing usable; ValidMailServer fails later addresses
        /// at these domains without a lookup.
        /// </summary>
        private List<string> _noMxRecords = new List<string>();
        /// <summary>
        /// Lowercased domain endings; ValidDomainEnding accepts any domain that ends with one of
        /// the entries.
        /// </summary>
        private List<string> _topLevelDomains = new List<string>();
        /// <summary>
        /// Validation cap for this instance; stays at long.MaxValue unless CheckLicense finds a
        /// valid trial, which lowers it to 100.
        /// </summary>
        private long _maxSessionEmails = long.MaxValue;
        /// <summary>
        /// Address the resolver returns for a fixed probe host, or the sentinel FAKE when that
        /// lookup yields nothing or fails; filled on first use in ValidMailServer and compared
        /// against every fresh MX list.
        /// </summary>
        private string _fakeIpResponse;
        private IPEndPoint _localEndPoint;
        /// <summary>
        /// Pending work for the two QueueList overloads; the producer loop dequeues one entry at a
        /// time under _locker.
        /// </summary>
        private Queue<string> _emailAddresses = new Queue<string>();
        private Queue<KeyValuePair<string, string>> _contactIdAndEmails = new Queue<KeyValuePair<string, string>>();
        /// <summary>
        /// Domain to MX records plus a preferred server; entries are added once and not removed in
        /// this class, and SetPreferredServer may fill the preferred server later.
        /// </summary>
        private Dictionary<string, MxRecord> _mxCache = new Dictionary<string, MxRecord>();
        /// <summary>
        /// Per-domain first reply recorded for blocked and grey-listed servers; grey records are
        /// cleared by Setup and when a run completes, blocked ones persist.
        /// </summary>
        private Dictionary<string, string> _blockedServers = new Dictionary<string, string>();
        private Dictionary<string, string> _greyServers = new Dictionary<string, string>();
        /// <summary>
        /// Domains currently being worked on, maintained only through the DomainInProgress helpers.
        /// </summary>
        private List<string> _domainsInProgress = new List<string>();
        /// <summary>
        /// Tri-state results of the TestConnection probes: null means not yet run, and once set a
        /// value stays for the life of the instance, so a failed probe is not retried.
        /// </summary>
        bool? _connectedToInternetTest;
        bool? _mxRecordTest;
        /// <summary>
        /// MX records of the FromEmail domain saved by the MX probe; the port probe connects to its
        /// first entry.
        /// </summary>
        List<string> _mxRecordList; 
        bool? _smtpPortTest;
        private ProxyInfo _proxy;
        private string _bestConnectionMessage = string.Empty;
        /// <summary>
        /// Per-domain first reply from servers recorded as unresponsive; kept for the life of the
        /// instance.
        /// </summary>
        private Dictionary<string, string> _unresponsiveServers = new Dictionary<string, string>();
        private const string _ipAddressContainMask = @"((0|1[0-9]{0,2}|2[0-9]{0,1}|2[0-4][0-9]|25[0-5]|[3-9][0-9]{0,1})\.){3}(0|1[0-9]{0,2}|2[0-9]{0,1}|2[0-4][0-9]|25[0-5]|[3-9][0-9]{0,1})";
        private const string _httpMaskContain = @"((https?)\://((\[?(\d{1,3}\.){3}\d{1,3}\]?)|(([-a-zA-Z0-9]+\.)+[a-zA-Z]{2,4}))(\:\d+)?(/[-a-zA-Z0-9._?,'+&amp;%$#=~\\]+)*/?)";
        private const string _asdfMask = @"^[asdfASDF]+$";
        private const string _ghjklMask = @"^[ghjklGHJKL]+$";
        private bool _isBusy = false;
       
        /// <summary>
        /// Set by callers to stop a run; the producer loop, ThreadProc, ProcessEmail's event
        /// raising and the ValidateList wait loops read it, and ThreadProc also sets it when an
        /// exception escapes.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Addresses handed to the thread pool and not yet finished; QueueList uses it for
        /// back-pressure and ProcessEmail decrements it when an address is done.
        /// </summary>
        private int _queueCount;
        private int _totalEmailsToProcess;
        private int _emailsProcessed;
        private string _fromEmail;
        private string _fromMailServer;
        /// <summary>
        /// Incremented by every ProcessEmail call that completes and not reset by Setup, so the
        /// trial cap applies across runs on the same instance.
        /// </summary>
        private long _sessionEmails = 0;
        /// <summary>
        /// Collects results only during a synchronous ValidateList; async calls set it to null so
        /// results reach callers only through ResponseReceivedEvent.
        /// </summary>
        private List<Result> _syncList;

        /// <summary>
        /// <para>Server to use for all DNS queries.</para>
        /// <para>Valid values include an IP address or host name</para>
        /// <para>Default value is null which means to use the system provided DNS server.</para>
        /// <para>If WireShark is running, a valid server like Google DNS (IP: 8.8.8.8)</para>
        /// must be provided.  This is a Windows bug.
        /// </summary>
        public string DnsServer { get; set; }

        /// <summary>
        /// <para>Whether to check for a valid internet connection, valid port 25 connection and valid connection to MX Record</para>
        /// <para>Valid to uncheck if using direct MX Lookup with Google DNS (will still require SMTP access)</para>
        /// </summary>
        public bool ConnectionChecking { get; set; }

        /// <summary>
        /// SMTP Port used to connect to the SMTP servers.  Default is 25.
        /// </summary>
        public int SmtpPort { get; set; }

        /// <summary>
        /// Milliseconds before timeout on each SMTP command. Default is 30,000
        /// </summary>
        public int SmtpTimeout { get; set; }

        /// <summary>
        /// A helper message for best connection
        /// </summary>
        public string BestConnectionMessage
        {
            // Holds the text stored by the last BestConnectionOptions call: empty when every
            // needed probe passed, otherwise prefixed with a notice that options were disabled.
            get
            {
                lock (_bestConnectionMessage)
                {
                    return _bestConnectionMessage;
                }
            }
        }

        /// <summary>
        /// Proxy info to use for web requests
        /// </summary>
        public virtual ProxyInfo Proxy
        {
            get
            {
                lock (_locker)
                {
                    return _proxy;
                }
            }
            set
            {
                lock (_locker)
                {
                    _proxy = value;
                }
            }
        }

        /// <summary>
        /// Local end point for TCP connections
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get
            {
                lock (_locker)
                {
                    return _localEndPoint;
                }
            }
            set
            {
                lock (_locker)
                {
                    _localEndPoint = value;
                }
            }
        }

        /// <summary>
        /// These options will be used when no connection to the internet is available
        /// </summary>
        public List<ValidationOptions> NoConnectOptions
        {
            get
            {
                // Filled by Initialize with the nine options that need no network access.
                lock (_noConnectOptions)
                {
                    return _noConnectOptions;
                }
            }
            set
            {
                lock (_noConnectOptions)
                {
                    _noConnectOptions = value;
                }
            }
        }

        /// <summary>
        /// Default options for validation
        /// </summary>
        public List<ValidationOptions> DefaultOptions
        {
            get
            {
                // Returns the live list, not a copy, so when an overload passes DefaultOptions to
                // TestConnection any network options it removes are gone from the defaults for
                // later calls too.
                lock (_defaultOptions)
                {
                    return _defaultOptions;
                }
            }
            set
            {
                lock (_defaultOptions)
                {
                    // The overloads that pass DefaultOptions throw ArgumentNullException on null
                    // options, so a null list is refused here rather than at every later call.
                    if (value == null)
                        throw new ArgumentNullException("value", "DefaultOptions cannot be null");

                    _defaultOptions = value;
                }
            }
        }

        /// <summary>
        /// <para>This has no affect, kept for backward compatibility</para>
        /// <para>Maximum number of threads to use. Valid values are 1-15</para>
        /// </summary>
        public int MaxThreads
        {
            get
            {
                // Always 1 and writes are ignored; QueueList multiplies it by 100 and 50, so its
                // back-pressure limits are 100 and 50 outstanding addresses.
                return 1;
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Whether or not a queue is being executed
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // Set true by Setup and cleared by ThreadProc when the processed count reaches the
                // total or a cancel is first seen; the ValidateList overloads poll it to know when
                // to return.
                lock (_locker)
                {
                    return _isBusy;
                }
            }
            set
            {
                lock (_locker)
                {
                    _isBusy = value;
                }
            }
        }

        /// <summary>
        /// Whether or not to cancel the validation
        /// </summary>
        public bool Cancel
        {
            get
            {
                lock (_locker)
                {
                    return _cancel;
                }
            }
            set
            {
                lock (_locker)
                {
                    _cancel = value;
                }
            }
        }

        /// <summary>
        /// Email address to send during the SMTP validation 
        /// </summary>
        public string FromEmail
        {
            get
            {
                return _fromEmail;
            }
            set
            {
                _fromEmail = value;
            }
        }

        /// <summary>
        /// Server to use for sending during the SMPT validation 
        /// </summary>
        public string FromMailServer
        {
            get
            {
                return _fromMailServer;
            }
            set
            {
                _fromMailServer = value;
            }
        }

        /// <summary>
        /// Emails processed so far
        /// </summary>
        public int EmailsProcessed
        {
            get
            {
                lock (_locker)
                {
                    return _emailsProcessed;
                }
            }
            // ProcessEmail and ProcessEmailAsync change the backing field directly under _locker
            // instead of using this setter, so each increment's read and write happen under one
            // lock.
            private set
            {
                lock (_locker)
                {
                    _emailsProcessed = value;
                }
            }
        }

        /// <summary>
        /// Total emails to process
        /// </summary>
        public int TotalEmailsToProcess
        {
            get
            {
                lock (_locker)
                {
                    return _totalEmailsToProcess;
                }
            }
            private set
            {
                lock (_locker)
                {
                    _totalEmailsToProcess = value;
                }
            }
        }

        /// <summary>
        /// Top level domains for checking valid domain endings.  By default loads a file of TLDs.
        /// Set this to an empty list if no check should be performed
        /// </summary>
        public List<string> TopLevelDomains
        {
            get
            {
                lock (_topLevelDomains)
                {
                    // Returns the live list that LoadTopLevelDomains fills and ValidDomainEnding
                    // scans.
                    return _topLevelDomains;
                }
            }
            set
            {
                lock (_topLevelDomains)
                {
                    _topLevelDomains = value;
                }
            }
        }

        /// <summary>
        /// Black list
        /// </summary>
        public Dictionary<string, CompareMethod> BlackList
        {
            get
            {
                lock (_blackList)
                {
                    // Returns the live dictionary itself, the same object CheckBlackListed
                    // searches under its lock.
                    return _blackList;
                }
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("BlackList cannot be null");

                lock (_blackList)
                {
                    _blackList = value;
                }
            }
        }

        /// <summary>
        /// White list
        /// </summary>
        public Dictionary<string, CompareMethod> WhiteList
        {
            get
            {
                lock (_whiteList)
                {
                    return _whiteList;
                }
            }
            set
            {
                lock (_whiteList)
                {
                    _whiteList = value;
                }
            }
        }

        internal int QueueCount
        {
            // Setup resets this to zero; QueueList and ProcessEmailAsync increment the field and
            // ProcessEmail decrements it.
            get
            {
                lock (_locker)
                {
                    return _queueCount;
                }
            }
            set
            {
                lock (_locker)
                {
                    _queueCount = value;
                }
            }
        }

        internal bool Complete
        {
            get
            {
                lock (_locker)
                {
                    return _complete;
                }
            }
            set
            {
                lock (_locker)
                {
                    _complete = value;
                }
            }
        }

        private bool InitNeeded
        {
            get
            {
                lock (_locker)
                {
                    return _initNeeded;
                }
            }
            set
            {
                lock (_locker)
                {
                    _initNeeded = value;
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public EmailValidation() : this(string.Empty, string.Empty)
        {
           
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userName">user name</param>
        /// <param name="licenseKey">license key</param>
        public EmailValidation(string userName, string licenseKey)
        {
            // The license check runs before Initialize, so a rejected license throws before any
            // options or defaults are set up.
            CheckLicense(userName, licenseKey);
            Initialize();
        }

        /// <summary>
        /// Resets run-state flags and counters, turns ConnectionChecking on, and builds the default
        /// and no-connect option lists; LoadNoConnectOptions appends, so this runs once per
        /// constructed instance.
        /// </summary>
        private void Initialize()
        {
            InitNeeded = true;
            Complete = true;
            TotalEmailsToProcess = 0;
            EmailsProcessed = 0;
            ConnectionChecking = true;
            LoadDefaultOptions();
            LoadNoConnectOptions();    
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="trialExtensionCode">Trial extension code</param>
        public EmailValidation(string trialExtensionCode)
        {
            // Product key is MAIL-V plus the assembly major version, e.g. MAIL-V3 for any 3.x
            // build.
            string productKey = "MAIL-V" + AssemblyVersion;
            string frameworkName = ".NET Email Validation";

            string otherLinks = "www.vendor.example";
            LicensingLibrary license = new LicensingLibrary(productKey, frameworkName, otherLinks, string.Empty, string.Empty);

            // The extension must succeed before the normal check; on failure the licensing
            // library's AdditionalInfo becomes the exception message.
            bool extended = license.ExtendTrial(trialExtensionCode);

            if (!extended)
            {
                throw new Exception(license.AdditionalInfo);
            }

            // Empty credentials take the trial path in CheckLicense, so an extended trial still
            // gets the 100-validation cap while the trial is valid.
            CheckLicense(string.Empty, string.Empty);
            Initialize();
        }

        /// <summary>
        /// Throws when the license check fails and otherwise returns true; an empty or 'Trial' user
        /// name with a still-valid trial sets the 100-validation cap, while any other user keeps
        /// the unlimited default.
        /// </summary>
        private bool CheckLicense(string userName, string licenseKey)
        {
            string productKey = "MAIL-V" + AssemblyVersion;
            string frameworkName = ".NET Email Validation";
            string otherLinks = "www.vendor.example";
            LicensingLibrary license = new LicensingLibrary(productKey, frameworkName, otherLinks, userName, licenseKey);

            if (!license.CheckLicense())
                throw new Exception(license.AdditionalInfo);

            if (string.IsNullOrEmpty(userName) || userName == "Trial")
            {
                if (license.TrialValid())
                {
                    _maxSessionEmails = 100;
                }
            }

            return true;
        }

        #endregion       

        #region Public Methods

        private static string AssemblyVersion
        {
            get
            {
                // Only the major version number is used, so every build sharing a major version
                // shares one product key.
                return typeof(EmailValidation).GetTypeInfo().Assembly.GetName().Version.Major.ToString();
            }
        }
        
        #region Single Email Validation API

        /// <summary>
        /// Validate a singe email address
        /// </summary>
        /// <param name="emailAddress">email to validate</param>
        /// <returns>Result object with ValidStatus</returns>        
        [ReferenceSinglePage]
        public Result ValidEmail(string emailAddress)
        {
            return ValidEmail(string.Empty, emailAddress, DefaultOptions);
        }

        /// <summary>
        /// Validate a singe email address
        /// </summary>
        /// <param name="contactId">unique identifier of the email address (email as unique identifier is valid)</param>
        /// <param name="emailAddress">email address</param>
        /// <returns>Result object with ValidStatus</returns>        
        [ReferenceSinglePage]
        public Result ValidEmail(string contactId, string emailAddress)
        {
            return ValidEmail(contactId, emailAddress, DefaultOptions);
        }
        
        /// <summary>
        /// Validate a singe email address
        /// </summary>
        /// <param name="emailAddress">email to validate</param>
        /// <param name="options">ValidationOptions</param>
        /// <returns>Result object with ValidStatus</returns>
        [ReferenceSinglePage]
        public Result ValidEmail(string emailAddress, List<ValidationOptions> options)
        {
            if (options == null)
                throw new System.ArgumentNullException("options");

            return ValidEmail(string.Empty, emailAddress, options);
        }

        /// <summary>
        /// Validate a singe email address
        /// </summary>
        /// <param name="contactId">unique identifier of the email address (email as unique identifier is valid)</param>
        /// <param name="emailAddress">email address</param>
        /// <param name="options">ValidationOptions</param>
        /// <returns>Result object with ValidStatus</returns>
        [ReferenceSinglePage]
        public Result ValidEmail(string contactId, string emailAddress, List<ValidationOptions> options)
        {
            // Unlike the list methods, an empty options list is still processed here; every check
            // then logs Not Enabled and the address passes.
            if (options == null)
                throw new System.ArgumentNullException("options");

            Setup();

            // TestConnection may remove network options from this same list; a non-empty message
            // means a probe failed for the first time on this instance.
            string messages = TestConnection(options);

            if (messages.Length > 0)
            {
                // With IgnoreConnectivityErrors a probe failure returns a valid result marked
                // ExceptionOccurred without running any check, offline ones included.
                if (options.Contains(ValidationOptions.IgnoreConnectivityErrors))
                {
                    Result rr = new Result();
                    rr.ContactId = contactId;
                    rr.EmailAddress = emailAddress;
                    rr.Options = options;
                    rr.IsValid = true;
                    rr.StartTime = DateTime.Now;
                    rr.Status = ValidationStatus.ExceptionOccurred;
                    rr.SbLog.Append(Environment.NewLine);
                    rr.SbLog.Append("Connection error occurred, assuming valid");
                    rr.SbLog.Append(Environment.NewLine);
                    return rr;
                }
                else
                {
                    throw new Exception(messages);
                }
            }

            // ProcessEmail runs on the calling thread here, so ThreadProc is not involved and
            // ProgressEvent is not raised for single synchronous calls.
            TotalEmailsToProcess = 1;
            return ProcessEmail(contactId, emailAddress, options);
        }

        #endregion        
       
        #region Multiple Email Validation API

        /// <summary>
        /// This helps with Windows services that need a synchronous method even though the validation runs asynchronously
        /// </summary>
        /// <param name="contactIdAndEmail">ContactId and email address to validate</param>
        /// <param name="options">list of validation options</param>
        /// <returns>List of returned validation results</returns>
        [ReferenceMultiplePage]
        public List<Result> ValidateList(Dictionary<string, string> contactIdAndEmail, List<ValidationOptions> options)
        {
            // An empty dictionary or empty option list returns an empty result list before Setup,
            // leaving the run state untouched.
            if (contactIdAndEmail == null)
                throw new System.ArgumentNullException("contactIdAndEmail");

            if (options == null)
                throw new System.ArgumentNullException("options");

            if (contactIdAndEmail.Count == 0 || options.Count == 0)
                return new List<Result>();

            Setup();

            // Any probe message throws here; IgnoreConnectivityErrors is not consulted on list
            // calls.
            string messages = TestConnection(options);

            if (!string.IsNullOrEmpty(messages))
            {
                throw new System.Exception(messages);
            }

            // A fresh list per call; ProcessEmail adds to it from pool threads under the list's
            // own lock.
            _syncList = new List<Result>();
            QueueContactIdListDelegate myDelegate = QueueList;
            // Invoke blocks until every address has been handed to the pool or a cancel stops the
            // producer; workers may still be running when it returns.
            myDelegate.Invoke(contactIdAndEmail, options);

            // A cancel also ends this loop, because after a cancel no worker may be left to clear
            // IsBusy.
            while (IsBusy && !Cancel)
            {
                // Polls every 100 ms; the worker whose result brings EmailsProcessed up to
                // TotalEmailsToProcess clears IsBusy.
                System.Threading.Thread.Sleep(100);
            }
          
            // After a cancel this can return a partial list.
            return _syncList;
        }

        /// <summary>
        /// This helps with Windows services that need a synchronous method even though the validation runs asynchronously
        /// </summary>
        /// <param name="emailAddresses">Email addresses to validate</param>
        /// <param name="options">list of validation options</param>
        /// <returns>List of returned validation results</returns>
        [ReferenceMultiplePage]
        public List<Result> ValidateList(List<string> emailAddresses, List<ValidationOptions> options)
        {
            if (emailAddresses == null)
                throw new System.ArgumentNullException("emailAddresses");

            if (options == null)
                throw new System.ArgumentNullException("options");

            if (emailAddresses.Count == 0 || options.Count == 0)
                return new List<Result>();

            Setup();

            string messages = TestConnection(options);

            if (!string.IsNullOrEmpty(messages))
            {
                throw new System.Exception(messages);
            }

            _syncList = new List<Result>();
            QueueListDelegate myDelegate = QueueList;
            // Plain addresses get an empty contact id when QueueList builds each carrier Result.
            myDelegate.Invoke(emailAddresses, options);

            // Same 100 ms poll as the dictionary overload, ended by completion or cancel.
            while (IsBusy && !Cancel)
            {
                System.Threading.Thread.Sleep(100);
            }
         
            return _syncList;
        }

        /// <summary>
        /// This helps with Windows services that need a synchronous method even though the validation runs asynchronously
        /// </summary>
        /// <param name="emailAddresses">Email addresses to validate with default options</param>        
        /// <returns>List of returned validation results</returns>
        [ReferenceMultiplePage]
        public List<Result> ValidateList(List<string> emailAddresses)
        {
            return ValidateList(emailAddresses, DefaultOptions);
        }

        /// <summary>
        /// Validate a list of email addresses asynchronously. 
        /// You will need to use the event ResponseReceivedEvent to get the results
        /// </summary>
        /// <param name="emailAddresses">email addresses to validate</param>
        [ReferenceMultiplePage]
        public void ValidateListAsync(List<string> emailAddresses)
        {
            ValidateListAsync(emailAddresses, DefaultOptions);
        }

        /// <summary>
        /// Validate a list of email addresses asynchronously. 
        /// You will need to use the event ResponseReceivedEvent to get the results
        /// </summary>
        /// <param name="emailAddresses">email addresses to validate</param>
        /// <param name="options">list of validation options</param>
        [ReferenceMultiplePage]
        public void ValidateListAsync(List<string> emailAddresses, List<ValidationOptions> options)
        {
            if (emailAddresses == null)
                throw new System.ArgumentNullException("emailAddresses");

            if (options == null)
                throw new System.ArgumentNullException("options");

            // Empty input returns without Setup, so no event is raised and IsBusy keeps its
            // previous value.
            if (emailAddresses.Count == 0 || options.Count == 0)
                return;
            
            Setup();
           
            string messages = TestConnection(options);

            if (!string.IsNullOrEmpty(messages))
            {
                throw new System.Exception(messages);
            }

            // A null _syncList makes ProcessEmail report only through ResponseReceivedEvent, so
            // handlers must be attached before this call to see every result.
            _syncList = null;
            QueueListDelegate myDelegate = QueueList;
            // The producer runs on the caller's thread, so this returns only after the last
            // address has been handed to the pool or a cancel is seen; with large lists that
            // includes the back-pressure pauses, while validation continues in the background.
            myDelegate.Invoke(emailAddresses, options);
        }

        /// <summary>
        /// Validate a list of email addresses asynchronously.  You will need to use the event ResponseReceivedEvent to get the results
        /// </summary>
        /// <param name="contactIdAndEmail">unique id identifying the email (email address is valid unique identifier as well)</param>
        /// <param name="options">list of validation options</param>
        [ReferenceMultiplePage]
        public void ValidateListAsync(Dictionary<string, string> contactIdAndEmail, List<ValidationOptions> options)
        {
            if (contactIdAndEmail == null)
                throw new System.ArgumentNullException("contactIdAndEmail");

            if (options == null)
                throw new System.ArgumentNullException("options");

            if (contactIdAndEmail.Count == 0 || options.Count == 0)
                return;
            
            Setup();

            string messages = TestConnection(options);

            if (!string.IsNullOrEmpty(messages))
            {
                throw new System.Exception(messages);
            }

            _syncList = null;
            QueueContactIdListDelegate myDelegate = QueueList;
            // Same caller-thread producer as the list overload; dictionary keys become contact ids
            // and values the addresses.
            myDelegate.Invoke(contactIdAndEmail, options);
        }

        #endregion

        #region Single Email Validation API Async

        /// <summary>
        /// Validate an email asynchronously
        /// </summary>
        /// <param name="emailAddress">email address</param>
        [ReferenceMultiplePage]
        public void ValidEmailAsync(string emailAddress)
        {
            ValidEmailAsync(string.Empty, emailAddress, DefaultOptions);
        }

        /// <summary>
        /// Validate an email asynchronously
        /// </summary>
        /// <param name="contactId">unique identifier of email address, email address is also valid</param>
        /// <param name="emailAddress">email address</param>
        [ReferenceMultiplePage]
        public void ValidEmailAsync(string contactId, string emailAddress)
        {
            ValidEmailAsync(contactId, emailAddress, DefaultOptions);
        }

        /// <summary>
        /// Validate an email asynchronously
        /// </summary>
        /// <param name="contactId">unique identifier of email address, email address is also valid</param>
        /// <param name="emailAddress">email address</param>
        /// <param name="options">list of validation options</param>
        [ReferenceMultiplePage]
        public void ValidEmailAsync(string contactId, string emailAddress, List<ValidationOptions> options)
        {
            if (options == null)
                throw new System.ArgumentNullException("options");

            // Setup runs only after a cancel or once the previous run has finished, so calls made
            // while work is pending add to the current totals; e.g. three calls before any
            // completes give TotalEmailsToProcess 3, and IsBusy clears when all three are done.
            if (Cancel || EmailsProcessed >= TotalEmailsToProcess)
                Setup();

            string messages = TestConnection(options);

            if (!string.IsNullOrEmpty(messages))
            {
                throw new System.Exception(messages);
            }

            _syncList = null;
            ProcessEmailAsync(contactId, emailAddress, options);
        }

        #endregion

        /// <summary>
        /// Test to see the best connection level. Some validation options are disabled based on connection level
        /// </summary>
        /// <returns>A list of the best available options</returns>
        [ReferenceMultiplePage]
        public List<ValidationOptions> BestConnectionOptions()
        {
            // A fresh default list each call, so the probes strip options from this copy rather
            // than from DefaultOptions.
            List<ValidationOptions> options = GetDefaultOptions();

            lock (_bestConnectionMessage)
            {
                // Only the first failing probe on an instance produces a message; later calls
                // return the trimmed list with an empty message because the probe results are
                // cached.
                _bestConnectionMessage = TestConnection(options);

                if (_bestConnectionMessage.Length > 0)
                    _bestConnectionMessage = string.Format("Some Options disabled due to bad connection:{0}{1}", Environment.NewLine, _bestConnectionMessage);
            }

            return options;

        }

        /// <summary>
        /// Enables logging to the console. During development, it is helpful to use Debug Views to watch the logging using DebugViewPP.exe
        /// </summary> 
        /// <returns>True if Logging is successful, False if failure</returns>
        [ReferenceSinglePage]
        public bool EnableLogging()
        {
            try
            {
                // Logger is used through static members, so enabling or disabling logging affects
                // every instance in the process.
                Logger.LogConsole = true;
                Logger.Log("Starting to log to console " + DateTime.Now.ToString());
                return true;
            }
            catch (Exception)
            {
                // If the first console write throws, console logging is switched back off and
                // false is returned.
                Logger.LogConsole = false;
                return false;
            }
        }

        /// <summary>
        /// Start logging to disk, set the path and enable logging
        /// </summary>
        /// <remarks>This fails silently</remarks>
        /// <param name="filePath">Where to store the log</param>
        /// <returns>True if Logging is successful, False if failure</returns>
        [ReferenceSinglePage]
        public bool EnableLogging(string filePath)
        {
            try
            {
                // The path is assigned before the flag, so the first write below already targets
                // the given file.
                Logger.FilePath = filePath;
                Logger.LogFile = true;
                Logger.Log("Starting to log to file " + DateTime.Now.ToString());
                return true;
            }
            catch (Exception)
            {
                Logger.LogFile = false;
                // A failed first write turns file logging back off, leaving the earlier path
                // assigned.
                return false;
            }
        }

        /// <summary>
        /// Start logging to memory, set the stream and enable logging
        /// </summary>
        /// <param name="memStream">MemoryStream to write to</param>
        /// <returns>True if Logging is successful, False if failure</returns>
        public bool EnableLogging(ref MemoryStream memStream)
        {
            try
            {
                Logger.LogMemory = true;
                // Assigning the stream and resetting the offset together makes the log start at
                // the beginning of the stream passed in.
                Logger.MemStream = memStream;
                Logger.LogMemoryOffset = 0;
                Logger.Log("Starting to log to memory. " + DateTime.Now.ToString());
                return true;
            }
            catch (Exception)
            {
                Logger.LogMemory = false;
                return false;
            }
        }

        /// <summary>
        /// Delete the log file
        /// </summary>
        /// <param name="filePath">The path to the file</param>
        /// <returns>True if file is deleted, False on failure</returns>
        [ReferenceSinglePage]
        public bool ClearLog(string filePath)
        {
            try
            {
                // File.Delete does not throw for a missing file in an existing directory, so true
                // also covers a log that was never created; bad paths or access errors return
                // false.
                File.Delete(filePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the log in memory
        /// </summary>
        /// <param name="memStream">Stream to clear</param>
        /// <returns>True on success, False on failure</returns>        
        public bool ClearLog(ref MemoryStream memStream)
        {
            try
            {
                // Replaces the caller's variable with a new empty stream instead of truncating the
                // old one, and points Logger at it; the old stream is left to the caller.
                memStream = new System.IO.MemoryStream();
                Logger.MemStream = memStream;
                Logger.LogMemoryOffset = 0;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Disables all logging
        /// </summary>
        /// <returns>This always returns true</returns>
        [ReferenceSinglePage]
        public bool DisableLogging()
        {
            // Turns off every sink, custom logging included.
            Logger.LogFile = false;
            Logger.LogMemory = false;
            Logger.LogConsole = false;
            Logger.LogCustom = false;
            return true;
        }

        #endregion

        #region Private Methods

        private void LoadTopLevelDomains()
        {
            // Runs only while the list is empty, including after an empty list is assigned through
            // TopLevelDomains, and fills it from the embedded resource under the list's own lock.
            lock (_topLevelDomains)
            {
                if (_topLevelDomains.Count == 0)
                {
                    char[] delimiters = new char[] {'\r', '\n'};
                    // Splitting on both CR and LF with empty entries removed handles either
                    // line-ending style; lines that become empty after trimming are skipped below.
                    var lines = Resources.TopLevelDomains.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        if (!string.IsNullOrEmpty(val) && !_topLevelDomains.Contains(val))
                        {
                            _topLevelDomains.Add(val);
                        }
                    }
                }
            }
        }

        private void LoadTypoList()
        {
            // Entry shape decides the match: '@example.com' becomes a DomainName entry, 'name@' a
            // UserName entry and anything else a whole-address Email entry; FindInList strips the
            // @ before comparing domains and users.
            lock (_typoList)
            {
                if (_typoList.Count == 0)
                {
                    char[] delimiters = new char[] { '\r', '\n' };
                    var lines = Resources.Typos_Sorted.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        // Keys are lowercased and trimmed first, so lines differing only in case
                        // or spacing keep the first line's entry.
                        if (!string.IsNullOrEmpty(val) && !_typoList.ContainsKey(val))
                        {
                            if (val.StartsWith("@"))
                            {
                                _typoList.Add(val, CompareMethod.DomainName);
                            }
                            else if (val.EndsWith("@"))
                            {
                                _typoList.Add(val, CompareMethod.UserName);
                            }
                            else
                            {
                                _typoList.Add(val, CompareMethod.Email);
                            }
                        }
                    }
                }
            }
        }

        private void LoadFakeList()
        {
            // Same line format and classification as the typo list.
            lock (_fakeList)
            {
                if (_fakeList.Count == 0)
                {
                    char[] delimiters = new char[] { '\r', '\n' };
                    var lines = Resources.FakeAddresses_Sorted.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        if (!string.IsNullOrEmpty(val) && !_fakeList.ContainsKey(val))
                        {
                            if (val.StartsWith("@"))
                            {
                                _fakeList.Add(val, CompareMethod.DomainName);
                            }
                            else if (val.EndsWith("@"))
                            {
                                _fakeList.Add(val, CompareMethod.UserName);
                            }
                            else
                            {
                                _fakeList.Add(val, CompareMethod.Email);
                            }
                        }
                    }
                }
            }
        }

        private void LoadNotFakeList()
        {
            // Entries here take precedence over every fake heuristic in FakeEmailPatternChecker;
            // same line format as the fake list.
            lock (_notFakeList)
            {
                if (_notFakeList.Count == 0)
                {
                    char[] delimiters = new char[] { '\r', '\n' };
                    var lines = Resources.Not_Fake.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        if (!string.IsNullOrEmpty(val) && !_notFakeList.ContainsKey(val))
                        {
                            if (val.StartsWith("@"))
                            {
                                _notFakeList.Add(val, CompareMethod.DomainName);
                            }
                            else if (val.EndsWith("@"))
                            {
                                _notFakeList.Add(val, CompareMethod.UserName);
                            }
                            else
                            {
                                _notFakeList.Add(val, CompareMethod.Email);
                            }
                        }
                    }
                }
            }
        }

        private void LoadFreeEmailList()
        {
            // Every line is stored as a domain, so an entry matches only the exact domain, with
            // any @ stripped by FindInList.
            lock (_freeEmailList)
            {
                if (_freeEmailList.Count == 0)
                {
                    char[] delimiters = new char[] { '\r', '\n' };
                    var lines = Resources.FreeEmail_Sorted.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        if (!string.IsNullOrEmpty(val) && !_freeEmailList.ContainsKey(val))
                        {
                            _freeEmailList.Add(val, CompareMethod.DomainName);                        
                        }
                    }
                }
            }
        }
      
        private void LoadDisposableList()
        {
            // Loaded like the free-mail list: each line is a domain compared exactly.
            lock (_disposableList)
            {
                if (_disposableList.Count == 0)
                {
                    char[] delimiters = new char[] { '\r', '\n' };
                    var lines = Resources.DEA_Sorted.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        if (!string.IsNullOrEmpty(val) && !_disposableList.ContainsKey(val))
                        {
                            _disposableList.Add(val, CompareMethod.DomainName);
                        }
                    }
                }
            }
        }

        private void LoadCurseWords()
        {
            // Words are stored as ContainsWord, so FindInList matches them only as whole
            // space-delimited tokens of the address's sentence form.
            lock (_curseWordsList)
            {
                if (_curseWordsList.Count == 0)
                {
                    char[] delimiters = new char[] { '\r', '\n' };
                    var lines = Resources.CurseWords_Sorted.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        if (!string.IsNullOrEmpty(val) && !_curseWordsList.ContainsKey(val))
                        {
                            _curseWordsList.Add(val, CompareMethod.ContainsWord);                        
                        }
                    }
                }
            }
        }

        private void LoadQuotaList()
        {
            // Reply keywords for CheckQuotaListing, stored without @ handling because they are
            // matched as words in server replies.
            lock (_quotaKeywordList)
            {
                if (_quotaKeywordList.Count == 0)
                {
                    char[] delimiters = new char[] { '\r', '\n' };
                    var lines = Resources.MailboxQuota_Sorted.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        if (!string.IsNullOrEmpty(val) && !_quotaKeywordList.ContainsKey(val))
                        {
                            _quotaKeywordList.Add(val, CompareMethod.ContainsWord);
                        }
                    }
                }
            }
        }

        private void LoadGreyList()
        {
            // Grey-listing keywords, loaded and matched the same way as the quota list.
            lock (_greyKeywordList)
            {
                if (_greyKeywordList.Count == 0)
                {
                    char[] delimiters = new char[] { '\r', '\n' };
                    var lines = Resources.Greylisting_Sorted.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        if (!string.IsNullOrEmpty(val) && !_greyKeywordList.ContainsKey(val))
                        {
                            _greyKeywordList.Add(val, CompareMethod.ContainsWord);
                        }
                    }
                }
            }
        }

        private void LoadBlockList()
        {
            // Blocking keywords, loaded the same way; CheckBlock consults them only after its okay
            // phrases and the IP test.
            lock (_blockKeywordList)
            {
                if (_blockKeywordList.Count == 0)
                {
                    char[] delimiters = new char[] { '\r', '\n' };
                    var lines = Resources.Blocking_Sorted.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var item in lines)
                    {
                        string val = item.ToLower().Trim();

                        if (!string.IsNullOrEmpty(val) && !_blockKeywordList.ContainsKey(val))
                        {
                            _blockKeywordList.Add(val, CompareMethod.ContainsWord);
                        }

                    }
                }
            }
        }

        private void LoadNoConnectOptions()
        {
		   // Nine offline options appended to the existing list, so repeated calls would add
		   // duplicates.
		   _noConnectOptions.Add(ValidationOptions.BasicSyntax);
           _noConnectOptions.Add(ValidationOptions.BlackList);
           _noConnectOptions.Add(ValidationOptions.FakeEmailPatternMatcher);
           _noConnectOptions.Add(ValidationOptions.DisallowCurseWords);
           _noConnectOptions.Add(ValidationOptions.DisallowDisposableEmail);
           _noConnectOptions.Add(ValidationOptions.KnownDomainEnding);
           _noConnectOptions.Add(ValidationOptions.NotBlank);
           _noConnectOptions.Add(ValidationOptions.WhiteList);
           _noConnectOptions.Add(ValidationOptions.TypoChecking);
        }

        private void LoadDefaultOptions()
        {
            // Also resets the SMTP port to 25 and the per-command timeout to 30,000 ms; these
            // defaults are applied only at construction.
            _defaultOptions = GetDefaultOptions();
            SmtpPort = 25;
            SmtpTimeout = 30000;                
        }

        private List<ValidationOptions> GetDefaultOptions()
        {
            // Returns a new list on every call with thirteen options: the nine offline ones plus
            // MailboxExists, MailServerExists, SmtpConnect and FailOnQuotaExceeded;
            // DisallowFreeEmail, PublicWebsite and IgnoreConnectivityErrors are left off.
            return new List<ValidationOptions>() {ValidationOptions.BasicSyntax, ValidationOptions.BlackList, ValidationOptions.FakeEmailPatternMatcher,
			ValidationOptions.DisallowCurseWords, ValidationOptions.DisallowDisposableEmail, ValidationOptions.KnownDomainEnding, ValidationOptions.MailboxExists,
			ValidationOptions.MailServerExists, ValidationOptions.NotBlank, ValidationOptions.SmtpConnect, ValidationOptions.WhiteList, ValidationOptions.FailOnQuotaExceeded, ValidationOptions.TypoChecking};
        }

        /// <summary>
        /// Producer loop: enqueues every entry, then repeatedly dequeues one, wraps it in a carrier
        /// Result and hands it to ThreadProc on the thread pool, pausing while too many are
        /// outstanding; it returns when the queue is empty or Cancel is set, without waiting for
        /// workers.
        /// </summary>
        internal void QueueList(Dictionary<string, string> contactIdAndEmail, List<ValidationOptions> options)
        {
            // True means dispatch freely; it turns false once 100 are outstanding and back to true
            // after workers bring the count below 50.
            bool waitForClearance = true;
            int maxResultCount = MaxThreads * 100;
            int minResultCount = MaxThreads * 50;

            lock (_locker)
            {
                foreach (KeyValuePair<string, string> key in contactIdAndEmail)
                {
                    _contactIdAndEmails.Enqueue(key);
                }
            }

            // This total is what ThreadProc compares EmailsProcessed against to end the run.
            TotalEmailsToProcess = _contactIdAndEmails.Count;

            while (true)
            {
                if (Cancel)
                {
                    // Items already handed to the pool are dropped by ThreadProc after a cancel,
                    // apart from the first one to notice it.
                    return;
                }

                while ((waitForClearance == false && Cancel == false) && QueueCount >= minResultCount)
                {
                    // Example with 250 addresses: dispatching the 100th outstanding item clears
                    // the flag, so this sleeps in 10 ms steps until finished workers bring
                    // QueueCount below 50, after which dispatch resumes until 100 are outstanding
                    // again.
                    System.Threading.Thread.Sleep(10);
                }

                if (waitForClearance == false && QueueCount < minResultCount)
                {
                    waitForClearance = true;
                }

                Result rr = new Result();

                lock (_locker)
                {
                    // The empty test and the dequeue share one lock, so no other thread can empty
                    // the queue between them.
                    if (_contactIdAndEmails.Count == 0)
                        break; // all done with the queue

                    KeyValuePair<string, string> email = _contactIdAndEmails.Dequeue();
                    rr.EmailAddress = email.Value;
                    rr.ContactId = email.Key;

                }

                rr.Options = options;

                lock (_locker)
                {
                    // Incremented under the same lock as the threshold test, so the test sees the
                    // count including this item.
                    _queueCount = _queueCount + 1;

                    if (_queueCount >= maxResultCount)
                        waitForClearance = false;
                }

                // The carrier holds address, contact id and options; ProcessEmail builds its own
                // Result from these values.
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ThreadProc), rr);
            }
        }

        internal void QueueList(List<string> emailAddresses, List<ValidationOptions> options)
        {
            // Same producer as the dictionary overload, over plain addresses.
            bool waitForClearance = true;
            int maxResultCount = MaxThreads * 100;
            int minResultCount = MaxThreads * 50;

            lock (_locker)
            {
                foreach (string key in emailAddresses)
                {
                    _emailAddresses.Enqueue(key);
                }
            }

            TotalEmailsToProcess = _emailAddresses.Count;

            while (true)
            {
                if (Cancel)
                {
                    return;
                }

                while ((waitForClearance == false && Cancel == false) && QueueCount >= minResultCount)
                {
                    System.Threading.Thread.Sleep(10);
                }

                if (waitForClearance == false && QueueCount < minResultCount)
                {
                    waitForClearance = true;
                }

                Result rr = new Result();

                lock (_locker)
                {
                    if (_emailAddresses.Count == 0)
                        break; // all done with the queue

                    rr.EmailAddress = _emailAddresses.Dequeue();
                }

                rr.Options = options;
                // An empty contact id makes ProcessEmail leave out the ContactId log line.
                rr.ContactId = string.Empty;

                lock (_locker)
                {
                    _queueCount = _queueCount + 1;

                    if (_queueCount >= maxResultCount)
                        waitForClearance = false;
                }

                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ThreadProc), rr);
            }
        }

        internal string GetUnresponsiveMessage(string domain)
        {
            // Returns the first reply recorded for the domain, or empty when none; the blocked and
            // grey lookups follow the same pattern.
            lock (_unresponsiveServers)
            {
                if (_unresponsiveServers.ContainsKey(domain))
                    return _unresponsiveServers[domain];

                return string.Empty;
            }
        }

        internal string GetBlockedMessage(string domain)
        {
            lock (_blockedServers)
            {
                if (_blockedServers.ContainsKey(domain))
                    return _blockedServers[domain];

                return string.Empty;
            }
        }

        internal bool ContainsUnresponsiveServer(string domain)
        {
            lock (_unresponsiveServers)
            {
                return _unresponsiveServers.ContainsKey(domain);
            }
        }

        internal bool ContainsBlockedServer(string domain)
        {
            lock (_blockedServers)
            {
                return _blockedServers.ContainsKey(domain);
            }
        }

        internal void AddUnresponsiveServer(string domain, string response)
        {
            // First reply wins: later adds for the same domain are ignored, so the stored message
            // stays the earliest one; the blocked and grey adds behave alike.
            lock (_unresponsiveServers)
            {
                if (!_unresponsiveServers.ContainsKey(domain))
                {
                    _unresponsiveServers.Add(domain, response);
                }
            }
        }
        
        internal void AddBlockedServer(string domain, string response)
        {
            lock (_blockedServers)
            {
                if (!_blockedServers.ContainsKey(domain))
                {
                    _blockedServers.Add(domain, response);
                }
            }
        }

        internal void AddGreyServer(string domain, string response)
        {
            lock (_greyServers)
            {
                if (!_greyServers.ContainsKey(domain))
                {
                    _greyServers.Add(domain, response);
                }
            }
        }

        internal void SetPreferredServer(string domain, string server)
        {
            // Only updates a domain already cached by ValidMailServer, which leaves the preferred
            // server empty when several MX records exist; a later cache hit copies this value into
            // Result.MailServer.
            lock (_mxCache)
            {
                if (_mxCache.ContainsKey(domain))
                {
                    _mxCache[domain].PreferredMxRecord = server;
                }
            }
        }

        internal bool ContainsGreyServer(string domain)
        {
            lock (_greyServers)
            {
                return _greyServers.ContainsKey(domain);
            }
        }

        internal string GetGreyMessage(string domain)
        {
            lock (_greyServers)
            {
                if (_greyServers.ContainsKey(domain))
                    return _greyServers[domain];

                return string.Empty;
            }


        }

        internal bool DomainInProgress(string domain)
        {
            // Each in-progress helper locks the list for one call only, so a check followed by an
            // add are two separate steps.
            lock (_domainsInProgress)
            {
                return _domainsInProgress.Contains(domain);
            }
        }

        internal void AddDomainInProgress(string domain)
        {
            lock (_domainsInProgress)
            {
                if (!_domainsInProgress.Contains(domain))
                {
                    _domainsInProgress.Add(domain);
                }
            }
        }

        internal void RemoveDomainInProgress(string domain)
        {
            lock (_domainsInProgress)
            {
                if (_domainsInProgress.Contains(domain))
                {
                    _domainsInProgress.Remove(domain);
                }
            }
        }

        internal bool CheckQuotaListing(string response)
        {
            // Loads keywords if needed, reduces the reply to its sentence form and returns true on
            // the first keyword found as a whole space-padded word; for a key 'full', ' full '
            // matches but ' fully ' does not.
            LoadQuotaList();
            string sentence = response.LowerAlphaNumericSentence();

            foreach (string val in _quotaKeywordList.Keys)
            {
                string item = string.Format(" {0} ", val);
                
                if (sentence.Contains(item))
                {
                    return true;                    
                }
            }

            return false;
        }

        internal bool CheckGreyListing(string response)
        {
            // Same matching as CheckQuotaListing, against the grey-listing keywords.
            LoadGreyList();
            string sentence = response.LowerAlphaNumericSentence();

            foreach (string val in _greyKeywordList.Keys)
            {
                string item = string.Format(" {0} ", val);
                
                if (sentence.Contains(item))
                {
                    return true;                    
                }
            }

            return false;
        }

        internal bool CheckBlock(string response)
        {
            // Phrases reporting an unknown mailbox take priority and return false; otherwise any
            // IPv4-looking text in the raw reply or any blocking keyword counts as a block.
            LoadBlockList();
            string sentence = response.LowerAlphaNumericSentence();

            // These phrases are matched without space padding, so they may appear anywhere in the
            // sentence form, including inside longer text.
            string[] okay = new string[]
                                {"user unknown", "recipient unknown",
                                 "mailbox unavailable", "not a valid mailbox",
                                 "no mailbox", "user not found", "invalid recipient",
                                 "5.1.1", "5.2.1", "addressee unknown"};

            foreach (string okayResponse in okay)
            {
                if (sentence.Contains(okayResponse))
                {
                    return false;
                }
            }

            // The IP test runs on the raw reply rather than the sentence form.
            if (_regexIPAddressContain.IsMatch(response))
            {                
                return true;
            }

            foreach (string val in _blockKeywordList.Keys)
            {
                string item = string.Format(" {0} ", val);

                if (sentence.Contains(item))
                {
                    return true;
                }
            }

            return false;
        }

        private void ProcessEmailAsync(string contactId, string emailAddress, List<ValidationOptions> options)
        {
            // Counts the item in both queue and total under one lock before queuing, so
            // ThreadProc's completion test includes it even if an earlier item finishes first.
            Result rr = new Result();
            rr.EmailAddress = emailAddress;
            rr.Options = options;
            rr.ContactId = contactId;

            lock (_locker)
            {
                _queueCount = _queueCount + 1;
                _totalEmailsToProcess = _totalEmailsToProcess + 1;
            }

            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.ThreadProc), rr);
        }

        /// <summary>
        /// Order: the trial cap, then the white list, then the blank-allowed case, otherwise the
        /// offline checks followed by the network checks; each of the first three ends validation
        /// with the address accepted.
        /// </summary>
        private Result ProcessEmail(string contactId, string emailAddress, List<ValidationOptions> options)
        {
            Result result = new Result();
            result.ContactId = contactId;
            result.EmailAddress = emailAddress;
            result.Options = options;
            // Starts valid; the catch below also forces it valid, so an exception inside the
            // checks never rejects an address.
            result.IsValid = true;
            result.StartTime = DateTime.Now;

            bool isValid = true;
            // Set just before the event is raised, so an exception from the handler or from
            // logging afterwards is recorded in the result without reporting it a second time.
            bool reported = false;

            try
            {
                result.SbLog.Append(emailAddress);
                result.SbLog.Append(" validation.");
                result.SbLog.Append(" Start Time: ");
                result.SbLog.Append(DateTimeExtensions.ToLongTimeString(DateTime.Now));
                result.SbLog.Append(Environment.NewLine);

                if (!string.IsNullOrEmpty(result.ContactId))
                {
                    result.SbLog.Append("ContactId: ");
                    result.SbLog.Append(result.ContactId);
                    result.SbLog.Append(Environment.NewLine);
                }

                if (CheckMaximumEmailsValidated(result))
                {
                    // A capped trial result counts as valid with status MaximumEmailsValidated,
                    // and its EmailAddress has been replaced by the purchase message.
                    isValid = true;
                    result.SbLog.Append("Maximum number of emails validated for trial. No validation performed.");
                    result.SbLog.Append(Environment.NewLine);
                }
                else if (CheckWhiteListed(result))
                {
                    // A white-list hit skips every other check, including the blank and syntax
                    // checks.
                    isValid = true;
                    result.SbLog.Append("Email address white listed, no further validation.");
                    result.SbLog.Append(Environment.NewLine);
                }
                else if (string.IsNullOrEmpty(result.EmailAddress) && !result.Options.Contains(ValidationOptions.NotBlank))
                {                    
                    // Only a null or empty address qualifies; a whitespace-only address goes on to
                    // the checks below.
                    isValid = true;
                    result.SbLog.Append("Email address is blank and it is not required.");
                    result.SbLog.Append(Environment.NewLine);
                }
                else
                {

                    // The && chain stops at the first failing check, which has already set Status;
                    // the checks after it log nothing. With NotBlank on, CheckBlank lowercases the
                    // address that the later list comparisons use, so it has to stay first.
                    isValid = CheckBlank(result) &&
                              ValidSyntax(result) &&
                              ValidDomainEnding(result) &&
                              CheckCurseWords(result) &&
                              CheckDisposable(result) &&
                              CheckFreeEmail(result) &&
                              CheckTypos(result) &&
                              FakeEmailPatternChecker(result) &&
                              CheckBlackListed(result);

                    // The network checks run for their log lines and status, but their verdicts
                    // are dropped and any exception they throw is swallowed; isValid stays the
                    // offline result.
                    if (options.Contains(ValidationOptions.IgnoreConnectivityErrors))
                    {
                        try
                        {
                            ValidDomain(result);
                            ValidMailServer(result);
                            ValidSmtpCheck(result);
                        }
                        catch
                        {
                            
                        }
                    }
                    else
                    {
                        // Network checks run only if the offline checks passed, and stop at the
                        // first failure.
                        isValid = isValid && ValidDomain(result) &&
                              ValidMailServer(result) &&
                              ValidSmtpCheck(result);
                    }


                }

                result.IsValid = isValid;
                result.EndTime = DateTime.Now;
                result.SbLog.Append("End Time: ");
                result.SbLog.Append(DateTimeExtensions.ToLongTimeString(result.EndTime));
                result.SbLog.Append(Environment.NewLine);
                result.SbLog.Append("Seconds Elapsed: ");

                // Elapsed time starts at the Result's creation, so it includes list loading and
                // every network wait.
                TimeSpan ts = result.EndTime - result.StartTime;

                result.SbLog.Append(ts.TotalSeconds);
                result.SbLog.Append(Environment.NewLine);
                result.SbLog.Append("".PadRight(40, '-'));
                result.SbLog.Append(Environment.NewLine);

                reported = true;
                if (ResponseReceivedEvent != null)
                {
                    // The event is suppressed after a cancel, but the result still goes to the
                    // sync list and the log.
                    if (!Cancel)
                    {
                        ResponseReceivedEvent(this, result);
                    }
                }

                if (_syncList != null)
                {
                    // Workers add under the list's own lock; order follows completion, not input
                    // order.
                    lock (_syncList)
                    {
                        _syncList.Add(result);
                    }
                }

                Logger.Log(result.Log);
                  
            }
            catch (Exception ex)
            {
                // An exception escaping the checks becomes an accepted address with status
                // ExceptionOccurred and the exception text in its log.
                result.Status = ValidationStatus.ExceptionOccurred;
                result.IsValid = true;
                result.SbLog.Append(ex.ToString());
                result.SbLog.Append(Environment.NewLine);
                result.SbLog.Append(Environment.NewLine);
                result.SbLog.Append("Exception occurred, assuming valid");
                result.SbLog.Append(Environment.NewLine);

                if (!reported)
                {
                    if (_syncList != null)
                    {
                        lock (_syncList)
                        {
                            _syncList.Add(result);
                        }
                    }

                    try
                    {
                        if (ResponseReceivedEvent != null && !Cancel)
                            ResponseReceivedEvent(this, result);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
       
            // Reached after both the normal path and the catch, so each call advances the
            // processed and session counts once; ThreadProc reads them after this returns.
            lock (_locker)
            {
                _queueCount = _queueCount - 1;
                _emailsProcessed = _emailsProcessed + 1;
                _sessionEmails = _sessionEmails + 1;
            }

            return result;

            
        }

        private string TestConnection(List<ValidationOptions> options)
        {

            // Runs up to three probes under _locker: internet access, an MX lookup for the
            // FromEmail domain, and a TCP connect to its first MX host on SmtpPort. Each runs only
            // when the options need it; a failure removes the dependent options from the caller's
            // list and returns a message the first time, while later calls just remove them and
            // return empty.
            lock (_locker)
            {
                // With checking off no probe runs and the options are left as given, so network
                // checks are decided per address.
                if (!ConnectionChecking)
                    return string.Empty;

                // A scratch Result lets the probe reuse ValidMailServer; its address is FromEmail
                // so the lookup targets the sender's domain, and its options are the caller's
                // list.
                Result result = new Result();
                result.EmailAddress = _fromEmail;                
                result.MxRecords = _mxRecordList;
                result.Options = options;                

                if (_connectedToInternetTest == null)
                {
                    // Only PublicWebsite and the three SMTP-related options need internet; without
                    // them this probe stays unrun and the next probes are still considered.
                    if (options.Contains(ValidationOptions.MailboxExists) ||
                        options.Contains(ValidationOptions.MailServerExists) ||
                        options.Contains(ValidationOptions.PublicWebsite) ||
                        options.Contains(ValidationOptions.SmtpConnect))
                    {
                        Logger.Log("Check ConnectedToInternet");
                        if (Util.ConnectedToInternet() == false)
                        {
                            if (options.Contains(ValidationOptions.MailboxExists))
                                options.Remove(ValidationOptions.MailboxExists);

                            if (options.Contains(ValidationOptions.MailServerExists))
                                options.Remove(ValidationOptions.MailServerExists);

                            if (options.Contains(ValidationOptions.PublicWebsite))
                                options.Remove(ValidationOptions.PublicWebsite);

                            if (options.Contains(ValidationOptions.SmtpConnect))
                                options.Remove(ValidationOptions.SmtpConnect);

                            _connectedToInternetTest = false;

                            Logger.Log("Not connected to the internet.  Check firewall then restart the .NET Email Validation Library.");
                            return "Not connected to the internet.  Check firewall then restart the .NET Email Validation Library.";
                        }
                        else // is connected to internet by default
                        {
                            Logger.Log("Connected to the internet");
                            _connectedToInternetTest = true;
                        }
                    }

                }
                else
                {
                    // A cached failure strips the network options and returns no message, so
                    // callers do not throw again on later calls.
                    if (_connectedToInternetTest == false)
                    {
                        if (options.Contains(ValidationOptions.MailboxExists))
                            options.Remove(ValidationOptions.MailboxExists);

                        if (options.Contains(ValidationOptions.MailServerExists))
                            options.Remove(ValidationOptions.MailServerExists);

                        if (options.Contains(ValidationOptions.PublicWebsite))
                            options.Remove(ValidationOptions.PublicWebsite);

                        if (options.Contains(ValidationOptions.SmtpConnect))
                            options.Remove(ValidationOptions.SmtpConnect);

                        return string.Empty;
                    }                    
                }
                
                if (_mxRecordTest == null)
                {
                    // The MX probe needs FromEmail and FromMailServer; if either is missing the
                    // options are stripped and a message returned, but _mxRecordTest stays null so
                    // the check repeats next time.
                    if (options.Contains(ValidationOptions.MailboxExists) ||
                        options.Contains(ValidationOptions.MailServerExists) ||                        
                        options.Contains(ValidationOptions.SmtpConnect))
                    {
                        Logger.Log("Check FromEmail");
                        if (string.IsNullOrEmpty(FromEmail))
                        {
                            if (options.Contains(ValidationOptions.MailboxExists))
                                options.Remove(ValidationOptions.MailboxExists);

                            if (options.Contains(ValidationOptions.MailServerExists))
                                options.Remove(ValidationOptions.MailServerExists);
                            
                            if (options.Contains(ValidationOptions.SmtpConnect))
                                options.Remove(ValidationOptions.SmtpConnect);

                            const string messages = "FromEmail is null or empty.  Please specify the FromEmail property";
                            Logger.Log(messages);
                            return messages;
                        }
                        Logger.Log("FromEmail is " + FromEmail);

                        Logger.Log("Check FromMailServer");
                        if (string.IsNullOrEmpty(FromMailServer))
                        {
                            if (options.Contains(ValidationOptions.MailboxExists))
                                options.Remove(ValidationOptions.MailboxExists);

                            if (options.Contains(ValidationOptions.MailServerExists))
                                options.Remove(ValidationOptions.MailServerExists);

                            if (options.Contains(ValidationOptions.SmtpConnect))
                                options.Remove(ValidationOptions.SmtpConnect);

                            const string messages =
                                "FromMailServer is null or empty.  Please specify the FromMailServer property";
                            Logger.Log(messages);
                            return messages;
                        }
                        Logger.Log("FromMailServer is " + FromMailServer);


                        Logger.Log("Check ValidMailServer: " + result.EmailAddress);                        
                        // ValidMailServer fills result.MxRecords and also caches the sender domain
                        // in the MX or no-MX cache used by per-address checks.
                        if (!ValidMailServer(result))
                        {
                            if (options.Contains(ValidationOptions.MailboxExists))
                                options.Remove(ValidationOptions.MailboxExists);

                            if (options.Contains(ValidationOptions.MailServerExists))
                                options.Remove(ValidationOptions.MailServerExists);

                            if (options.Contains(ValidationOptions.SmtpConnect))
                                options.Remove(ValidationOptions.SmtpConnect);

                            _mxRecordTest = false;
                            // The scratch result's StatusDescription supplies the reason included
                            // in the returned message.
                            string messages = "Failed MxRecord Check for " + result.EmailAddress + ": " + result.StatusDescription;
                            Logger.Log(messages);
                            return messages;
                        }
                        else
                        {
                            Logger.Log("Mail Server is valid for " + result.EmailAddress);
                            _mxRecordTest = true;
                            
                            //Use this to avoid two calls to GetMXRecords
                            _mxRecordList = result.MxRecords;
                        }
                    }
                }
                else
                {
                    if (_mxRecordTest == false)
                    {
                        if (options.Contains(ValidationOptions.MailboxExists))
                            options.Remove(ValidationOptions.MailboxExists);

                        if (options.Contains(ValidationOptions.MailServerExists))
                            options.Remove(ValidationOptions.MailServerExists);        

                        if (options.Contains(ValidationOptions.SmtpConnect))
                            options.Remove(ValidationOptions.SmtpConnect);

                        return string.Empty;
                    }   
                }

                if (_smtpPortTest == null)
                {
                    // Both options tested here are also in the MX probe's condition, so a
                    // successful MX probe has set _mxRecordList before it is read.
                    if (options.Contains(ValidationOptions.MailboxExists) ||
                     options.Contains(ValidationOptions.SmtpConnect))
                    {
                        
                        Logger.Log(string.Format("Checking PortOpen for port {0} for MxRecord {1}", SmtpPort, _mxRecordList[0]));
                        // A closed port disables MailboxExists and SmtpConnect but keeps
                        // MailServerExists.
                        if (!PortOpen(_mxRecordList[0], SmtpPort))
                        {
                            if (options.Contains(ValidationOptions.MailboxExists))
                                options.Remove(ValidationOptions.MailboxExists);

                            if (options.Contains(ValidationOptions.SmtpConnect))
                                options.Remove(ValidationOptions.SmtpConnect);

                            _smtpPortTest = false;
                            return "Port " + SmtpPort.ToString() + " Blocked, Cannot perform SMTP Validation. Once unblocked, restart the .NET Email Validation Library.";
                        }
                        _smtpPortTest = true;
                    }
                }
                else
                {
                    if (_smtpPortTest == false)
                    {
                        if (options.Contains(ValidationOptions.MailboxExists))
                            options.Remove(ValidationOptions.MailboxExists);

                        if (options.Contains(ValidationOptions.SmtpConnect))
                            options.Remove(ValidationOptions.SmtpConnect);

                        return string.Empty;
                    }
                }

                return string.Empty;
            }
        }

        private bool PortOpen(string host, int port)
        {
            // Starts a connect and polls Connected once a second; i runs 0 to 3, so it gives up
            // after four sleeps, about four seconds. An exception while starting counts as closed.
            using (TcpClient tc = new TcpClient())
            {
                try
                {
                    int iterationSeconds = 3;
                    tc.ConnectAsync(host, port);

                    for (int i = 0; i <= iterationSeconds; i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (tc.Connected)
                            return true;    
                    }

                    
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        private bool AsdfMatch(string value)
        {            
            return _regexAsdf.IsMatch(value);                  
        }

        private bool GhjklMatch(string value)
        {
            return _regexGhjkl.IsMatch(value);            
        }

        private bool CheckTypos(Result myResult)
        {
            // A typo-list hit fails the address with FailedTypo; LogStatus uses that same status
            // for the pass, fail and not-enabled lines.
            if (myResult.Options.Contains(ValidationOptions.TypoChecking))
            {
                LoadTypoList();

                if (FindInList(myResult, _typoList))
                {
                    myResult.Status = ValidationStatus.FailedTypo;
                    LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedTypo);
                    return false;
                }

                LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedTypo);
                return true;
            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.FailedTypo);
            return true;
        }

        private bool FakeEmailPatternChecker(Result myResult)
        {
            // Precedence: a not-fake list hit passes; otherwise no fake-list hit, no excessive
            // consonants and digits mixed with letters in either part passes; otherwise any shape
            // signal or fake-list hit fails, and an address with none of them passes.
            if (myResult.Options.Contains(ValidationOptions.FakeEmailPatternMatcher))
            {
                LoadFakeList();
                LoadNotFakeList();

                bool isValid = true;
                int userLength = myResult.User.Length;
                int domainLength = myResult.DomainNoTld.Length;
                bool userVowel = myResult.User.ContainsVowelsOrY();
                bool domainVowel = myResult.DomainNoTld.ContainsVowelsOrY();
                bool userBadLetter = myResult.User.AllSameLetter();
                bool domainBadLetter = myResult.DomainNoTld.AllSameLetter();
                bool userAsdf = AsdfMatch(myResult.User);
                bool domainAsdf = AsdfMatch(myResult.DomainNoTld);
                bool userGhjkl = GhjklMatch(myResult.User);
                bool domainGhjkl = GhjklMatch(myResult.DomainNoTld);
                bool userNumeric = myResult.User.IsNumeric();
                bool domainNumeric = myResult.DomainNoTld.IsNumeric();
                // True when DomainNoTld has a dot after its first character.
                bool hasTld = myResult.DomainNoTld.IndexOf(".") > 0;
                bool userNumberAndLetters = myResult.User.ContainsNumbersAndLetters();
                bool domainNumberAndLetters = myResult.DomainNoTld.ContainsNumbersAndLetters();                                
                bool foundFake = FindInList(myResult, _fakeList);
                bool foundNotFake = FindInList(myResult, _notFakeList);
                bool consonantCheck = myResult.EmailAddress.ExcessiveConsonants();
                bool periodCheck = myResult.User.MoreThanThreePeriods();

                if (foundNotFake)
                {
                    isValid = true;
                }
                else if (!foundFake && !consonantCheck &&
                         (userNumberAndLetters || domainNumberAndLetters))                
                {
                    isValid = true;
                }
                else if (consonantCheck || userLength <= 1 || domainLength <= 1 || userNumeric || (domainNumeric && domainLength >= 4) ||
                        userAsdf || domainGhjkl || (userGhjkl && userLength >= 4) || (domainAsdf && domainLength >= 4) ||
                        (!userVowel && !domainVowel && !domainNumeric) ||
                        (userLength >= 7 && !userVowel) || 
                        (domainLength >= 8 && !hasTld && !domainVowel) ||
                        (userLength >= 3 && userBadLetter) ||
                        (domainLength >= 4 && domainBadLetter) || periodCheck || foundFake)                        
                {
                    // Examples reaching this branch when the earlier ones do not apply: a
                    // one-character user such as 'a'; a user matching the asdf group such as
                    // 'sadf'; a domain matching the ghjkl group at any length; a ghjkl user or
                    // asdf domain only from four characters.
                    isValid = false;
                }
                else
                {
                    isValid = true;
                }

                if (isValid)
                {
                    LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedFakeEmailPatternMatcher);
                    return true;
                }
                else
                {
                    myResult.Status = ValidationStatus.FailedFakeEmailPatternMatcher;
                    LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedFakeEmailPatternMatcher);
                    return false;
                }
            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.FailedFakeEmailPatternMatcher);
            return true;
        }

        private void LogStatus(Result myResult, PassStatus pass, ValidationStatus validStatus)
        {
            // Writes one line: a Pass, Fail or Not Enabled prefix and the status's enum
            // description, so each check names itself by the status it sets on failure; e.g. a
            // passing syntax check writes 'Pass : ' plus FailedBasicSyntax's description.
            switch (pass)
            {
                case PassStatus.Pass:
                    myResult.SbLog.Append("Pass : ");
                    break;
                case PassStatus.Fail:
                    myResult.SbLog.Append("Fail : ");
                    break;
                case PassStatus.Disabled:
                    myResult.SbLog.Append("Not Enabled : ");
                    break;
            }

            myResult.SbLog.Append(validStatus.GetEnumDescription());
            myResult.SbLog.Append(Environment.NewLine);
        }

        private bool CheckBlank(Result myResult)
        {
            // Whitespace-only addresses count as blank; on pass the address is lowercased in place
            // for the list checks that follow.
            if (myResult.Options.Contains(ValidationOptions.NotBlank))
            {
                if (string.IsNullOrEmpty(myResult.EmailAddress) || myResult.EmailAddress.Trim().Length == 0)
                {
                    myResult.Status = ValidationStatus.EmailAddressBlank;
                    LogStatus(myResult, PassStatus.Fail, ValidationStatus.EmailAddressBlank);
                    return false;
                }
                else
                {
                    myResult.EmailAddress = myResult.EmailAddress.ToLower();
                    LogStatus(myResult, PassStatus.Pass, ValidationStatus.EmailAddressBlank);
                    return true;
                }

            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.EmailAddressBlank);
            return true;
        }

        private void ThreadProc(object parms)
        {
            // The first worker to see a cancel while the run is incomplete marks it complete,
            // clears IsBusy and the grey records, and still processes its own address; later
            // workers after a cancel return without processing.
            try
            {
                if (Cancel && Complete == false)
                {
                    Complete = true;
                    IsBusy = false;
                    _greyServers.Clear();
                }
                else if (Cancel)
                {
                    return;
                }

                Result result = (Result)parms;

                try
                {
                    // ProcessEmail builds its own Result from these fields and handles its own
                    // exceptions; the carrier passed in is not the one reported.
                    ProcessEmail(result.ContactId, result.EmailAddress, result.Options);
                }
                catch (Exception ex)
                {
                    result.SbLog.Append(ex.ToString());
                    result.Status = ValidationStatus.ExceptionOccurred;
                    result.IsValid = true;
                }


                if (ProgressEvent != null && !Cancel)
                {
                    ProgressEventArgs progressArgs = new ProgressEventArgs();
                    progressArgs.EmailsProcessed = EmailsProcessed;
                    progressArgs.TotalEmailsToProcess = TotalEmailsToProcess;
                    ProgressEvent(this, progressArgs);
                }

                // Example: with a total of 3, the worker whose address brings EmailsProcessed to 3
                // clears IsBusy, which releases the ValidateList wait loop.
                if (EmailsProcessed >= TotalEmailsToProcess)
                {
                    Complete = true;
                    IsBusy = false;
                    _greyServers.Clear();
                }
            }
            catch (Exception)
            {
                // Any exception escaping here, such as one thrown by a ProgressEvent handler,
                // cancels the whole run.
                Cancel = true;
            }

        }

        private bool CheckDisposable(Result myResult)
        {
            // Domain-only list, so only an exact domain match fails the address with
            // FailedDisposableEmail.
            if (myResult.Options.Contains(ValidationOptions.DisallowDisposableEmail))
            {
                LoadDisposableList();

                if (FindInList(myResult, _disposableList))
                {
                    LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedDisposableEmail);
                    myResult.Status = ValidationStatus.FailedDisposableEmail;
                    return false;
                }

                LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedDisposableEmail);
                return true;
            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.FailedDisposableEmail);
            return true;
        }

        private bool CheckFreeEmail(Result myResult)
        {
            // Off in the default options; when enabled, an exact match against the free-mail
            // domain list fails the address.
            if (myResult.Options.Contains(ValidationOptions.DisallowFreeEmail))
            {
                LoadFreeEmailList();

                if (FindInList(myResult, _freeEmailList))
                {
                    LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedFreeEmail);
                    myResult.Status = ValidationStatus.FailedFreeEmail;
                    return false;
                }

                LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedFreeEmail);
                return true;
            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.FailedFreeEmail);
            return true;

        }

        private bool CheckMaximumEmailsValidated(Result myResult)
        {
            // Returning true makes ProcessEmail skip validation entirely; with the trial cap of
            // 100, the 101st ProcessEmail call on the instance sees _sessionEmails at 100 and is
            // capped.
            lock (_locker)
            {
                if (_sessionEmails >= _maxSessionEmails)
                {
                    LogStatus(myResult, PassStatus.Fail, ValidationStatus.MaximumEmailsValidated);
                    myResult.Status = ValidationStatus.MaximumEmailsValidated;
                    myResult.EmailAddress = "Please purchase the full version.";
                    return true;
                }

                return false;
            }
        }


        private bool CheckCurseWords(Result myResult)
        {
            // Curse words are ContainsWord entries, so a hit needs the word as a whole token of
            // EmailSentence.
            if (myResult.Options.Contains(ValidationOptions.DisallowCurseWords))
            {
                LoadCurseWords();

                if (FindInList(myResult, _curseWordsList))
                {
                    LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedCurseWords);
                    myResult.Status = ValidationStatus.FailedCurseWords;
                    return false;
                }

                LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedCurseWords);

                return true;
            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.FailedCurseWords);
            return true;
        }

        private bool CheckBlackListed(Result myResult)
        {
            if (myResult.Options.Contains(ValidationOptions.BlackList))
            {
                // Searched under the dictionary's own lock, the same one the BlackList property
                // takes; this runs last among the offline checks.
                lock (_blackList)
                {
                    if (FindInList(myResult, _blackList))
                    {
                        LogStatus(myResult, PassStatus.Fail, ValidationStatus.BlackListed);
                        myResult.Status = ValidationStatus.BlackListed;
                        return false;
                    }
                    else
                    {
                        LogStatus(myResult, PassStatus.Pass, ValidationStatus.BlackListed);
                        return true;
                    }
                }

            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.BlackListed);
            return true;

        }

        internal bool FindInList(Result myResult, Dictionary<string, CompareMethod> list)
        {
            // Returns on the first match. Each key is lowercased, stripped of every @ and trimmed,
            // then compared by its method: e.g. '@example.com' as DomainName matches Domain
            // 'example.com', and 'sales@' as UserName matches User 'sales'.
            foreach (string val in list.Keys)
            {
                string checkVal = val.ToLower().Replace("@", "").Trim();
                CompareMethod cm = list[val];

                switch (cm)
                {
                    case CompareMethod.Contains:
                        if (myResult.EmailSentence.Contains(checkVal))
                            return true;
                        break;
                    case CompareMethod.ContainsWord:
                        if (myResult.EmailSentence.Contains(string.Format(" {0} ", checkVal)))
                            return true;
                        break;
                    case CompareMethod.DomainName:
                        if (myResult.Domain == checkVal)
                            return true;
                        break;                    
                    case CompareMethod.Email:
                        // Uses the lowercased key with its @ kept, since checkVal has every @
                        // removed and could not equal an address containing one.
                        if (myResult.EmailAddress == val.ToLower())
                            return true;
                        break;
                    case CompareMethod.UserName:
                        if (myResult.User == checkVal)
                            return true;
                        break;
                    default:
                        // An unknown compare method throws, which ProcessEmail turns into an
                        // accepted ExceptionOccurred result.
                        throw new Exception("Unhandled compare method " + list[val]);
                 
                }              
            }

            return false;
        }

                   

        private bool CheckWhiteListed(Result myResult)
        {
            // Returns true only on a hit, which ends validation as valid; an enabled check with a
            // missing or non-matching address returns false without a log line.
            if (myResult.Options.Contains(ValidationOptions.WhiteList))
            {
                if (string.IsNullOrEmpty(myResult.EmailAddress))
                    return false;

                lock (_whiteList)
                {
                    if (FindInList(myResult, _whiteList))
                    {
                        LogStatus(myResult, PassStatus.Pass, ValidationStatus.WhiteListed);
                        myResult.Status = ValidationStatus.WhiteListed;
                        return true;
                    }
                    else
                    { 
                        return false;
                    }
                }

            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.WhiteListed);
            return false;
        }

        private bool ValidDomainEnding(Result myResult)
        {
            // Plain suffix test against each known ending, stopping at the first match; e.g.
            // 'mail.example.org' passes on the entry 'org'.
            if (myResult.Options.Contains(ValidationOptions.KnownDomainEnding))
            {

                LoadTopLevelDomains();
                bool allowed = false;
                string domain = myResult.Domain;

                foreach (string ending in _topLevelDomains)
                {
                    if (domain.EndsWith(ending))
                    {
                        allowed = true;
                        break;
                    }
                }

                if (allowed)
                {
                    LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedKnownDomainEnding);
                    return true;
                }
                else
                {
                    myResult.Status = ValidationStatus.FailedKnownDomainEnding;
                    LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedKnownDomainEnding);
                    return false;
                }
            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.FailedKnownDomainEnding);
            return true;

        }

        private bool ValidSyntax(Result myResult)
        {
            if (myResult.Options.Contains(ValidationOptions.BasicSyntax))
            {
                // Failure records FailedBasicSyntax, and the && chain in ProcessEmail then skips
                // every later offline check.
                if (IsEmailSyntaxValid(myResult.EmailAddress))
                {
                    LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedBasicSyntax);
                    return true;
                }

                myResult.Status = ValidationStatus.FailedBasicSyntax;
                LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedBasicSyntax);
                return false;
            }

            LogStatus(myResult, PassStatus.Disabled, ValidationStatus.FailedBasicSyntax);
            return true;
        }

        private bool IsEmailSyntaxValid(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            if (email.Length > 254)
                return false;

            if (email.Contains("..")) // two periods in a row not allowed
                return false;

            string[] parts = email.Split('@');

            if (parts.Length != 2)
                return false;

            return IsUserNameValid(parts[0]) && IsDomainValid(parts[1]);
        }

        private bool IsUserNameValid(string userName)
        {
            // User part: 1 to 64 characters, no leading or trailing period, letters, digits and
            // the special set; a quoted part may also use the second set and a quote right after a
            // backslash. char.IsLetterOrDigit also admits non-ASCII letters and digits.
            List<char> allowedSpecial = new List<char>() { '!', '#', '$', '%', '&', '*', '+', '-', '/', '=', '?', '^', '_', '`', '{', '|', '}', '~', '.' };
            List<char> allowedQuoted = new List<char>() { '(', ')', ',', ':', ';', '<', '>', '[', ']', '\\' };

            if (string.IsNullOrEmpty(userName))
                return false;

            if (userName.Length > 64)
                return false;

            if (userName.StartsWith(".") || userName.EndsWith("."))
                return false;

            // Requiring more than two characters keeps '"' and '""' unquoted, and they then fail
            // because a quote is not in the unquoted set; e.g. '"a(b)"' passes while 'a(b)' fails.
            bool quoted = userName.StartsWith("\"") && userName.EndsWith("\"") && userName.Length > 2;

            if (quoted)
                userName = userName.Substring(1, userName.Length - 2);

            char previous = '\0';

            foreach (char c in userName)
            {
                bool allowed = char.IsLetterOrDigit(c) ||
                               allowedSpecial.Contains(c) ||
                               (quoted && allowedQuoted.Contains(c)) ||
                               (quoted && previous == '\\' && c == '"');

                if (!allowed)
                    return false;

                previous = c;
            }

            return true;
        }

        private bool IsDomainValid(string domain)
        {
            // Domain part: letters, digits, '.' and '-', not starting or ending with '.' or '-';
            // no dot is required here, so 'localhost' passes this test while the ending check can
            // still reject it.
            List<char> allowedSpecial = new List<char>() { '.', '-' };

            if (string.IsNullOrEmpty(domain))
                return false;

            if (domain.StartsWith(".") || domain.EndsWith(".") || domain.StartsWith("-") || domain.EndsWith("-"))
                return false;

            foreach (char c in domain)
            {
                if (!char.IsLetterOrDigit(c) && !allowedSpecial.Contains(c))
                    return false;
            }

            return true;
        }

        private bool ValidDomain(Result myResult)
        {
            bool worked;
            try
            {
                if (myResult.Options.Contains(ValidationOptions.PublicWebsite))
                {
                    lock (_goodDomains)
                    {
                        if (_goodDomains.Contains(myResult.Domain))
                        {
                            LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedPublicWebsite);
                            return true;
                        }
                    }

                    lock (_invalidDomains)
                    {
                        if (_invalidDomains.Contains(myResult.Domain))
                        {
                            myResult.Status = ValidationStatus.FailedPublicWebsite;
                            LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedPublicWebsite);
                            return false;
                        }
                    }

                    worked = false;
                    
                    try
                    {
                        // .Result blocks the worker until the lookup finishes; its exception
                        // arrives wrapped in AggregateException and is swallowed so the HTTP
                        // attempts can run.
                        IPHostEntry ipHostInfo = Dns.GetHostEntryAsync(myResult.Domain).Result;

                        worked = true;
                    }
                    catch { }

                    try
                    {
                        if (!worked)
                        {
                            using (WebResponse response = WebRequest.Create("http://www." + myResult.Domain).GetResponseAsync().Result)                                                                
                            {
                                worked = true;
                            }
                        }
                    }
                    catch { }

                    // Unlike the first two attempts, a failure here throws to the outer catch,
                    // which caches the domain as invalid.
                    if (!worked)
                    {
                        using (WebResponse response = WebRequest.Create("http://" + myResult.Domain).GetResponseAsync().Result)
                        {
                            worked = true;
                        }
                    }

                    // Reaching this point means one attempt succeeded, so the domain is cached as
                    // good and later addresses skip the lookups.
                    lock (_goodDomains)
                    {
                        _goodDomains.Add(myResult.Domain);
                    }

                    LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedPublicWebsite);
                    return true;
                }

                LogStatus(myResult, PassStatus.Disabled, ValidationStatus.FailedPublicWebsite);
                return true;
            }
            catch (Exception)
            {
                // Only failures that reach this catch cache a domain as invalid; later addresses
                // at it then fail without network access.
                myResult.Status = ValidationStatus.FailedPublicWebsite;
                lock (_invalidDomains)
                {
                    _invalidDomains.Add(myResult.Domain);
                }

                LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedPublicWebsite);
                return false;
            }
        }

        private bool ValidSmtpCheck(Result myResult)
        {
            // A new SmtpValidation per address, configured with the current SmtpPort and handed
            // this instance; without SmtpConnect or MailboxExists the check passes.
            if (myResult.Options.Contains(ValidationOptions.SmtpConnect) || myResult.Options.Contains(ValidationOptions.MailboxExists))
            {
                SmtpValidation smtpValidation = new SmtpValidation(SmtpPort);
                return smtpValidation.ValidSmtp(this, myResult);
            }

            return true;            
        }

        private bool ContainsNoMxRecords(string domain)
        {
            // The no-MX and MX cache helpers lock their collection for each call; adds ignore
            // domains already present, keeping the first entry.
            lock (_noMxRecords)
            {
                return _noMxRecords.Contains(domain);
            }
        }

        private void AddNoMxRecords(string domain)
        {
            lock (_noMxRecords)
            {
                if (!_noMxRecords.Contains(domain))
                {
                    _noMxRecords.Add(domain);
                }
            }
        }

        private bool ContainsMxCache(string domain)
        {
            lock (_mxCache)
            {
                return _mxCache.ContainsKey(domain);                
            }            
        }

        private void AddMxCache(string domain, MxRecord mxRecord)
        {
            lock (_mxCache)
            {
                if (!_mxCache.ContainsKey(domain))
                {
                    _mxCache.Add(domain, mxRecord);
                }
            }
        }

        /// <summary>
        /// This resets the run state for each public call, except an async single call that joins
        /// pending work. Because it runs on those calls, it also resets counters for any run still
        /// in progress on this instance.
        /// </summary>
        private void Setup()
        {
            // Raised first, so the run counts as active before any work is queued.
            IsBusy = true;
            Cancel = false;
            Complete = false;
            QueueCount = 0;
            TotalEmailsToProcess = 0;
            EmailsProcessed = 0;
            // Grey records are per run; blocked and unresponsive records and all caches survive
            // Setup.
            _greyServers.Clear();
        }

        private bool ValidMailServer(Result myResult)
        {
            try
            {
                // Runs when MailServerExists, SmtpConnect or MailboxExists is on: a cached no-MX
                // domain fails, a cached MX entry passes with its records and preferred server,
                // otherwise a fresh lookup through DnsServer is made, checked and cached.
                if (myResult.Options.Contains(ValidationOptions.MailServerExists) ||
                    myResult.Options.Contains(ValidationOptions.SmtpConnect) ||
                    myResult.Options.Contains(ValidationOptions.MailboxExists))
                {
                    MxRecord record = null;

                    // Cached failures fail without a lookup; this path also appends a 'No Mx
                    // Records Found' line after the status line.
                    if (ContainsNoMxRecords(myResult.Domain))
                    {
                        myResult.StatusMessage = UserMessageLogic.UserMessages[UserMessageType.NoMxRecordsFound];
                        myResult.Status = ValidationStatus.FailedMailServerExists;
                        LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedMailServerExists);
                        myResult.SbLog.Append("No Mx Records Found");
                        myResult.SbLog.Append(Environment.NewLine);
                        return false;
                    }

                    if (ContainsMxCache(myResult.Domain))
                    {
                        // The read takes the cache lock after the ContainsMxCache check.
                        // Entries are never removed, so the key is still present.
                        lock (_mxCache)
                        {
                            record = _mxCache[myResult.Domain];
                        }
                        myResult.MxRecords = record.MxRecords;
                        myResult.MailServer = record.PreferredMxRecord;
                        LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedMailServerExists);
                        return true;
                    }
                    
                    MxLookupNew lookup = new MxLookupNew();
                    List<string> records = lookup.GetMXRecords(myResult.Domain, DnsServer);

                    if (string.IsNullOrEmpty(_fakeIpResponse))
                    {
                        try
                        {
                            //Ip address 
                            IPHostEntry fake = Dns.GetHostEntryAsync("oreocookiefinzer.com").Result;
                            if (fake.AddressList.Length == 0)
                            {
                                _fakeIpResponse = "FAKE";
                            }
                            else
                            {
                                _fakeIpResponse = fake.AddressList[0].ToString();
                            }
                        }
                        catch (Exception)
                        {
                            _fakeIpResponse = "FAKE";
                        }
                    }

                    // An empty list, or one containing the probe address, caches the domain as
                    // having no MX records, so later addresses at that domain fail at the first
                    // step.
                    if (records.Count == 0 || records.Contains(_fakeIpResponse))
                    {
                        myResult.StatusMessage = UserMessageLogic.UserMessages[UserMessageType.NoMxRecordsFound];
                        myResult.Status = ValidationStatus.FailedMailServerExists;
                        AddNoMxRecords(myResult.Domain);
                        LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedMailServerExists);
                        return false;
                    }

                    myResult.MxRecords = records;

                    record = new MxRecord();
                    record.MxRecords = records;

                    // One record is preferred at once; with several, e.g. [a, b], the preferred
                    // server stays empty until SetPreferredServer fills it. This fresh-lookup path
                    // does not set MailServer; only cache hits copy the preferred server into it.
                    if (record.MxRecords.Count == 1)
                    {
                        record.PreferredMxRecord = records[0];
                    }
                    else
                    {
                        record.PreferredMxRecord = string.Empty;
                    }
                    

                    AddMxCache(myResult.Domain, record);
                    LogStatus(myResult, PassStatus.Pass, ValidationStatus.FailedMailServerExists);
                    return true;
                }

                LogStatus(myResult, PassStatus.Disabled, ValidationStatus.FailedMailServerExists);
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions fail the address with the exception text as StatusMessage but are not
                // cached, so the next address at the domain looks it up again.
                myResult.StatusMessage = ex.ToString();
                myResult.Status = ValidationStatus.FailedMailServerExists;
                LogStatus(myResult, PassStatus.Fail, ValidationStatus.FailedMailServerExists);

                myResult.SbLog.Append(ex.ToString());
                myResult.SbLog.Append(Environment.NewLine);
                return false;
            }
        }



        #endregion        
    }
}
