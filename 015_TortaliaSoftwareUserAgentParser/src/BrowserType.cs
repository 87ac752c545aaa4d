namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// The kind of device or agent that sent the user agent
    /// </summary>
    public enum BrowserType
    {
        /// <summary>
        /// The type could not be determined
        /// </summary>
        Unknown,

        /// <summary>
        /// For sentences and words that indicate running an application, for example .net clr
        /// </summary>
        Application,

        /// <summary>
        /// For sentences and words that indicate running a crawler, for example Googlebot, Bingbot
        /// </summary>
        Crawler,

        /// <summary>
        /// For sentences and words that indicate running on a desktop computer
        /// </summary>
        Desktop,

        /// <summary>
        /// For sentences and words that indicate running an email collector, for example Emailsiphon
        /// </summary>
        EmailCollector,

        /// <summary>
        /// For sentences and words that indicate running an email client, for example Thunderbird
        /// </summary>
        EmailClient,

        /// <summary>
        /// For sentences and words that indicate running a feed reader, for example Outlook
        /// </summary>
        FeedReader,

        /// <summary>
        /// For sentences and words that indicate running a game console, for example PlayStation 3
        /// </summary>
        GameConsole,

        /// <summary>
        /// For sentences and words that indicate running a code library, for example Wget
        /// </summary>
        Library,

        /// <summary>
        /// For sentences and words that indicate running a link checker. For example lynkproof
        /// </summary>
        LinkChecker,

        /// <summary>
        /// For sentences and words that indicate running a media player, for example Roku
        /// </summary>
        MediaPlayer,

        /// <summary>
        /// For sentences and words that indicate running an offline browser, for example Cyotek WebCopy
        /// </summary>
        Offline,

        /// <summary>
        /// For sentences and words that indicate running a phone, for example Nokia 5510
        /// </summary>
        Phone,

        /// <summary>
        /// For sentences and words that indicate running a tablet, for example iPad or Kindle
        /// </summary>
        Tablet,

        /// <summary>
        /// For sentences and words indicating a smart TV, for example LG WebOS
        /// </summary>
        SmartTv,

        /// <summary>
        /// For sentences and words that indicate running a feed validator, for example W3C-Validator
        /// </summary>
        Validator,

        /// <summary>
        /// For sentences and words that indicate running a site monitor
        /// </summary>
        SiteMonitor,

        /// <summary>
        /// For sentences and words that indicate running a vulnerability scanner
        /// </summary>
        VulnerabilityScanner
    }
}
