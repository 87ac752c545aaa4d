using System.Windows;
using TortaliaSoftware.Common;
using TortaliaSoftware.OrthogonalSecurity;

namespace KellermanSoftware.CheapReportsForShopify
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
