/*
 * Builds the whole parser model in memory from literal tables: device type keys, touch and ignore
 * words, layout engines, processors, operating systems and their versions, cultures, brands,
 * browsers with priorities, capability minimum versions and device models. Several tables depend
 * on their order. Keys meant to be found in an agent string are lower case, while values are
 * display names. Four small helpers keep each table entry to one line and fill fixed fields such
 * as a capability's category version and a model's priority.
 */
using System.Collections.Generic;
using TortaliaSoftware.UserAgentParser;

namespace Examples
{
    /// <summary>
    /// Builds the small model that ships as 015_TortaliaSoftwareUserAgentParser/User-Agent-Parser.dat
    /// (Examples.exe useragent --build-model &lt;path&gt;): a handful of browser types, browsers, engines, operating
    /// systems, brands, models and cultures. Keys that are matched against the user agent are lower case.
    /// </summary>
    internal static class UserAgentModelBuilder
    {
        /// <summary>
        /// Returns a new Resource on every call with every collection assigned; MediaPlayerModels,
        /// SmartTvModels and UnknownModels are empty dictionaries rather than left unset.
        /// </summary>
        public static Resource Build()
        {
            // Worked cases from the tables: ipad and iphone are listed ahead of mobile, the mobile
            // entry lists android as an inclusion word, and the windows nt entry lists phone as an
            // exclusion word. An agent naming edg, chrome and safari resolves to Edge, since 80
            // beats 40 and 10, and one naming only chrome and safari resolves to Chrome. "windows
            // nt 6.1" maps to 7, and both "iphone os" and "cpu os" give iOS.
            return new Resource
            {
                // first key contained in the user agent decides the type
                BrowserTypeEntities = new Dictionary<string, BrowserTypeEntity>
                {
                    { "googlebot", Type(BrowserType.Crawler) },
                    { "bingbot", Type(BrowserType.Crawler) },
                    { "nintendo", Type(BrowserType.GameConsole) },
                    { "ipad", Type(BrowserType.Tablet) },
                    { "iphone", Type(BrowserType.Phone) },
                    { "mobile", new BrowserTypeEntity { BrowserType = BrowserType.Phone, InclusionWords = new List<string> { "android" } } },
                    { "windows nt", new BrowserTypeEntity { BrowserType = BrowserType.Desktop, ExclusionWords = new List<string> { "phone" } } },
                    { "macintosh", Type(BrowserType.Desktop) },
                    { "x11", Type(BrowserType.Desktop) }
                },
                TouchWords = new List<string> { "touch", "iphone", "ipad", "android" },
                IgnoreIdentifierWords = new List<string> { "build", "linux", "android", "mobile" },
                // earlier engines win
                LayoutEngines = new List<string> { "Trident", "AppleWebKit", "Presto", "Gecko", "KHTML" },
                // first key found wins
                Processors = new Dictionary<string, string>
                {
                    { "x86_64", "x64" }, { "win64", "x64" }, { "wow64", "x64" }, { "amd64", "x64" },
                    { "i686", "x86" }, { "armv7", "ARM" }, { "aarch64", "ARM64" }
                },
                // Linux must be last or Android is never found
                OperatingSystems = new Dictionary<string, string>
                {
                    { "iphone os", "iOS" }, { "cpu os", "iOS" }, { "android", "Android" }, { "windows", "Windows" },
                    { "mac os x", "Mac OS X" }, { "cros", "Chrome OS" }, { "linux", "Linux" }
                },
                AndroidVersions = new Dictionary<string, string>
                {
                    { "14", "Upside Down Cake" }, { "13", "Tiramisu" }, { "12", "Snow Cone" }, { "11", "Red Velvet Cake" }
                },
                WindowsVersions = new Dictionary<string, string>
                {
                    { "windows nt 10.0", "10" }, { "windows nt 6.3", "8.1" }, { "windows nt 6.2", "8" },
                    { "windows nt 6.1", "7" }, { "windows nt 5.1", "XP" }
                },
                Cultures = new List<string> { "en", "de", "fr", "es", "it", "ja" },
                Brands = new List<string> { "Apple", "Samsung", "Google", "Nintendo", "Microsoft" },
                GenericBrowserKeywords = new List<string> { "browser", "bot", "crawler", "spider" },
                // higher priority wins when several browsers are named
                AllBrowsersDictionary = new Dictionary<string, PriorityItem>
                {
                    { "googlebot", Browser("Googlebot", 90, BrowserType.Crawler) },
                    { "bingbot", Browser("Bingbot", 90, BrowserType.Crawler) },
                    { "edg", Browser("Edge", 80, BrowserType.Desktop) },
                    { "opr", Browser("Opera", 70, BrowserType.Desktop) },
                    { "nintendobrowser", Browser("NintendoBrowser", 60, BrowserType.GameConsole) },
                    { "firefox", Browser("Firefox", 50, BrowserType.Desktop) },
                    { "chrome", Browser("Chrome", 40, BrowserType.Desktop) },
                    { "safari", Browser("Safari", 10, BrowserType.Desktop) }
                },
                DefaultBrowsers = new List<string> { "Mozilla", "Opera" },
                BrowserCapabilities = new List<BrowserCapability>
                {
                    Capability("Cookies", "Supports cookies", ("chrome", 1m), ("firefox", 1m), ("safari", 1m), ("edge", 12m)),
                    Capability("Scripting", "Supports ECMAScript 2015 (ES6)", ("chrome", 51m), ("firefox", 54m), ("safari", 10m), ("edge", 15m))
                },
                VerboseBrowserNames = new Dictionary<string, string> { { "Mobile Safari", "Safari" } },
                GameConsoleModels = new Dictionary<string, Model>
                {
                    { "nintendo wiiu", Device("Nintendo", "WiiU", "Wii U", null, BrowserType.GameConsole) }
                },
                TabletModels = new Dictionary<string, Model>
                {
                    { "ipad", Device("Apple", "iPad", "iPad", "iOS", BrowserType.Tablet) }
                },
                MediaPlayerModels = new Dictionary<string, Model>(),
                SmartTvModels = new Dictionary<string, Model>(),
                PhoneModels = new Dictionary<string, Model>
                {
                    { "iphone", Device("Apple", "iPhone", "iPhone", "iOS", BrowserType.Phone) },
                    { "sm-s911b", Device("Samsung", "SM-S911B", "Galaxy S23", "Android", BrowserType.Phone) },
                    { "pixel 7", Device("Google", "Pixel 7", "Pixel 7", "Android", BrowserType.Phone) }
                },
                UnknownModels = new Dictionary<string, Model>()
            };
        }

