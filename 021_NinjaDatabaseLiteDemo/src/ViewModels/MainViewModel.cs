using System.Collections.ObjectModel;
using System.Linq;
using NinjaDatabaseLite.Demo.DataAccess;

namespace NinjaDatabaseLite.Demo.ViewModels
{
    /// <summary>
    /// The goals of the main window, the ones the database access layer keeps, sorted by goal
    /// </summary>
    public class MainViewModel
    {
        public MainViewModel()
        {
            SortList();
        }

        public ObservableCollection<GoalViewModel> Items
        {
            get { return DatabaseAccessLayer.Items; }
        }

        public void SortList()
        {
            var sorted = Items.OrderBy(item => item.Goal).ToList();
            for (int i = 0; i < sorted.Count; i++)
                Items.Move(Items.IndexOf(sorted[i]), i);
        }
    }
}
