using System.Configuration;

namespace KellermanSoftware.CheapReportsForShopify.Properties
{
    /// <summary>
    /// The program's user settings (it keeps none yet beyond the licence mode in ApplicationSettings)
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }
    }
}
