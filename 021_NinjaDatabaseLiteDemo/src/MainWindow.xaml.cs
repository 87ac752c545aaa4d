/*
 * The main window lists the goals held by App.ViewModel. From it, goals can be deleted after
 * confirmation, or added and edited in a modal DetailsWindow. After a dialog closes, the affected
 * goal is selected again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using NinjaDatabaseLite.Demo.ViewModels;

namespace NinjaDatabaseLite.Demo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Instance creates a window only while this field is null. The constructor never assigns
        /// it, so a window created any other way is a separate object.
        /// </summary>
        public static MainWindow instance = null;

        public MainWindow()
        {
            InitializeComponent();
        }

        public static MainWindow Instance
        {
            get
            {
                if (instance == null)
                    instance = new MainWindow();
                return instance;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete the selected item?", "Confirmation", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The list box's selected index is used directly as an index into Items, so its
                // order must match Items.
                GoalViewModel currentModel = App.ViewModel.Items[this.MainListBox.SelectedIndex];
                // The goal leaves the visible list first. Then Delete followed by Save makes the
                // removal last in storage.
                App.ViewModel.Items.Remove(currentModel);
                currentModel.Delete();
                currentModel.Save();
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            GoalViewModel newViewModel = new GoalViewModel();
            DetailsWindow newWindow = new DetailsWindow();
            newWindow.ShowDialog(newViewModel);
            // If the dialog was cancelled, the new goal is not in Items, so IndexOf returns -1 and
            // the selection is cleared.
            MainListBox.SelectedIndex = App.ViewModel.Items.IndexOf(newViewModel);
        }

        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MainListBox.SelectedIndex == -1)
                btnDelete.IsEnabled = false;
            else
                btnDelete.IsEnabled = true;    
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null)
                this.DataContext = App.ViewModel;
        }

        private void MainListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MainListBox.SelectedIndex == -1)
                return;

            GoalViewModel currentModel = App.ViewModel.Items[this.MainListBox.SelectedIndex];
            DetailsWindow newWindow = new DetailsWindow();
            newWindow.ShowDialog(currentModel);
            // Saving re-sorts the list, which can move the edited goal, so the goal is found again
            // by reference rather than by its old index.
            MainListBox.SelectedIndex = App.ViewModel.Items.IndexOf(currentModel);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The whole application shuts down when this window closes, even if other windows are
            // still open.
            App.Current.Shutdown();
        }
    }
}
