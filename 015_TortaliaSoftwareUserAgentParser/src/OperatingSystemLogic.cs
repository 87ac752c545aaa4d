namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Used to determine the operating system and version of the operating system for this device
    /// </summary>
    internal class OperatingSystemLogic
    {
        private readonly Resource _resource;

        public OperatingSystemLogic(Resource resource)
        {
            _resource = resource;
        }

        public void GetOperatingSystem(DeviceInformation info)
        {
            string foundOsKey = null;
            int position = -1;

            //We can't just do an intersect, we have to find the index, so go through the dictionary
            //in order and stop at the first key found
            foreach (var osKey in _resource.OperatingSystems.Keys)
            {
                // Dictionary order decides which OS wins, so Linux must come after Android, as the
                // resource notes.
                position = Common.FastIndexOf(info.UserAgentLower, osKey);
                if (position >= 0)
                {
                    info.OperatingSystem = _resource.OperatingSystems[osKey];
                    foundOsKey = osKey;
                    break;
                }
            }

            if (position >= 0)
            {
                // Windows takes its version from a lookup table, not from the text after the key.
                if (info.OperatingSystem == "Windows")
                {
                    SetWindowsVersion(info);
                }
                else
                {
                    SetVersion(info, position, foundOsKey);
                }

                // Applied after versioning: a tablet reporting Mac OS X is reported as iOS but
                // keeps the version parsed.
                if (info.OperatingSystem == "Mac OS X" && info.BrowserType == BrowserType.Tablet)
                {
                    info.OperatingSystem = "iOS";
                }

                // Chrome OS and other operating systems we've converted
                // to Linux can contain GNU inside the User Agent string.
                if (info.OperatingSystem == "GNU")
                {
                    info.OperatingSystem = "Linux";
                }
            }
        }

        private void SetWindowsVersion(DeviceInformation info)
        {
            //Check for windows versions
            foreach (var windowsVersion in _resource.WindowsVersions)
            {
                if (Common.FastContains(info.UserAgentLower, windowsVersion.Key))
                {
                    info.OperatingSystemVersion = windowsVersion.Value;
                    return;
                }
            }
        }

        private void SetVersion(DeviceInformation info, int position, string osKey)
        {
            //Position 
            var start = position + osKey.Length + 1;

            // A ';' right after the key means no version follows.
            if (start == 0 || start > info.UserAgent.Length || info.UserAgent[start - 1] == ';')
            {
                return;
            }

            //Move past any spaces
            var end = Common.FindEnd(info.UserAgent, start, true);

            // When no end is found the version is left unset and the check below clears any value.
            if (end >= 0)
            {
                // Underscore versions such as 10_15_7 become 10.15.7.
                info.OperatingSystemVersion = Common.TrimChars(info.UserAgent.Substring(start, end - start)).Replace('_', '.');
            }

            // Anything other than digits and periods, including a value left from earlier, is
            // discarded.
            if (!Common.IsNumbersAndPeriods(info.OperatingSystemVersion))
            {
                info.OperatingSystemVersion = null;
            }
        }
    }
}
