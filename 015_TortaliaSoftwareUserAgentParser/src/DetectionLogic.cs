/*
 * Turns a raw user-agent string into a filled DeviceInformation. Every constructor runs Initialize
 * to load the factory configuration. The licensed and trial constructors first pass a license
 * check, which throws on failure, while the trial-extension constructor extends the trial instead.
 * DetectDevice trims the input, optionally answers from the cache, tokenizes the lower-cased text,
 * and runs the factory-supplied stages in a fixed order. That order is browser type, browser,
 * brand, model, operating system, a chain of browser-name fallbacks, processor, renderer, culture,
 * touch, security level and post-processing. Any failure is rethrown with the list of steps
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Logic that detects a user agent
    /// </summary>
    public class DetectionLogic
    {
        /// <summary>
        /// A user agent that starts with this and ends in a digit skips the default-browser
        /// fallback.
        /// </summary>
        private const string MOZILLA5 = "Mozilla/5.0";

        /// <summary>
        /// These are set only by the licensed constructor; in the other modes they stay null, and
        /// Initialize copies them into Config as they are.
        /// </summary>
        readonly string _userName;
        readonly string _licenseKey;

        /// <summary>
        /// Trial mode
        /// </summary>
        public DetectionLogic()
        {
            // The trial check passes empty strings for the name and key, but the fields keep their
            // null values.
            CheckLicense(string.Empty, string.Empty);

            Initialize();
        }

        /// <summary>
        /// Licensed mode
        /// </summary>
        /// <param name="userName">Name from license key</param>
        /// <param name="licenseKey">Issued license key</param>
        public DetectionLogic(string userName, string licenseKey)
        {
            _userName = userName;
            _licenseKey = licenseKey;

            // The license is checked before Initialize, so an invalid license throws before any
            // configuration is loaded.
            CheckLicense(userName, licenseKey);
            Initialize();
        }

        /// <summary>
        /// Extend the trial time
        /// </summary>
        public DetectionLogic(string trialExtension)
        {
            // This path does not call CheckLicense; it only extends the trial for the current
            // major assembly version and then loads the configuration.
            string version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            var library = new KellermanSoftware.Licensing.LicensingLibrary("DEVICEUA-V" + version, "User-Agent-Parser", "https://vendor.example/products/user-agent-parser", string.Empty, string.Empty);
            library.ExtendTrial(trialExtension);

            Initialize();
        }

        private void CheckLicense(string userName, string licenseKey)
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            var library = new KellermanSoftware.Licensing.LicensingLibrary("DEVICEUA-V" + version, "User-Agent-Parser", "https://vendor.example/products/user-agent-parser", userName, licenseKey);

            // A failed check throws a plain Exception carrying the licensing library's
            // AdditionalInfo text.
            if (!library.CheckLicense())
            {
                throw new Exception(library.AdditionalInfo);
            }
        }

        /// <summary>
        /// Add settings
        /// </summary>
        private void Initialize()
        {
            // Replaces any existing Config with the factory one and stamps it with the stored user
            // name and license key.
            Config = Factory.GetConfig();
            Config.UserName = _userName;
            Config.License = _licenseKey;
        }

        /// <summary>
        /// Configuration options
        /// </summary>
        public Configuration Config { get; set; }

        /// <summary>
        /// Determines information from the user agent
        /// </summary>
        public DeviceInformation DetectDevice(string userAgent)
        {
            // Each stage appends its name before running, so the last entry names the step that
            // was running when an error was wrapped.
            var log = new List<string>();
            try
            {
                // Whitespace-only input is rejected as well; the resulting exception is itself
                // wrapped by the catch below.
                if (string.IsNullOrEmpty(userAgent) || string.IsNullOrEmpty(userAgent.Trim()))
                {
                    throw new ArgumentNullException(nameof(userAgent));
                }

                log.Add("User Agent Parser Version " + Assembly.GetExecutingAssembly().GetName().Version?.ToString());
                log.Add("User Agent: " + userAgent);
                log.Add("GetResourceLogic");

                var resourceLogic = Factory.GetResourceLogic();
                resourceLogic.SetupResource();

                // The text is trimmed before the cache lookup, so inputs that differ only in outer
                // whitespace share one cache entry.
                userAgent = userAgent.Trim();

                if (Config.CachingEnabled)
                {
                    log.Add("Cache.Get");
                    //See if the user agent has already been cached
                    DeviceInformation info = Cache.Get(userAgent);
                    // A cache hit returns the stored object as it is, with its original
                    // auto-update status, and skips all detection.
                    if (info != null)
                    {                                              
                        return info;
                    }
                }

                //Pre-processing
                var deviceInformation = new DeviceInformation
                {
                    UserAgent = userAgent,
                    UserAgentLower = userAgent.ToLower()
                };
                log.Add("FillWordsAndHashsets");
                // Must run before the detection stages, because they search the hash sets built
                // here.
                FillWordsAndHashsets(deviceInformation);

                //Core detection
                log.Add("GetBrowserType");
                // The browser type comes first, since the model stage below runs only for certain
                // types.
                var browserTypeLogic = Factory.GetBrowserTypeLogic();
                browserTypeLogic.GetBrowserType(deviceInformation);
                log.Add("GetBrowser");
                var browserLogic = Factory.GetBrowserLogic();
                browserLogic.GetBrowser(deviceInformation);

                var brandLogic = Factory.GetBrandLogic();
                brandLogic.GetBrand(deviceInformation);

                // Model lookup runs only for device-like types and for types still Unknown.
                if (deviceInformation.BrowserType == BrowserType.GameConsole ||
                    deviceInformation.BrowserType == BrowserType.MediaPlayer ||
                    deviceInformation.BrowserType == BrowserType.Phone ||
                    deviceInformation.BrowserType == BrowserType.Tablet ||
                    deviceInformation.BrowserType == BrowserType.SmartTv ||
                    deviceInformation.BrowserType == BrowserType.Unknown)
                {
                    log.Add("GetModel");
                    var modelLogic = Factory.GetModelLogic();
                    modelLogic.GetModel(deviceInformation);
                }

                log.Add("GetOperatingSystem");
                var operatingSystemLogic = Factory.GetOperatingSystemLogic();
                operatingSystemLogic.GetOperatingSystem(deviceInformation);

                // An Unknown type that survives the model and OS stages is resolved here: Android
                // becomes Tablet, URL words such as "http" or "www" make it Crawler, and
                // everything else becomes Desktop.
                if (deviceInformation.BrowserType == BrowserType.Unknown)
                {
                    if (deviceInformation.OperatingSystem == "Android")
                    {
                        deviceInformation.BrowserType = BrowserType.Tablet;
                    }
                    else if (Common.ContainsUrlKeywords(deviceInformation.UserAgentLower))
                    {
                        deviceInformation.BrowserType = BrowserType.Crawler;
                    }
                    else
                    {
                        deviceInformation.BrowserType = BrowserType.Desktop;
                    }
                }

                // Browser-name fallbacks run in order, and each runs only while the name is still
                // empty.
                if (string.IsNullOrEmpty(deviceInformation.BrowserName))
                {
                    log.Add("FindBrowserNameByKeyword");
                    //Generic parse - very useful for new browsers
                    FindBrowserNameByKeyword(deviceInformation);
                }

                if (string.IsNullOrEmpty(deviceInformation.BrowserName))
                {
                    // For "Mozilla/5.0 (X11; Linux) Foo/1", which starts with Mozilla/5.0 and ends
                    // in a digit, the default browser is not applied. Indexing the last character
                    // is safe because the trimmed input is not empty.
                    if (!deviceInformation.UserAgent.StartsWith(MOZILLA5) ||
                        !char.IsNumber(deviceInformation.UserAgent[deviceInformation.UserAgent.Length - 1]))
                    {
                        log.Add("SetByDefaultBrowser");
                        browserLogic.SetByDefaultBrowser(deviceInformation);
                    }                    
                }

                if (string.IsNullOrEmpty(deviceInformation.BrowserName))
                {
                    log.Add("BrowserNameLastStraw");
                    var lastStrawLogic = Factory.GetLastStrawLogic();
                    lastStrawLogic.BrowserNameLastStraw(deviceInformation);                    
                }

                // These stages run after the browser name is settled, whatever the result of the
                // fallbacks.
                log.Add("GetProcessor");
                var processorLogic = Factory.GetProcessorLogic();
                processorLogic.GetProcessor(deviceInformation);                

                log.Add("GetRenderer");
                var layoutEngineLogic = Factory.GetLayoutEngineLogic();
                layoutEngineLogic.GetRenderer(deviceInformation);

                log.Add("GetCulture");
                var cultureLogic = Factory.GetCultureLogic();
                cultureLogic.GetCulture(deviceInformation);

                log.Add("GetTouch");
                var touchLogic = Factory.GetTouchLogic();
                touchLogic.GetTouch(deviceInformation);

                log.Add("DetermineSecurityLevel");
                // Uses the word set filled in FillWordsAndHashsets.
                DetermineSecurityLevel(deviceInformation);


                //Post processing
                var post = Factory.GetPostProcessingLogic();
                log.Add("ProcessVerboseBrowserName");
                // Post-processing runs last, so it sees the name and version from whichever stage
                // set them.
                post.ProcessVerboseBrowserName(deviceInformation);
                log.Add("ProcessBrowserVersion");
                post.ProcessBrowserVersion(deviceInformation);                

                // The auto-update status is copied from Config at detection time, so cached
                // results keep the status they were created with.
                deviceInformation.AutoUpdateStatus = Config.AutoUpdateStatus;
                deviceInformation.AutoUpdateException = Config.AutoUpdateException;

                if (Config.CachingEnabled)
                {
                    log.Add("Cache.Set");
                    // The result is stored only after every stage has finished; a failed detection
                    // is never cached.
                    Cache.Set(deviceInformation);
                }               

                return deviceInformation;
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, and the step log is added
                // to the message, one step per line.
                throw new UserAgentParserException(ex.Message + Environment.NewLine + string.Join(Environment.NewLine, log.ToArray()), ex);
            }
        }

        private void FillWordsAndHashsets(DeviceInformation deviceInformation)
        {
            // For "mozilla/5.0 (linux; android 9)", the words are mozilla, 5.0, linux, android and
            // 9.
            var words = deviceInformation.UserAgentLower.Split(Common.SplitCharacters, StringSplitOptions.RemoveEmptyEntries);
            deviceInformation.UserAgentWords = new HashSet<string>(words);

            // The same text gives the trimmed pieces "mozilla/5.0", "linux" and "android 9", which
            // keeps multi-word model names intact.
            var modelWordsWithSpaces = deviceInformation.UserAgentLower.Split(Common.BracesAndSemiColonDelimiters, StringSplitOptions.RemoveEmptyEntries).Select(o => o.Trim());
            deviceInformation.ModelWordsWithSpaces = new HashSet<string>(modelWordsWithSpaces);

            // Splits on brackets, semicolons, slashes and plus signs but not spaces, keeping names
            // such as "mobile safari" whole.
            var browserWordsWithSpaces = deviceInformation.UserAgentLower.Split(Common.SplitNoSpace, StringSplitOptions.RemoveEmptyEntries).Select(o => o.Trim());
            deviceInformation.BrowserWordsWithSpaces = new HashSet<string>(browserWordsWithSpaces);
        }

        private void FindBrowserNameByKeyword(DeviceInformation info)
        {
            var resource = Factory.GetResource();

            string userAgent = info.UserAgent;
            // Keywords are tried in resource order and the first hit ends the search; they must be
            // lower case because the search is case-sensitive against UserAgentLower.
            foreach (var keyword in resource.GenericBrowserKeywords)
            {
                // A hit at index 0 is ignored, because the code below needs at least one character
                // before the keyword.
                int start = Common.FastIndexOf(info.UserAgentLower, keyword);
                if (start > 0)
                {
                    int startKeyword;
                    // If the whole prefix is letters and digits, as in "SuperKewl/3" for keyword
                    // "kewl", the name is taken from the start of the user agent.
                    if (LettersAndNumbersBefore(userAgent, start -1))
                    {
                        startKeyword = 0;
                    }
                    else
                    {
                        startKeyword = FindKeywordBegin(userAgent, start -1);
                    }

                    
                    int end = Common.FindBrowserEnd(userAgent, start);
                    if (end <= 0)
                    {
                        // A keyword with no end position stops the whole search instead of trying
                        // the next keyword.
                        break;
                    }

                    // This covers both a prefix of only letters and digits and a walk back that
                    // found no delimiter (-1).
                    if (startKeyword <= 0)
                    {
                        info.BrowserName = Common.TrimChars(userAgent.Substring(0, end));
                    }
                    else
                    {
                        // Requires at least two characters after the end position, otherwise the
                        // search stops.
                        if (end + 1 >= userAgent.Length - 1)
                        {
                            break;
                        }
                        // The name must end at a space or slash, or no name is set.
                        if (userAgent[end] != ' ' && userAgent[end] != '/')
                        {
                            return;
                        }

                        // For "Mozilla/5.0 (X) Kewl/3.1" with keyword "kewl" at 16, the begin is
                        // ')' at 14 and the end is '/' at 20. The substring from 15 is " Kewl", so
                        // the name is "Kewl".
                        info.BrowserName = Common.TrimChars(userAgent.Substring(startKeyword + 1, end - startKeyword - 1));
                    }
                    
                    // The end position doubles as the version separator; in the example, the '/'
                    // at 20 gives the version "3.1".
                    Common.SetBrowserVersion(info, userAgent, end);

                    return;
                }
            }
        }

        /// <summary>
        /// Walks back from start, inclusive, to the nearest '/', ';', ')', '(' or digit and returns
        /// its index, or -1 if there is none; the name is taken from the character after it.
        /// </summary>
        private int FindKeywordBegin(string userAgent, int start)
        {
            //Walk back until / or ; or ( or ) or number

            for (int i = start; i >= 0; i--)
            {
                char c = userAgent[i];

                if (c == '/')
                {
                    return i;
                }

                if (c == ';')
                {
                    return i;
                }

                if (c == ')')
                {
                    return i;
                }

                if (c == '(')
                {
                    return i;
                }

                if (char.IsNumber(c))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// True only if every character from start back to index 0 is a letter or digit; a space or
        /// punctuation anywhere in the prefix makes it false.
        /// </summary>
        private bool LettersAndNumbersBefore(string userAgent, int start)
        {
            for (int i = start; i >= 0; i--)
            {
                char c = userAgent[i];

                if (!char.IsLetterOrDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks for the whole tokens "u", "n" and "i" in that order of precedence, so "; U;" gives
        /// StrongSecurity even if "i" is also present.
        /// </summary>
        private void DetermineSecurityLevel(DeviceInformation deviceInformation)
        {           
            if (deviceInformation.UserAgentWords.Contains("u"))
            {
                deviceInformation.SecurityLevel = SecurityLevel.StrongSecurity;
            }
            else if (deviceInformation.UserAgentWords.Contains("n"))
            {
                deviceInformation.SecurityLevel = SecurityLevel.NoSecurity;
            }
            else if (deviceInformation.UserAgentWords.Contains("i"))
            {
                deviceInformation.SecurityLevel = SecurityLevel.WeakSecurity;
            }
            else
            {
                deviceInformation.SecurityLevel = SecurityLevel.NotSpecified;
            }                           
        }
    }
}
