namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Used to determine the processor type 
    /// </summary>
    internal class ProcessorLogic
    {
        private readonly Resource _resource;

        /// <summary>
        /// Used to determine the processor type 
        /// </summary>
        /// <param name="resource"></param>
        public ProcessorLogic(Resource resource)
        {
            _resource = resource;
        }

        /// <summary>
        /// Used to determine the processor type 
        /// </summary>
        /// <param name="info"></param>
        public void GetProcessor(DeviceInformation info)
        {
            //Find platform key words in the user agent, subtle but important. We can't use
            //hashset contains when the text has spaces, like 64 bit so doing this iteration
            //and comparison instead.
            foreach (var platformKey in _resource.Processors.Keys)
            {
                // The first key found in dictionary order wins, so more specific keys must come
                // before shorter ones that they contain.
                if (Common.FastContains(info.UserAgentLower, platformKey))
                {
                    info.ProcessorType = _resource.Processors[platformKey];

                    return;
                }
            }
        }
    }
}