        /// <summary>
        /// Wraps a bare device type with no inclusion or exclusion words, for keys that decide the
        /// type on their own.
        /// </summary>
        private static BrowserTypeEntity Type(BrowserType type)
        {
            return new BrowserTypeEntity { BrowserType = type };
        }

        /// <summary>
        /// Packs display name, priority and device type; the priorities used here range from 10 for
        /// Safari to 90 for the two crawlers.
        /// </summary>
        private static PriorityItem Browser(string name, int priority, BrowserType type)
        {
            return new PriorityItem { Name = name, Priority = priority, BrowserType = type };
        }

        /// <summary>
        /// Each tuple pairs a browser key with the lowest version that has the capability;
        /// Scripting, for example, needs Chrome 51 or Firefox 54. CategoryVersion is always "1.0"
        /// here.
        /// </summary>
        private static BrowserCapability Capability(string category, string capability, params (string Name, decimal MinimumVersion)[] browsers)
        {
            var result = new BrowserCapability { Category = category, CategoryVersion = "1.0", Capability = capability };
            foreach (var browser in browsers)
            {
                // Browsers is not assigned in this method, so Add relies on BrowserCapability
                // creating the list itself.
                result.Browsers.Add(new Browser { Name = browser.Name, MinimumVersion = browser.MinimumVersion });
            }
            return result;
        }

        /// <summary>
        /// The identifier doubles as ModelNumber, every model gets Priority 1, and operatingSystem
        /// may be null, as it is for the Wii U entry.
        /// </summary>
        private static Model Device(string brand, string identifier, string modelName, string operatingSystem, BrowserType type)
        {
            return new Model
            {
                Brand = brand,
                Identifier = identifier,
                ModelNumber = identifier,
                ModelName = modelName,
                OperatingSystem = operatingSystem,
                BrowserType = type,
                Priority = 1
            };
        }
    }
}
