/*
 * Lets the user add a new goal or edit an existing one, depending on what was passed when
 * navigating to the page. OnNavigatedTo binds the page to a new GoalViewModel, either empty or
 * built from the original goal, so edits never touch the original directly. OK validates the
 * input, then adds the goal through the main view model, or copies the fields onto the original,
 * saves it and re-sorts the list, and navigates back. Cancel navigates back without copying
 * anything.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using System.Diagnostics;
using KellermanSoftware.WinRTDemo.ViewModels;

namespace KellermanSoftware.WinRTDemo
{
    public sealed partial class DetailsPage : Page
    {
        private MainViewModel _mainViewModel;
        private GoalViewModel _originalGoal;

        public DetailsPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Clear the fields from any earlier visit, because a null _originalGoal is what later
            // puts OK into add mode.
            _mainViewModel = null;
            _originalGoal = null;

            if (e.Parameter is MainViewModel)
            {
                _mainViewModel = (MainViewModel) e.Parameter;
                DataContext = new GoalViewModel();
            }
            else if (e.Parameter is Tuple<MainViewModel, GoalViewModel>)
            {
                Tuple<MainViewModel, GoalViewModel> data = (Tuple<MainViewModel, GoalViewModel>)e.Parameter;
                _mainViewModel = data.Item1;
                _originalGoal = data.Item2;
                // The page binds to a separate instance, and the original changes only when OK
                // copies fields back, so Cancel leaves it as it was.
                DataContext = new GoalViewModel(_originalGoal);
            }
            else
            {
                // Any other parameter leaves _mainViewModel null, which the assertion in
                // OKButtonClick catches.
                Debug.Assert(false);
            }
        }

        /// <summary>
        /// User wants to keep this goal. Save the goal.
        /// </summary>
        private async void OKButtonClick(object sender, RoutedEventArgs e)
        {
            GoalViewModel goal = (GoalViewModel) DataContext;

            // Validation shows its own error dialog, so on failure the page stays open for
            // correction.
            bool success = await ValidateInputAsync(goal);

            if (success)
            {
                Debug.Assert(_mainViewModel != null);

                if (_originalGoal == null)
                {
                    //Add new goal
                    await _mainViewModel.AddItemAsync(goal);
                }
                else
                {
                    //Save existing goal
                    _originalGoal.Goal = goal.Goal;
                    _originalGoal.Priority = goal.Priority;
                    _originalGoal.Cost = goal.Cost;
                    _originalGoal.Done = goal.Done;
                    await _originalGoal.SaveAsync();

                    // Re-sort after saving, since the edited fields may change the goal's place in
                    // the list.
                    _mainViewModel.SortItems();
                }

                //Go back to main
                Frame.GoBack();
            }
        }

        /// <summary>
        /// User wants to cancel changes, go back to main page
        /// </summary>
        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            Frame.GoBack();
        }

        /// <summary>
        /// Validate input
        /// </summary>
        private async Task<bool> ValidateInputAsync(GoalViewModel goal)
        {
            //Make sure goal is populated
            if (String.IsNullOrEmpty(goal.Goal))
            {
                MessageDialog dialog = new MessageDialog("Goal is required", "Error");
                await dialog.ShowAsync();
                return false;
            }

            double cost;
            // Only the format of the raw text is checked and the parsed value is thrown away, so
            // "12.5" passes while "abc" shows the error.
            if (!double.TryParse(costTextBox.Text, out cost))
            {
                MessageDialog dialog = new MessageDialog("Cost has invalid format", "Error");
                await dialog.ShowAsync();
                return false;
            }

            return true;
        }
    }
}
