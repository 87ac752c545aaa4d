/*
 * Holds the single MainViewModel that the windows share; the ViewModel getter builds it on first
 * read and then returns that same instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NinjaDatabaseLite.Demo.ViewModels;

namespace NinjaDatabaseLite.Demo
{
    public partial class App : Application
    {
        private static MainViewModel viewModel = null;

        public static MainViewModel ViewModel
        {
            get
            {
                // Delay creation of the view model until necessary
                if (viewModel == null)
                    viewModel = new MainViewModel();

                return viewModel;
            }
        }  
    }
}
