using System.IO;
using System.Reflection;

namespace TortaliaSoftware.NetPasswordGenerator.Properties
{
    /// <summary>
    /// The library's resources: popular is the newline separated list of popular words (Resources/popular.txt)
    /// </summary>
    internal class Resources
    {
        internal static string popular
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("TortaliaSoftware.NetPasswordGenerator.Properties.Resources.popular.txt"))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
