// Stand-in for Toolbelt.Drawing's IconExtractor (third-party, not served here): writes the icon
// that System.Drawing associates with a file to a stream, as an .ico. Own code written from the
// caller (Dal.GetIconForFilePath); called members only.
using System.Drawing;
using System.IO;

namespace Toolbelt.Drawing
{
    public static class IconExtractor
    {
        public static void Extract1stIconTo(string filePath, Stream stream)
        {
            using (var icon = Icon.ExtractAssociatedIcon(filePath))
            {
                icon.Save(stream);
            }
        }
    }
}
