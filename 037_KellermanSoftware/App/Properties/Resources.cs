using System.Drawing;
using System.Globalization;
using System.Resources;

namespace TortaliaSoftware.DatabaseSearcher.Properties
{
    /// <summary>
    /// The images of the main window's buttons and menus (Properties/Resources.resx: blank placeholders).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("TortaliaSoftware.DatabaseSearcher.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap Add16x16
        {
            get { return (Bitmap)ResourceManager.GetObject("Add16x16", resourceCulture); }
        }

        internal static Bitmap Cancel
        {
            get { return (Bitmap)ResourceManager.GetObject("Cancel", resourceCulture); }
        }

        internal static Bitmap Clipboard
        {
            get { return (Bitmap)ResourceManager.GetObject("Clipboard", resourceCulture); }
        }

        internal static Bitmap Search
        {
            get { return (Bitmap)ResourceManager.GetObject("Search", resourceCulture); }
        }

        internal static Bitmap SelectAll
        {
            get { return (Bitmap)ResourceManager.GetObject("SelectAll", resourceCulture); }
        }

        internal static Bitmap SelectNone
        {
            get { return (Bitmap)ResourceManager.GetObject("SelectNone", resourceCulture); }
        }

        internal static Bitmap button_ok
        {
            get { return (Bitmap)ResourceManager.GetObject("button_ok", resourceCulture); }
        }

        internal static Bitmap clear
        {
            get { return (Bitmap)ResourceManager.GetObject("clear", resourceCulture); }
        }

        internal static Bitmap copy
        {
            get { return (Bitmap)ResourceManager.GetObject("copy", resourceCulture); }
        }

        internal static Bitmap database_connect
        {
            get { return (Bitmap)ResourceManager.GetObject("database_connect", resourceCulture); }
        }

        internal static Bitmap delete
        {
            get { return (Bitmap)ResourceManager.GetObject("delete", resourceCulture); }
        }

        internal static Bitmap excel_icon
        {
            get { return (Bitmap)ResourceManager.GetObject("excel_icon", resourceCulture); }
        }

        internal static Bitmap reset
        {
            get { return (Bitmap)ResourceManager.GetObject("reset", resourceCulture); }
        }

        internal static Bitmap schoolboy
        {
            get { return (Bitmap)ResourceManager.GetObject("schoolboy", resourceCulture); }
        }

        internal static Bitmap text
        {
            get { return (Bitmap)ResourceManager.GetObject("text", resourceCulture); }
        }

        internal static Bitmap user
        {
            get { return (Bitmap)ResourceManager.GetObject("user", resourceCulture); }
        }

        internal static Bitmap users
        {
            get { return (Bitmap)ResourceManager.GetObject("users", resourceCulture); }
        }

        internal static Bitmap users_family
        {
            get { return (Bitmap)ResourceManager.GetObject("users_family", resourceCulture); }
        }
    }
}
