/*
 * Shows a modal dialog for adding or editing one GoalViewModel, which becomes the DataContext of
 * ContentPanel. Callers must open it with ShowDialog(goal) so that this DataContext is set. OK
 * copies the control values onto the goal, checks that it is valid, saves it and re-sorts the main
 * list. Cancel puts back the values of an existing goal from a clone taken when the dialog opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NinjaDatabaseLite.Demo.ViewModels;

namespace NinjaDatabaseLite.Demo
{
    public partial class DetailsWindow : Window
    {
        public DetailsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For a null goal, adaptUI returns early, leaving CurrentItem null, so OK or Cancel would
        /// then fail on it.
        /// </summary>
        public void ShowDialog(GoalViewModel currentItem)
        {
            adaptUI(currentItem);
            base.ShowDialog();
        }

        /// <summary>
        /// Copies the control values onto the goal explicitly instead of relying on the bindings.
        /// If the cost text does not parse, the first three fields are already assigned, and only
        /// the message is shown.
        /// </summary>
        private void ForceBinding()
        {
            try
            {
                CurrentItem.Done = chkDone.IsChecked.Value;
                CurrentItem.Goal = txtGoal.Text;
                // The position of the selected combo item becomes the integer priority, so the
                // combo's order must match the priority values.
                CurrentItem.PriorityInt = cmbPriority.SelectedIndex;
                CurrentItem.Cost = decimal.Parse(txtCost.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        private void adaptUI(GoalViewModel goal)
        {

            if (goal == null)
                return;

            if (goal.IsNew)
            {
                this.ListTitle.Text = "Add Bucket";
                this.ContentPanel.DataContext = goal;
            }
            else
            {
                this.ListTitle.Text = "Edit Bucket";
                this.ContentPanel.DataContext = goal;
                // The snapshot is taken only for existing goals, because Cancel_Click uses it only
                // when IsAdding is false.
                this.LastItemVersion = goal.Clone();
            }
        }

        public bool IsAdding { get { return CurrentItem.IsNew; } }

        public GoalViewModel LastItemVersion { get; private set; }      
  
        public GoalViewModel CurrentItem
        {
            get { return (GoalViewModel)this.ContentPanel.DataContext; }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.ForceBinding();
            if (CurrentItem.IsValid == false)
            {
                MessageBox.Show(CurrentItem.ValidationMessage, "Error", MessageBoxButton.OK);
                this.txtGoal.Focus();
                return;
            }

            CurrentItem.Save();
            // Re-sorting after the save lets a changed priority or cost reposition the goal in the
            // main list.
            App.ViewModel.SortList();

            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // A new goal needs no restore, because it is simply never saved.
            if (IsAdding == false)
            {
                this.CurrentItem.Cost = this.LastItemVersion.Cost;
                this.CurrentItem.Done = this.LastItemVersion.Done;
                this.CurrentItem.Goal = this.LastItemVersion.Goal;
                this.CurrentItem.Priority = this.LastItemVersion.Priority;
            }

            this.Close();
        }

        private void txtCost_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtCost.SelectAll();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtGoal.Focus();
        }
    }
}
