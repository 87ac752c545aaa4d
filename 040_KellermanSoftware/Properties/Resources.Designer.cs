// Strongly typed access to Properties/Resources.resx (the .resx was missing from the part).
using System.Globalization;
using System.Resources;

namespace KellermanSoftware.FileSearchLibrary.Properties
{
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("KellermanSoftware.FileSearchLibrary.Properties.Resources", typeof(Resources).Assembly);
                }

                return _resourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Extensions of the text files searched by default, one a line.
        /// </summary>
        internal static string ValidExtensions
        {
            get { return ResourceManager.GetString("ValidExtensions", Culture); }
        }
    }
}
