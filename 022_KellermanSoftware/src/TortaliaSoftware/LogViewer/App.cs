using System.Windows;
using Tortalia.LogViewer;

namespace TortaliaSoftware.LogViewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
