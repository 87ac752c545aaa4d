using System.IO;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Settings of the Lite storages
    /// </summary>
    public static class ConfigurationLite
    {
        /// <summary>
        /// The folder a new IOStorage starts in; the working folder unless set
        /// </summary>
        public static string StorageDiretory { get; set; } = Directory.GetCurrentDirectory();
    }
}
