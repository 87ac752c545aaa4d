using System.Drawing;

namespace TortaliaSoftware.EasyDatabaseCreator.Properties
{
    /// <summary>
    /// The images the windows show. The part holds no image files, so each is a blank (transparent)
    /// placeholder of the size its name gives.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap NewDocument32x32
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap OpenDocument32x32
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap OpenDatabase32x32
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap button_ok
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap Exit16x16
        {
            get { return new Bitmap(16, 16); }
        }
    }
}
