/*
 * Creates and caches one shared instance of the configuration, the Resource and each logic class,
 * each on its first request. Most logic classes take the Resource from GetResource in their
 * constructor, so requesting any of them also creates a default Resource if none was set.
 * SetResource replaces the cached Resource, but logic objects already built keep the one they
 * received, so a custom Resource has to be set before those logic objects are first requested.
 */
namespace TortaliaSoftware.UserAgentParser
{
    internal static class Factory
    {
        private static Resource _resource;
        private static ResourceLogic _resourceLogic;
        private static BrandLogic _brandLogic;
        private static ModelLogic _modelLogic;
        private static BrowserTypeLogic _browserTypeLogic;
        private static BrowserLogic _browserLogic;
        private static OperatingSystemLogic _operatingSystemLogic;
        private static ProcessorLogic _processorLogic;
        private static LayoutEngineLogic _layoutEngineLogic;
        private static CultureLogic _cultureLogic;
        private static TouchLogic _touchLogic;
        private static PostProcessingLogic _postProcessingLogic;
        private static Configuration _config;
        private static LastStrawLogic _lastStrawLogic;

        public static LastStrawLogic GetLastStrawLogic()
        {
            // The null-coalescing assignment returns the cached instance, or creates, stores and
            // returns a new one on the first call; later calls get the same object.
            return _lastStrawLogic ?? (_lastStrawLogic = new LastStrawLogic());
        }

        public static Configuration GetConfig()
        {
            return _config ?? (_config = new Configuration());
        }

        public static ResourceLogic GetResourceLogic()
        {
            // Unlike the other logic classes, ResourceLogic is built without the Resource.
            return _resourceLogic ?? (_resourceLogic = new ResourceLogic());
        }

        public static PostProcessingLogic GetPostProcessingLogic()
        {
            return _postProcessingLogic ?? (_postProcessingLogic = new PostProcessingLogic(GetResource()));
        }

        public static TouchLogic GetTouchLogic()
        {
            return _touchLogic ?? (_touchLogic = new TouchLogic(GetResource()));
        }

        public static CultureLogic GetCultureLogic()
        {
            return _cultureLogic ?? (_cultureLogic = new CultureLogic(GetResource()));
        }

        public static LayoutEngineLogic GetLayoutEngineLogic()
        {
            return _layoutEngineLogic ?? (_layoutEngineLogic = new LayoutEngineLogic(GetResource()));
        }

        public static ProcessorLogic GetProcessorLogic()
        {
            return _processorLogic ?? (_processorLogic = new ProcessorLogic(GetResource()));
        }

        public static OperatingSystemLogic GetOperatingSystemLogic()
        {
            return _operatingSystemLogic ?? (_operatingSystemLogic = new OperatingSystemLogic(GetResource()));
        }

        public static BrowserLogic GetBrowserLogic()
        {
            return _browserLogic ?? (_browserLogic = new BrowserLogic(GetResource()));
        }

        public static BrandLogic GetBrandLogic()
        {
            return _brandLogic ?? (_brandLogic = new BrandLogic(GetResource()));
        }

        public static ModelLogic GetModelLogic()
        {
            return _modelLogic ?? (_modelLogic = new ModelLogic(GetResource()));
        }

        public static BrowserTypeLogic GetBrowserTypeLogic()
        {
            return _browserTypeLogic ?? (_browserTypeLogic = new BrowserTypeLogic(GetResource()));
        }

        public static Resource GetResource()
        {
            // A default Resource is made only while none is cached, so one passed to SetResource
            // earlier is kept.
            if (_resource == null)
            {
                _resource = new Resource();
            }

            return _resource;
        }

        public static void SetResource(Resource resource)
        {
            // Passing null clears the cache, so the next GetResource call builds a fresh default
            // Resource.
            _resource = resource;
        }
    }
}
