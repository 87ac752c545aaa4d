using System.Windows;
using TortaliaSoftware.Common;
using TortaliaSoftware.OrthogonalSecurity;

namespace Cheap_Taxes_For_Shopify
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
