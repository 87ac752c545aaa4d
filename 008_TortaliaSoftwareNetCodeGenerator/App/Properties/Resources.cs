using System.Drawing;
using System.Globalization;
using System.Resources;

namespace TortaliaSoftware.NetCodeGenerator.Properties
{
    /// <summary>
    /// The images of the program's dialogs (Properties/Resources.resx: blank placeholders). 047's
    /// dialogs name this class under both TortaliaSoftware.NetCodeGenerator.Properties and
    /// KellermanSoftware.NetCodeGenerator.Properties.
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
                    resourceMan = new ResourceManager("TortaliaSoftware.NetCodeGenerator.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap Exit16x16
        {
            get { return (Bitmap)ResourceManager.GetObject("Exit16x16", resourceCulture); }
        }

        internal static Bitmap PrimaryKey16x16
        {
            get { return (Bitmap)ResourceManager.GetObject("PrimaryKey16x16", resourceCulture); }
        }

        internal static Bitmap ForeignKey16x16
        {
            get { return (Bitmap)ResourceManager.GetObject("ForeignKey16x16", resourceCulture); }
        }

        internal static Bitmap Index16x16
        {
            get { return (Bitmap)ResourceManager.GetObject("Index16x16", resourceCulture); }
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

        internal static Bitmap ok
        {
            get { return (Bitmap)ResourceManager.GetObject("ok", resourceCulture); }
        }

        internal static Bitmap clear
        {
            get { return (Bitmap)ResourceManager.GetObject("clear", resourceCulture); }
        }

        internal static Bitmap data_new
        {
            get { return (Bitmap)ResourceManager.GetObject("data_new", resourceCulture); }
        }

        internal static Bitmap database_connect
        {
            get { return (Bitmap)ResourceManager.GetObject("database_connect", resourceCulture); }
        }

        internal static Bitmap document_plain_new
        {
            get { return (Bitmap)ResourceManager.GetObject("document_plain_new", resourceCulture); }
        }

        internal static Bitmap floppy_disk_blue
        {
            get { return (Bitmap)ResourceManager.GetObject("floppy_disk_blue", resourceCulture); }
        }

        internal static Bitmap folder_document
        {
            get { return (Bitmap)ResourceManager.GetObject("folder_document", resourceCulture); }
        }
    }
}
