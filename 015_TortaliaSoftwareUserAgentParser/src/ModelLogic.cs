using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.UserAgentParser
{
    // Parses the model name and number from the device info
    internal class ModelLogic
    {
        /// <summary>
        /// Shared with the other logic classes; AddModel mutates it, so model changes made here are
        /// seen by every later lookup.
        /// </summary>
        Resource _resource;
        private IdentifierLogic _identifierLogic;

        public ModelLogic(Resource resource)
        {
            _resource = resource;
            _identifierLogic = new IdentifierLogic();
        }

        /// <summary>
        /// Identifier lookup wins; the model number is only guessed from the text when no known
        /// identifier matched, and a match leaves ModelNumber as the model's own value.
        /// </summary>
        public void GetModel(DeviceInformation info)
        {
            //Find the model, BrowserType and Brand based on previously collected HashSet entries.
            if (FindByIdentifier(info))
            {
                return;
            }

            // Unknown type gets the basic number search, any resolved type the advanced one.
            if (info.BrowserType == BrowserType.Unknown)
            {
                info.ModelNumber = _identifierLogic.GetModelNumber(info.UserAgentLower, info.BrandName);
            }
            else
            {
                info.ModelNumber = _identifierLogic.GetAdvancedModelNumber(info.UserAgentLower, info.BrandName);
            }
        }

        //Find the model, BrowserType and Brand based on previously collected HashSet entries.
        private bool FindByIdentifier(DeviceInformation info)
        {
            //Don't allow 0 because this is not a priority we could find
            int priority = -1;

            // Multi-word identifiers are checked before single words. Both passes share one
            // running priority, so a later match replaces an earlier one only with a strictly
            // higher priority.
            var identifierStringsWithSpaces = GetIdentifiersWithSpaces(info.BrowserType);

            //Generate a list of words that match in both the user agent and the HashSet
            //Words with spaces. We are looking for these model names as they appear in our entries.
            foreach (var word in info.ModelWordsWithSpaces.Intersect(identifierStringsWithSpaces))
            {
                // The returned priority carries forward so that, for example, a match of priority
                // 5 followed by one of priority 3 keeps the first.
                priority = SetByIdentifier(info, word, priority);
            }

            // BrowserType may already have been changed by a match in the first pass, so this set
            // can belong to a different device type than the first one.
            var identifierStringsNoSpaces = GetIdentifiersWithoutSpaces(info.BrowserType);

            //Words without spaces. We are looking for word as they appear in the identifier HashSets
            foreach (var word in info.UserAgentWords.Intersect(identifierStringsNoSpaces))
            {
                priority = SetByIdentifier(info, word, priority);
            }

            // Any accepted match sets priority to at least zero only if model priorities are zero
            // or more; a model with a negative priority can never be accepted.
            return priority > -1;
        }

        /// <summary>
        /// The words in the HashSet may map to more than one model.  This is because product
        /// names repeat all over the place. Use the highest priority model found.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="identifier"></param>
        /// <param name="priority"></param>
        private int SetByIdentifier(DeviceInformation info, string identifier, int priority)
        {
            // Throws NotSupportedException for types such as Desktop or Crawler, so callers must
            // only reach this with a device type or Unknown.
            Dictionary<string, Model> models = GetModels(info.BrowserType);

            Model primaryModel;

            if (models.ContainsKey(identifier))
            {
                primaryModel = models[identifier];
            }
            else
            {
                // Falls back to the merged set, which holds game consoles, media players and
                // unknown models only, not phones, tablets or smart TVs.
                if (!_resource.AllModels.ContainsKey(identifier))
                    return priority;

                //Not found for this device type, try all models
                primaryModel = _resource.AllModels[identifier];
            }

            // Equal priority is rejected, so among ties the first identifier matched stays.
            if (primaryModel.Priority <= priority)
                return priority;

            //Set if not null, for example Linux, put Linux on a Nook
            if (primaryModel.Brand != null)
                info.BrandName = primaryModel.Brand;

            // OverrideBrowserType, when set, replaces the model's own type; later passes then use
            // the new type's dictionaries.
            info.BrowserType = primaryModel.OverrideBrowserType ?? primaryModel.BrowserType;
            info.ModelName = primaryModel.ModelName;
            info.Identifier = primaryModel.Identifier;

            info.ModelNumber = primaryModel.ModelNumber;
            // The model's property dictionary is assigned by reference, not copied.
            info.ModelPropertyDictionary = primaryModel.ModelProperties;

            // An empty browser name on the model leaves the already detected one in place.
            if (!string.IsNullOrEmpty(primaryModel.BrowserName))
                info.BrowserName = primaryModel.BrowserName;

            priority = primaryModel.Priority;

            return priority;
        }

        /// <summary>
        /// Returns the model based on the device type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private Dictionary<string, Model> GetModels(BrowserType type)
        {
            // Unknown maps to the merged AllModels; every type without a case throws.
            switch (type)
            {
                case BrowserType.Phone:
                    return _resource.PhoneModels;
                case BrowserType.Tablet:
                    return _resource.TabletModels;
                case BrowserType.MediaPlayer:
                    return _resource.MediaPlayerModels;
                case BrowserType.GameConsole:
                    return _resource.GameConsoleModels;
                case BrowserType.SmartTv:
                    return _resource.SmartTvModels;
                case BrowserType.Unknown:
                    return _resource.AllModels;
                default:
                    throw new System.NotSupportedException($"Unknown models for type {type}");
            }
        }

        /// <summary>
        /// Gets the identifiers for this device type that do NOT have spaces. These identifiers
        /// are physical devices (word in user agent) that may be in multiple product names.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private HashSet<string> GetIdentifiersWithoutSpaces(BrowserType type)
        {
            // Must stay in step with GetModels and GetIdentifiersWithSpaces so that a word found
            // here has a matching dictionary entry.
            switch (type)
            {
                case BrowserType.Phone:
                    return _resource.PhonesHashset;
                case BrowserType.Tablet:
                    return _resource.TabletsHashset;
                case BrowserType.MediaPlayer:
                    return _resource.MediaPlayersHashset;
                case BrowserType.GameConsole:
                    return _resource.GameConsolesHashset;
                case BrowserType.SmartTv:
                    return _resource.SmartTvsHashset;
                case BrowserType.Unknown:
                    return _resource.AllModelsHashSet;
                default:
                    throw new System.NotSupportedException($"Unknown physical identifier for type {type}");
            }
        }

        /// <summary>
        /// Gets the identifiers for this device type that have spaces. These identifier
        /// are physical devices (word in user agent) that may be in multiple product names.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private HashSet<string> GetIdentifiersWithSpaces(BrowserType type)
        {
            switch (type)
            {
                case BrowserType.Phone:
                    return _resource.PhonesWithSpaces;
                case BrowserType.Tablet:
                    return _resource.TabletsWithSpaces;
                case BrowserType.MediaPlayer:
                    return _resource.MediaPlayersWithSpaces;
                case BrowserType.GameConsole:
                    return _resource.GameConsolesWithSpaces;
                case BrowserType.SmartTv:
                    return _resource.SmartTvsWithSpaces;
                case BrowserType.Unknown:
                    return _resource.AllModelsWithSpaces;
                default:
                    throw new System.NotSupportedException($"Unknown physical identifier for type {type}");
            }
        }

        /// <summary>
        /// Adds an identifier to resource models
        /// </summary>
        /// <param name="info"></param>
        public void AddModel(DeviceInformation info)
        {
            // OverrideBrowserType, BrowserName and ModelProperties are not copied onto the new
            // model.
            var model = new Model();
            model.ModelNumber = info.ModelNumber;
            model.Brand = info.BrandName;
            model.BrowserType = info.BrowserType;
            model.ModelName = info.ModelName;
            model.Identifier = info.Identifier;


            switch (info.BrowserType)
            {
                case BrowserType.GameConsole:
                    // Dictionary.Add throws on a duplicate key; call IdentifierExists first.
                    // Identifier must not be null.
                    _resource.GameConsoleModels.Add(info.Identifier.ToLower(), model);
                    break;
                case BrowserType.Tablet:
                    _resource.TabletModels.Add(info.Identifier.ToLower(), model);
                    break;
                case BrowserType.MediaPlayer:
                    _resource.MediaPlayerModels.Add(info.Identifier.ToLower(), model);
                    break;
                case BrowserType.SmartTv:
                    _resource.SmartTvModels.Add(info.Identifier.ToLower(), model);
                    break;
                case BrowserType.Phone:
                    _resource.PhoneModels.Add(info.Identifier.ToLower(), model);
                    break;
                default:
                    throw new System.NotSupportedException($"Unsupported for AddModel: {info.BrowserType}");
            }

            // Rebuilds every derived set and AllModels from scratch so the new key becomes
            // searchable; this is a full rebuild per added model.
            _resource.FillInternal();
        }

        public bool IdentifierExists(DeviceInformation info)
        {
            switch (info.BrowserType)
            {
                case BrowserType.GameConsole:
                    // Keys are compared in lower case, matching how AddModel stores them.
                    return _resource.GameConsoleModels.ContainsKey(info.Identifier.ToLower());

                case BrowserType.Tablet:
                    return _resource.TabletModels.ContainsKey(info.Identifier.ToLower());

                case BrowserType.MediaPlayer:
                    return _resource.MediaPlayerModels.ContainsKey(info.Identifier.ToLower());

                case BrowserType.SmartTv:
                    return _resource.SmartTvModels.ContainsKey(info.Identifier.ToLower());

                case BrowserType.Phone:
                    return _resource.PhoneModels.ContainsKey(info.Identifier.ToLower());

                // Unknown is not supported here, unlike in the lookup methods.
                default:
                    throw new System.NotSupportedException($"Unsupported for IdentifierExists: {info.BrowserType}");
            }
        }
    }
}
