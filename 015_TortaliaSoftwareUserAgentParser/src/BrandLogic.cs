/*
 * Sets a device's brand by finding the first user-agent word that is also a known brand key and
 * looking up its brand name; if no word matches, BrandName keeps its value.
 */
using System.Linq;

namespace TortaliaSoftware.UserAgentParser
{
    internal class BrandLogic
    {
        private readonly Resource _resource;

        public BrandLogic(Resource resource)
        {
            _resource = resource;
        }

        public void GetBrand(DeviceInformation info)
        {
            var result = info.UserAgentWords.Intersect(_resource.BrandsHashSet).FirstOrDefault();

            if (!string.IsNullOrEmpty(result))
            {
                info.BrandName = _resource.BrandDictionary[result];
            }
        }
    }
}
