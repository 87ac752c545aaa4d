using System;
using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Represents the browsers.xml, the embedded resource loaded to parse the UserAgent
    /// </summary>
    [Serializable]
    public class Resource
    {
        /// <summary>
        /// Contains the list of browser types keyed by the key attribute of browsertypeentity in the xml
        /// </summary>
        public Dictionary<string, BrowserTypeEntity> BrowserTypeEntities { get; set; }

        /// <summary>
        /// Words that indicate a touch device
        /// </summary>
        public List<string> TouchWords { get; set; }

        /// <summary>
        /// Words to ignore as identifiers
        /// </summary>
        public List<string> IgnoreIdentifierWords { get; set; }

        /// <summary>
        /// Layout engines that are known to be used
        /// </summary>
        public List<string> LayoutEngines { get; set; }

        /// <summary>
        /// Processor types that are known to be used
        /// </summary>
        public Dictionary<string, string> Processors { get; set; }

        /// <summary>
        /// Operating systems that are known to be used. Linux must be last or we can't parse Android!
        /// </summary>
        public Dictionary<string, string> OperatingSystems { get; set; }

        /// <summary>
        /// Android versions that are known to be used
        /// </summary>
        public Dictionary<string, string> AndroidVersions { get; set; }

        /// <summary>
        /// Windows versions that are known to be used
        /// </summary>
        public Dictionary<string, string> WindowsVersions { get; set; }

        /// <summary>
        /// Language codes
        /// </summary>
        public List<string> Cultures { get; set; }

        /// <summary>
        /// Brand names that are known to be used
        /// </summary>
        public List<string> Brands { get; set; }

        /// <summary>
        /// Keywords that apply to all browsers, for example browser = compatible
        /// </summary>
        public List<string> GenericBrowserKeywords { get; set; }

        /// <summary>
        /// All browsers across all types mapped to a priority
        /// </summary>
        public Dictionary<string, PriorityItem> AllBrowsersDictionary { get; set; }

        /// <summary>
        /// Known default browsers
        /// </summary>
        public List<string> DefaultBrowsers { get; set; }

        /// <summary>
        /// Properties, like cookies, paths, java, frames, etc for each browser
        /// </summary>
        public List<BrowserCapability> BrowserCapabilities { get; set; }

        /// <summary>
        /// Verbose (long) browser names mapped to a short name, ex: Skype for Linux Public preview = Skype
        /// </summary>
        public Dictionary<string, string> VerboseBrowserNames { get; set; }

        /// <summary>
        /// All game consoles model names known for this parser after getting Cultures info
        /// </summary>
        public Dictionary<string, Model> GameConsoleModels { get; set; }

        /// <summary>
        /// All tablets model names known for this parser after getting Cultures info
        /// </summary>
        public Dictionary<string, Model> TabletModels { get; set; }

        /// <summary>
        /// All media player model names known for this parser after getting Cultures info
        /// </summary>
        public Dictionary<string, Model> MediaPlayerModels { get; set; }

        /// <summary>
        /// All smart tv model names known for this parser after getting Cultures info
        /// </summary>
        public Dictionary<string, Model> SmartTvModels { get; set; }

        /// <summary>
        /// All phone model names known for this parser after getting Cultures info
        /// </summary>
        public Dictionary<string, Model> PhoneModels { get; set; }

        /// <summary>
        /// All unknown model names known for this parser after getting Cultures info
        /// </summary>
        public Dictionary<string, Model> UnknownModels { get; set; }

        /// <summary>
        /// Merged models used when the device type is unknown
        /// </summary>
        internal Dictionary<string, Model> AllModels { get; set; }

        #region Properties to be set internally after the resource is loaded

        /// <summary>
        /// Browsers with no spaces
        /// </summary>
        internal HashSet<string> AllBrowsersHashSet { get; set; }

        /// <summary>
        /// Browsers with spaces
        /// </summary>
        internal HashSet<string> AllBrowsersWithSpaces { get; set; }

        /// <summary>
        /// Lowercase layout engine names
        /// </summary>
        internal HashSet<string> LayoutHashSet { get; set; }

        /// <summary>
        /// Layout engines keyed by lowercase name, with their priority
        /// </summary>
        internal Dictionary<string, PriorityItem> LayoutDictionary { get; set; }

        /// <summary>
        /// Known default browsers to lower
        /// </summary>
        internal List<string> DefaultBrowsersLower { get; set; }

        /// <summary>
        /// Properties, like cookies, paths, java, frames, etc for each browser. 
        /// Converted Into flatter capabilities browser.flatbrowserproperties["safari"]
        /// With just a simple version and name and minimum version for example : Category="General Display or Output Features", CategoryVersion="2.0", Capability="Supports Cascading Style Sheets; level 1 (CSS1)", MinimumVersion=3.0
        /// </summary>
        internal Dictionary<string, List<FlatBrowserProperty>> FlatBrowserProperties { get; set; }

        /// <summary>
        /// Brand names with no spaces
        /// </summary>
        internal HashSet<string> BrandsHashSet { get; set; }

        /// <summary>
        /// Brand names keyed by lowercase name
        /// </summary>
        internal Dictionary<string, string> BrandDictionary { get; set; }

        /// <summary>
        /// Brand names with spaces
        /// </summary>
        internal HashSet<string> BrandsWithSpaces { get; set; }

        /// <summary>
        /// Touch words to speed lookup
        /// </summary>
        internal HashSet<string> TouchWordsHashSet { get; set; }

        /// <summary>
        /// Ignore words to speed lookup
        /// </summary>
        internal HashSet<string> IgnoreIdentifierWordsHashSet { get; set; }

        /// <summary>
        /// Phone names with spaces
        /// </summary>
        internal HashSet<string> PhonesWithSpaces { get; set; }

        /// <summary>
        /// Phone names with no spaces
        /// </summary>
        internal HashSet<string> PhonesHashset { get; set; }

        /// <summary>
        /// Tablet names with spaces
        /// </summary>
        internal HashSet<string> TabletsWithSpaces { get; set; }

        /// <summary>
        /// Tablet names with no spaces
        /// </summary>
        internal HashSet<string> TabletsHashset { get; set; }

        /// <summary>
        /// Smart tv names with spaces
        /// </summary>
        internal HashSet<string> SmartTvsWithSpaces { get; set; }

        /// <summary>
        /// Smart tv names with no spaces
        /// </summary>
        internal HashSet<string> SmartTvsHashset { get; set; }

        /// <summary>
        /// Game console names with spaces
        /// </summary>
        internal HashSet<string> GameConsolesWithSpaces { get; set; }

        /// <summary>
        /// Game console names with no spaces
        /// </summary>
        internal HashSet<string> GameConsolesHashset { get; set; }

        /// <summary>
        /// Media player names with spaces
        /// </summary>
        internal HashSet<string> MediaPlayersWithSpaces { get; set; }

        /// <summary>
        /// Media player names with no spaces
        /// </summary>
        internal HashSet<string> MediaPlayersHashset { get; set; }

        /// <summary>
        /// All model names with no spaces
        /// </summary>
        internal HashSet<string> AllModelsHashSet { get; set; }

        /// <summary>
        /// All model names with spaces
        /// </summary>
        internal HashSet<string> AllModelsWithSpaces { get; set; }

        #endregion

        /// <summary>
        /// Call after deserializing and setting the Cultures attribute
        /// </summary>
        internal void FillInternal()
        {
            // Order matters: FillAllModels must run before FillHashSets, because the model sets
            // read AllModels. Running it again replaces every derived set.
            BuildBrowserLists();
            FillLower();
            FillAllModels();
            FillFlatCapabilities();
            FillHashSets();
        }

        /// <summary>
        /// Build the browser list of names and type names
        /// </summary>
        private void BuildBrowserLists()
        {
            //For hashsets, we need to lowercase all entries
            AllBrowsersHashSet = new HashSet<string>();
            AllBrowsersWithSpaces = new HashSet<string>();

            AddToAllBrowsers();
        }

        /// <summary>
        /// Create a dictionary of all browsers found in the Browsers.tsv
        /// </summary>
        private void AddToAllBrowsers()
        {
            if (AllBrowsersDictionary == null)
            {
                AllBrowsersDictionary = new Dictionary<string, PriorityItem>();
            }

            // Names are split by SplitRegex: those without a separator go into the single-word
            // set, the rest into the multi-word set, both in lower case.
            foreach (var name in AllBrowsersDictionary.Keys.Where(o => !Common.SplitRegex.IsMatch(o)).Select(o => o.ToLower()))
            {
                AllBrowsersHashSet.Add(name);
            }

            foreach (var name in AllBrowsersDictionary.Keys.Where(o => Common.SplitRegex.IsMatch(o)).Select(o => o.ToLower()))
            {
                AllBrowsersWithSpaces.Add(name);
            }
        }

        /// <summary>
        /// Maps lower-case keys to the original casing; the first spelling wins when two entries
        /// differ only in case.
        /// </summary>
        private Dictionary<string, string> ListToDictionary(List<string> list)
        {
            var result = new Dictionary<string, string>();

            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                var key = list[i].ToLower();
                if (!result.ContainsKey(key))
                {
                    result.Add(key, list[i]);
                }
            }

            return result;
        }

        private void FillHashSets()
        {
            TouchWordsHashSet = ListToHashSet(TouchWords);
            IgnoreIdentifierWordsHashSet = ListToHashSet(IgnoreIdentifierWords);
            BrandsHashSet = ListToHashSet(Brands);
            BrandDictionary = ListToDictionary(Brands);

            // Unlike the other sets, these multi-word brands keep their original casing.
            BrandsWithSpaces = new HashSet<string>(Brands.Where(o => Common.SplitRegex.IsMatch(o)));

            FillModelHashsets();
        }

        private HashSet<string> ListToHashSet(IEnumerable<string> list)
        {
            // Entries with a separator are left out entirely, and duplicates after lower-casing
            // collapse.
            return new HashSet<string>(list.Where(o => !Common.SplitRegex.IsMatch(o)).Select(o => o.ToLower()).ToList());
        }

        private void FillFlatCapabilities()
        {
            FlatBrowserProperties = new Dictionary<string, List<FlatBrowserProperty>>();

            foreach (var cap in BrowserCapabilities)
            {
                foreach (var browser in cap.Browsers)
                {
                    // Keyed by the browser name exactly as given, without lower-casing.
                    if (!FlatBrowserProperties.ContainsKey(browser.Name))
                    {
                        FlatBrowserProperties.Add(browser.Name, new List<FlatBrowserProperty>());
                    }

                    var item = new FlatBrowserProperty();
                    item.Category = cap.Category;
                    item.CategoryVersion = cap.CategoryVersion;
                    item.Capability = cap.Capability;
                    item.MinimumVersion = browser.MinimumVersion;

                    FlatBrowserProperties[browser.Name].Add(item);
                }
            }
        }

        private void FillModelHashsets()
        {
            //Phone
            PhonesHashset = FillModelHashsetNoSpaces(PhoneModels);

            PhonesWithSpaces = FillModelHashsetWithSpaces(PhoneModels);

            //Tablet
            TabletsHashset = FillModelHashsetNoSpaces(TabletModels);

            TabletsWithSpaces = FillModelHashsetWithSpaces(TabletModels);

            //Smart Tv
            SmartTvsHashset = FillModelHashsetNoSpaces(SmartTvModels);

            SmartTvsWithSpaces = FillModelHashsetWithSpaces(SmartTvModels);

            //GameConsole
            GameConsolesHashset = FillModelHashsetNoSpaces(GameConsoleModels);
            GameConsolesWithSpaces = FillModelHashsetWithSpaces(GameConsoleModels);

            //MediaPlayer
            MediaPlayersHashset = FillModelHashsetNoSpaces(MediaPlayerModels);

            MediaPlayersWithSpaces = FillModelHashsetWithSpaces(MediaPlayerModels);

            //All
            AllModelsHashSet = FillModelHashsetNoSpaces(AllModels);

            AllModelsWithSpaces = FillModelHashsetWithSpaces(AllModels);
        }

        private HashSet<string> FillModelHashsetNoSpaces(Dictionary<string, Model> models)
        {
            return new HashSet<string>(models.Keys.Where(o => !Common.SplitRegex.IsMatch(o)).Select(o => o.ToLower()).ToList());
        }

        private HashSet<string> FillModelHashsetWithSpaces(Dictionary<string, Model> models)
        {
            return new HashSet<string>(models.Keys.Where(o => Common.SplitRegex.IsMatch(o)).Select(o => o.ToLower()).ToList());
        }

        /// <summary>
        /// Dictionary.Add throws if two of the merged collections share a key. Phone, tablet and
        /// smart TV models are not merged in.
        /// </summary>
        private void FillAllModels()
        {
            AllModels = new Dictionary<string, Model>();

            //Merge in all model types
            foreach (var model in GameConsoleModels)
            {
                AllModels.Add(model.Key, model.Value);
            }

            foreach (var model in MediaPlayerModels)
            {
                AllModels.Add(model.Key, model.Value);
            }

            foreach (var model in UnknownModels)
            {
                AllModels.Add(model.Key, model.Value);
            }
        }

        private List<string> ListToLower(IEnumerable<string> sourceList)
        {
            return sourceList.Select(item => item.ToLower()).ToList();
        }

        /// <summary>
        /// We want to avoid calling ToLower on large collections
        /// </summary>
        private void FillLower()
        {
            //Layout engines
            LayoutHashSet = new HashSet<string>(LayoutEngines.Select(o => o.ToLower()));

            LayoutDictionary = new Dictionary<string, PriorityItem>();

            for (int c = 0; c < LayoutEngines.Count; c++)
            {
                // Earlier list entries rank higher: with 3 engines the priorities are 3, 2, 1. Add
                // throws on a duplicate engine name after lower-casing.
                var item = new PriorityItem { Name = LayoutEngines[c], Priority = LayoutEngines.Count - c };
                LayoutDictionary.Add(LayoutEngines[c].ToLower(), item);
            }

            //Default browsers
            DefaultBrowsersLower = ListToLower(DefaultBrowsers);
        }
    }
}
