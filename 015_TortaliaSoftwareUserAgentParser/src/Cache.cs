/*
 * Parsed results are looked up by Get and stored by Set. Once the count reaches MaxCacheItems, Set
 * stores nothing more; no code here removes an entry, so the cache keeps the first distinct agents
 * it sees.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// A process-wide cache of parsed results keyed by the lower-cased user agent; access to the
    /// Dictionary is guarded by a lock.
    /// </summary>
    internal static class Cache
    {
        private static readonly Dictionary<string, DeviceInformation> _devices;

        private static readonly object _lock = new object();

        /// <summary>
        /// Zero or less turns off both Get and Set; the static constructor sets it to 100.
        /// </summary>
        public static int MaxCacheItems { get; set; }

        static Cache()
        {
            _devices = new Dictionary<string, DeviceInformation>();
            MaxCacheItems = 100;
        }

        internal static DeviceInformation Get(string userAgent)
        {
            if (MaxCacheItems <= 0)
            {
                return null;
            }

            // Set keys by device.UserAgentLower, so that value must be lower-cased the same way
            // for lookups to hit.
            string key = userAgent.ToLower();

            lock (_lock)
            {
                if (!_devices.ContainsKey(key))
                {
                    return null;
                }

                return _devices[key];
            }
        }

        internal static void Set(DeviceInformation device)
        {
            if (MaxCacheItems <= 0)
            {
                return;
            }

            lock (_lock)
            {
                if (_devices.Count >= MaxCacheItems)
                {
                    return;
                }

                // For a duplicate key the first stored result is kept, and Add is never given an
                // existing key.
                if (_devices.ContainsKey(device.UserAgentLower))
                {
                    return;
                }

                _devices.Add(device.UserAgentLower, device);
            }
        }

    }
}
