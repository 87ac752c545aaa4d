using KellermanSoftware.WinRTDemo.ViewModels;
using System;
using Windows.UI.Popups;
using System.IO;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace KellermanSoftware.WinRTDemo
{
    /// <summary>
    /// The main page, showing the list of goals.
    /// </summary>
    public sealed partial class MainPage : Page
    {
        public MainPage()
        {
            this.InitializeComponent();
            var viewModel = new MainViewModel();
            // OnNavigatedTo and the handlers cast DataContext back to MainViewModel, so it must
            // stay set to one.
            this.DataContext = viewModel;
        }

        /// <summary>
        /// Invoked when this page is about to be displayed in a Frame; loads the items.
        /// </summary>
        /// <param name="e">Event data that describes how this page was reached.</param>
        protected async override void OnNavigatedTo(NavigationEventArgs e)
        {
            var viewModel = (MainViewModel)this.DataContext;
            // Runs on every navigation to this page, including return from DetailsPage, so items
            // reload each time.
            await viewModel.LoadItemsAsync();
        }

        /// <summary>
        /// Invoked when the Add button is clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.Navigate(typeof(DetailsPage), DataContext);
        }

        /// <summary>
        /// Invoked when the Delete button is clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private async void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            MessageDialog dialog = new MessageDialog("Are you sure you want to delete the selected item?", "Confirmation");
            dialog.Commands.Add(new UICommand("Yes", CommandInvokedHandler));
            dialog.Commands.Add(new UICommand("No", CommandInvokedHandler));

            await dialog.ShowAsync();
        }

        /// <summary>
        /// Handles the press of the Yes or No buttons for the Delete confirmation popup
        /// </summary>
        /// <param name="command">The command that was invoked.</param>
        private async void CommandInvokedHandler(IUICommand command)
        {
            // Both buttons share this handler, so the choice is told apart only by the label text,
            // which must match the "Yes" passed to UICommand exactly.
            if (command.Label == "Yes")
            {
                var viewModel = (MainViewModel) this.DataContext;
                // SelectedItem is read when the command fires, after the dialog closes, not when
                // Delete was clicked. With nothing selected the cast passes null to
                // DeleteItemAsync.
                await viewModel.DeleteItemAsync((GoalViewModel)itemsListBox.SelectedItem);
            }
        }       

        /// <summary>
        /// Toggles the enabled state of the Delete button when item selection changes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void ItemsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. The XAML sets no IsEnabled on Delete,
            // so it starts enabled until selection first changes.
            deleteButton.IsEnabled = (this.itemsListBox.SelectedIndex != -1);
        }

        /// <summary>
        /// Invoked when the user double taps an item in the ListBox.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void ItemsListBoxDoubleTapped(object sender, Windows.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
        {
            var navigationParameter = Tuple.Create(
                (MainViewModel)this.DataContext,
                (GoalViewModel)this.itemsListBox.SelectedItem);
            // DetailsPage gets a Tuple here but the bare MainViewModel from the Add button, so it
            // must accept either parameter type.
            Frame.Navigate(typeof(DetailsPage), navigationParameter);
        }
    }
}
