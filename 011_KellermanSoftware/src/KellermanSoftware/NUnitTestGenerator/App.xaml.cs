using System.Windows;

namespace KellermanSoftware.NUnitTestGenerator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
