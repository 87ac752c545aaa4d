using System.Windows;

namespace KellermanSoftware.CheapTaxesForShopify
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
